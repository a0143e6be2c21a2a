/*
 * Gathers a dialogue's speech lines, branches and hubs into string-keyed dictionaries, together
 * with the starting branch ID and a voice type.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework.Content;
namespace DialoguePipeline
{
    public class Dialogue
    {
        public Dictionary<string, SpeechLine> SpeechLines { get; set; }

        public Dictionary<string, DialogueBranch> DialogueBranches { get; set; }

        public Dictionary<string, DialogueHub> DialogueHubs { get; set; }

        public string StartingBranchID { get; set; }

        public string VoiceType { get; set; }

        /// <summary>
        /// All three dictionaries start empty, so entries can be added with no null check; the two
        /// string properties stay null until assigned.
        /// </summary>
        public Dialogue()
        {
            //constructor for member variables
            SpeechLines = new Dictionary<string, SpeechLine>();
            DialogueBranches = new Dictionary<string, DialogueBranch>();
            DialogueHubs = new Dictionary<string, DialogueHub>();
        }
    }
}
