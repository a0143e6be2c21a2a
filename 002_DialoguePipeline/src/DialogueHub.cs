/*
 * Defines six branch positions and a hub that maps each position to a branch ID string, along with
 * a list of investigate topics.
 */
using System.Collections.Generic;

namespace DialoguePipeline
{
    public enum BranchPosition
    {
        UpRight,
        Right,
        DownRight,
        DownLeft,
        Left,
        UpLeft,
    }

    public class DialogueHub
    {
        public string DialogueHubID { get; set; }
        /// <summary>
        /// A dictionary key allows at most one branch per position, so a hub holds up to six
        /// branches.
        /// </summary>
        public Dictionary<BranchPosition, string> Branches { get; set; } //branch IDS
        public List<string> InvestigateTopics { get; set; }

        public DialogueHub()
        {
            DialogueHubID = "";
            Branches = new Dictionary<BranchPosition, string>();
            InvestigateTopics = new List<string>();
        }

        public override string ToString()
        {
            return DialogueHubID;
        }
    }
}
