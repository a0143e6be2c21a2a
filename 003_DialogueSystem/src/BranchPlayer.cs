/*
 * Plays one dialogue branch as a timed sequence of speech lines. Play loads the branch's lines and
 * arms an enumerator. Each Update adds frame time and, once the current line is done, moves to the
 * next line. Starting a line sets the subtitles and animation, finds and plays its cue from the
 * SoundBank field, and runs its command through the owning DialoguePlayer. A line counts as done
 * only after its cue has stopped and its duration has passed. SkipLine, SkipLines and Stop cut
 * playback short, and the player also returns to Stopped when the lines run out.
 */
using System;
using System.Collections.Generic;
using DialoguePipeline;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace DialogueSystem
{
    public class BranchPlayer
    {
        /// <summary>
        /// Lines of the branch being played, in the branch's order; Stop empties this list.
        /// </summary>
        public List<SpeechLine> speechLines;
        private IEnumerator<SpeechLine> speechLineEnumerator;
        /// <summary>
        /// Null between Play and the next Update, which makes IsCurrentLineDone report done, so the
        /// first line starts on that frame.
        /// </summary>
        public SpeechLine playingSpeechLine = null;
        public TimeSpan playingSpeechLine_TextDuration;
        public Cue currentSound;
        /// <summary>
        /// Time since the current line started; PlayNextLine and Stop reset it to zero.
        /// </summary>
        public TimeSpan elapsedTime;
        public string Animation;
        public DialoguePlayer Player;
        public SoundBank SoundBank;
        public WaveBank WaveBank;
        public string LastLine;

        public enum BranchPlayerState
        {
            Playing,
            Stopped
        }

        public BranchPlayerState State { get; private set; }
        public string Subtitles { get; private set; }

        public string NextHub { get; private set; }

        public BranchPlayer(DialoguePlayer Player)
        {
            this.Player = Player;
            State = BranchPlayerState.Stopped;
            speechLines = new List<SpeechLine>();
        }

        /// <summary>
        /// Works like the two-argument Play, then replaces the branch's NextHubID with nextHub;
        /// NextHub is set even when the branch is not found and null is returned.
        /// </summary>
        public DialogueBranch Play(Dialogue dialogue, string branchID, string nextHub)
        {
            DialogueBranch branch = Play(dialogue, branchID);
            NextHub = nextHub;
            return branch;
        }

        /// <summary>
        /// Returns null and changes no state when branchID is not in the dialogue. Otherwise it
        /// loads the lines and sets Playing but starts no line; the first one begins on the next
        /// Update.
        /// </summary>
        public DialogueBranch Play(Dialogue dialogue, string branchID)
        {
            DialogueBranch branch;
            if (!dialogue.DialogueBranches.TryGetValue(branchID, out branch))
                return null;
            speechLines.Clear();
            // Resets Amount on every speech line of the whole dialogue, not only on this branch's
            // lines.
            foreach (var speechLine in dialogue.SpeechLines.Values) {
                speechLine.Amount = 0;
            }
            // IDs with no matching speech line are skipped, so the played list can be shorter than
            // SpeechLineIDs.
            foreach (var id in branch.SpeechLineIDs) {
                if (dialogue.SpeechLines.ContainsKey(id))
                    speechLines.Add(dialogue.SpeechLines[id]);
            }
            speechLineEnumerator = speechLines.GetEnumerator();
            speechLineEnumerator.Reset();
            State = BranchPlayerState.Playing;
            NextHub = branch.NextHubID;
            Subtitles = "";
            playingSpeechLine = null;
            return branch;
        }

        private bool PlayNextLine()
        {
            // Past the last line this clears the current line and cue and returns false, which
            // every caller treats as the end of the branch.
            if (!speechLineEnumerator.MoveNext()) {
                currentSound = null;
                playingSpeechLine = null;
                return false;
            }

            currentSound = null;
            playingSpeechLine = speechLineEnumerator.Current;
            // Text time is one second per 20 subtitle characters, using integer division: 45
            // characters give 2 seconds, and 15 give 0, which is raised to 1 below.
            playingSpeechLine_TextDuration = new TimeSpan(0, 0, playingSpeechLine.Subtitle.Length / 20);
            // A sub-second Duration is replaced by that same text time and then held at a minimum
            // of 1 second. The change is written into the shared SpeechLine, so it stays for later
            // plays.
            if (playingSpeechLine.Duration.TotalSeconds < 1.0) {
                playingSpeechLine.Duration = new TimeSpan(0, 0, playingSpeechLine.Subtitle.Length / 20);
            }
            if (playingSpeechLine_TextDuration.TotalSeconds < 1.0) {
                playingSpeechLine_TextDuration = new TimeSpan(0, 0, 1);
            }
            if (playingSpeechLine.Duration.TotalSeconds < 1.0) {
                playingSpeechLine.Duration = new TimeSpan(0, 0, 1);
            }
            if (playingSpeechLine != null) {
                Subtitles = playingSpeechLine.Subtitle;
                Animation = playingSpeechLine.Animation;
            }

            // Strips ".xml" from the player's own Filename, so the cue names below are built from
            // the bare name.
            Player.Filename = Player.Filename.Replace(".xml", "");
            
            // Automatic sound by ID
            if(string.IsNullOrEmpty(playingSpeechLine.SoundSource)) {
                // Tries "<Filename>-<ID>" first, then "<Filename>_<ID>". A match is stored in
                // SoundSource, so later plays of this line skip the lookup.
                if (Player.DialogSoundCueList.Contains(Player.Filename + "-" + playingSpeechLine.SpeechLineID)) {
                    playingSpeechLine.SoundSource = Player.Filename + "-" + playingSpeechLine.SpeechLineID;
                } else if (Player.DialogSoundCueList.Contains(Player.Filename + "_" + playingSpeechLine.SpeechLineID)) {
                    playingSpeechLine.SoundSource = Player.Filename + "_" + playingSpeechLine.SpeechLineID;
                }
            }
            // Lowercase filename, for this line only
            if (string.IsNullOrEmpty(playingSpeechLine.SoundSource)) {
                string lowerFilename = Player.Filename.ToLower();
                if (Player.DialogSoundCueList.Contains(lowerFilename + "-" + playingSpeechLine.SpeechLineID)) {
                    playingSpeechLine.SoundSource = lowerFilename + "-" + playingSpeechLine.SpeechLineID;
                } else if (Player.DialogSoundCueList.Contains(lowerFilename + "_" + playingSpeechLine.SpeechLineID)) {
                    playingSpeechLine.SoundSource = lowerFilename + "_" + playingSpeechLine.SpeechLineID;
                }
            }

            // "NULL_SOUND" marks a line as silent. Any failure while getting, positioning or
            // playing the cue is caught and only reported through AddToConsole when it is set, so
            // the line still runs on its duration.
            if(!string.IsNullOrEmpty(playingSpeechLine.SoundSource) && playingSpeechLine.SoundSource != "NULL_SOUND") {
                try {
                    currentSound = SoundBank.GetCue(playingSpeechLine.SoundSource);
                    if (Player.Listener != null) {
                        currentSound.Apply3D(Player.Listener, Player.Emitter);
                    }
                    currentSound.Play();
                } catch {
                    if (Player.AddToConsole != null) Player.AddToConsole("Error playing sound:" + playingSpeechLine.SoundSource);
                }
            }

            // Runs once, when the line starts; SkipLines relies on this to run only the commands
            // of the lines after the current one.
            if (!string.IsNullOrEmpty(playingSpeechLine.Command)) {
                if (Player.ExecCommand != null) {
                    Player.ExecCommand(playingSpeechLine.Command);
                }
            }

            elapsedTime = TimeSpan.Zero;
            return true;
        }

        /// <summary>
        /// Because elapsedTime keeps growing while the cue plays, a cue longer than Duration ends
        /// the line as soon as the cue stops, and a shorter cue leaves the line up until Duration
        /// is reached.
        /// </summary>
        private bool IsCurrentLineDone()
        {
            if (playingSpeechLine == null) {
                return true;
            }

            if (currentSound != null && currentSound.IsPlaying) {
                return false;
            }

            return elapsedTime >= playingSpeechLine.Duration;
        }

        /// <summary>
        /// Leaves playingSpeechLine pointing at the branch's last line when the list was not empty.
        /// It also cuts any cue at once and empties the list, so playing again needs a new Play
        /// call.
        /// </summary>
        public void Stop()
        {
            if(speechLines.Count > 0)
                playingSpeechLine = speechLines[speechLines.Count - 1];
            if (currentSound != null) {
                currentSound.Stop(AudioStopOptions.Immediate);
                currentSound = null;
            }
            
            elapsedTime = TimeSpan.Zero;
            speechLineEnumerator = null;
            speechLines.Clear();
            State = BranchPlayerState.Stopped;
        }

        /// <summary>
        /// Ends the branch at once but keeps its side effects; the cue is cut immediately.
        /// </summary>
        public void SkipLines()
        {
            if (State == BranchPlayerState.Stopped) return;
            
            if (currentSound != null) {
                currentSound.Stop(AudioStopOptions.Immediate);
            }
            currentSound = null;

            // Runs the commands of every line after the current one (whose command ran when it
            // started), so skipping keeps the side effects. Before the first line starts,
            // playingSpeechLine is null, IndexOf returns -1 and every command runs.
            foreach (var line in speechLines) {
                if (speechLines.IndexOf(line) > speechLines.IndexOf(playingSpeechLine)) {
                    if (!string.IsNullOrEmpty(line.Command)) {
                        if (Player.ExecCommand != null) {
                            Player.ExecCommand(line.Command);
                        }
                    }
                }
            }
            // Cleared before Stop, which sets it back to the branch's last line if the list is not
            // empty.
            playingSpeechLine = null;
            Stop();
        }

        /// <summary>
        /// Cuts the current cue and starts the next line at once with a fresh elapsedTime; on the
        /// last line it stops the branch.
        /// </summary>
        public void SkipLine()
        {
            if (State == BranchPlayerState.Stopped) return;

            if (currentSound != null) {
                currentSound.Stop(AudioStopOptions.Immediate);
            }
            if (!PlayNextLine()) {
                Stop();
            }
        }
        /// <summary>
        /// Advances at most one line per call. For example, take a 2-second line with no cue: once
        /// the frames add up to 2 seconds, IsCurrentLineDone is true and the next line starts in
        /// that same call.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (State == BranchPlayerState.Stopped) {
                return;
            }

            // Update 3d positions of sounds if playing
            if(currentSound!=null && !currentSound.IsStopped) {
                if(Player.Listener != null) {
                    currentSound.Apply3D(Player.Listener, Player.Emitter);
                }
            }

            elapsedTime += gameTime.ElapsedGameTime;
            if (IsCurrentLineDone()) {
                if (!PlayNextLine()) {
                    Stop();
                    return;
                }
            }
        }
    }
}
