/*
 * Describes one dialogue branch: an ordered list of speech line IDs, the ID of the hub that
 * follows, string-to-string maps of consequences and preconditions, and preview text.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;


namespace DialoguePipeline
{
    public class DialogueBranch
    {
        /// <summary>
        /// Excluded from content serialization, so after loading it keeps its initial value of
        /// zero.
        /// </summary>
        [ContentSerializerIgnore]
        public double GlobalMinTime = 0;

        public string DialogueBranchID { get; set; }

        public List<string> SpeechLineIDs { get; set; }

        public string NextHubID { get; set; }

        public Dictionary<string, string> Consequences { get; set; }

        public Dictionary<string, string> Preconditions { get; set; }

        public string PreviewText { get; set; }

        public override string ToString()
        {
            return DialogueBranchID + ":" + PreviewText;
        }

        /// <summary>
        /// Preconditions is not created here and stays null unless assigned.
        /// </summary>
        public DialogueBranch()
        {
            SpeechLineIDs = new List<string>();
            Consequences = new Dictionary<string, string>();
        }
    }
}
