/*
 * Runs one dialogue hub. Play builds wheel entries from the hub's branches, and FillEntries copies
 * the valid and unused ones into a DialogueWheel. Update then drives a small state machine: after
 * a second in WaitingToDisplay the wheel is shown, and when it hides, the chosen branch ID moves
 * to ChosenBranch and the state becomes Stopped. The investigate and return entries re-show the
 * wheel instead of stopping. A hub whose single branch has no preview text picks that branch
 * itself and stops after a similar delay.
 */
using System;
using System.Collections.Generic;
using DialoguePipeline;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace DialogueSystem
{
    public class HubPlayer
    {
        public DialogueWheel dialogueWheel;
        /// <summary>
        /// Wheel entries keyed by hub position; FillEntries copies the allowed ones into the wheel.
        /// </summary>
        public Dictionary<BranchPosition, DialogueWheel.WheelEntry> entries;
        public List<DialogueWheel.WheelEntry> investigateTopics;
        public DialogueWheel.WheelEntry investigateEntry, returnEntry;
        public BranchPosition[] investigatePositions;
        public DialoguePlayer Player;
        /// <summary>
        /// Total game seconds at the last Update.
        /// </summary>
        public double Time;
        /// <summary>
        /// Game time at which the current wait began; 0 means not yet recorded, and Play resets it.
        /// </summary>
        public double Started;
        public bool ItemBuy, ItemSell;

        public enum HubPlayerState
        {
            WaitingForInput,
            WaitingForNext,
            WaitingToDisplay,
            Stopped
        }

        public HubPlayerState State { get; set; }
        /// <summary>
        /// State at the start of the last Update, before that call changed it, so comparing the two
        /// shows whether that call moved to a new state.
        /// </summary>
        public HubPlayerState LastState { get; set; }

        public string ChosenBranch { get; set; }
        public bool ChoiceIsInvestigate { get; set; }

        public string HubID { get; set; }

        public HubPlayer(DialoguePlayer dialoguePlayer)
        {
            Player = dialoguePlayer;
            HubID = null;

            State = HubPlayerState.Stopped;

            dialogueWheel = new DialogueWheel(dialoguePlayer);

            entries = new Dictionary<BranchPosition, DialogueWheel.WheelEntry>();
            investigateTopics = new List<DialogueWheel.WheelEntry>();

            // Slots used for investigate topics, in the order they are handed out; holds at most
            // five. Taken as the first five of the hub's six slots, in the enum's order.
            investigatePositions = new BranchPosition[5];
            investigatePositions[0] = BranchPosition.UpRight;
            investigatePositions[1] = BranchPosition.Right;
            investigatePositions[2] = BranchPosition.DownRight;
            investigatePositions[3] = BranchPosition.DownLeft;
            investigatePositions[4] = BranchPosition.Left;

            investigateEntry = new DialogueWheel.WheelEntry("DW_INVESTIGATE", "Investigate");
            returnEntry = new DialogueWheel.WheelEntry("DW_RETURN", "Return");
        }

        /// <summary>
        /// Drops branches that CheckValidBranch rejects, when it is set, and any found in
        /// UsedBranches, which must not be null here. AddEntry inserts at the front, so the Reverse
        /// restores the dictionary's iteration order.
        /// </summary>
        private void FillEntries()
        {
            dialogueWheel.ClearEntries();
            foreach(var position in entries.Keys) {
                if (Player.CheckValidBranch == null || Player.CheckValidBranch(entries[position].BranchID)) {
                    if(!Player.UsedBranches.Contains(entries[position].BranchID))
                        dialogueWheel.AddEntry(entries[position]);
                }
            }
            dialogueWheel.entries.Reverse();

            // The literal string "null", not a null reference, marks that nothing has been chosen
            // yet.
            ChosenBranch = "null";
            ChoiceIsInvestigate = false;
        }

        /// <summary>
        /// Replaces the previous hub's entries and topics, then starts waiting in WaitingToDisplay.
        /// </summary>
        public void Play(Dialogue dialogue, string hubID)
        {
            dialogueWheel.ClearEntries();
            entries.Clear();
            investigateTopics.Clear();

            DialogueHub dialogueHub = dialogue.DialogueHubs[hubID];
            foreach (var position in dialogueHub.Branches.Keys) {
                var id = dialogueHub.Branches[position];
                var preview = dialogue.DialogueBranches[id].PreviewText;
                entries.Add(position, new DialogueWheel.WheelEntry(id, preview));
            }

            foreach(var branch in dialogueHub.InvestigateTopics) {
                var preview = dialogue.DialogueBranches[branch].PreviewText;
                investigateTopics.Add(new DialogueWheel.WheelEntry(branch, preview));
            }

            FillEntries();

            HubID = hubID;
            ChosenBranch = "null";
            State = HubPlayerState.WaitingToDisplay;
            Started = 0;
            ItemBuy = false;
            ItemSell = false;
            // The shop hubs set their flag and skip the single-branch check, but they still go
            // through the display delay.
            if(HubID == "ITEMBUY") {
                ItemBuy = true;
                return;
            }
            if (HubID == "ITEMSELL") {
                ItemSell = true;
                return;
            }

            // A hub whose only branch has no preview text takes that branch at once: the wheel is
            // never shown, and the hub stops about a second later.
            if(entries.Count == 1) {
                foreach(var entry in entries) {
                    if(entry.Value.PreviewText == null || entry.Value.PreviewText == "") {
                        ChosenBranch = entry.Value.BranchID;
                        State = HubPlayerState.WaitingForNext;
                        return;
                    }
                }
            }
                
        }

        public void HandleInput(DialogInputState input)
        {
            dialogueWheel.HandleInput(input);
        }

        /// <summary>
        /// Both waits use Started. The first call in the state records the time, and the state
        /// changes on the first call more than one second later. For example, a first call at 10.0
        /// s sets Started to 10, and a call at 11.02 s passes 10 + 1 and changes state. A first
        /// call at exactly 0 s leaves Started at 0, so the time is recorded on the next call.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            Time = gameTime.TotalGameTime.TotalSeconds;
            LastState = State;
            if(State == HubPlayerState.WaitingForNext) {
                if(Started == 0) {
                    Started = Time;
                } else {
                    if(Time > Started + 1) {
                        State = HubPlayerState.Stopped;
                    }
                }
                return;
            }
            if (State == HubPlayerState.WaitingToDisplay) {
                if (Started == 0) {
                    Started = Time;
                } else {
                    if (Time > Started + 1) {
                        State = HubPlayerState.WaitingForInput;
                        dialogueWheel.Show();
                    }
                }
                return;
            }
            if (State == HubPlayerState.WaitingForInput) {
                dialogueWheel.Update(gameTime);
                // The wheel hides itself once a choice is made. Investigate re-shows it with the
                // same entries, and Return refills it through FillEntries first; Show highlights
                // entry 0 again in both cases. Any other ID ends the hub and becomes ChosenBranch.
                if (!dialogueWheel.Visible) {
                    if(dialogueWheel.ChosenBranchID == investigateEntry.BranchID) {
                        dialogueWheel.Show();
                    } else if(dialogueWheel.ChosenBranchID == returnEntry.BranchID) {
                        FillEntries();
                        dialogueWheel.Show();
                    } else {
                        State = HubPlayerState.Stopped;
                        ChosenBranch = dialogueWheel.ChosenBranchID;
                    }
                }
            }
        }
        /// <summary>
        /// Draws the wheel only while waiting for input, even though the wheel also checks Visible
        /// itself.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            if(State == HubPlayerState.WaitingForInput) {
                dialogueWheel.Draw(gameTime);
            }
        }
    }
}
