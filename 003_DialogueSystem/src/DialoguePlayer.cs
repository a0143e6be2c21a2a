using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DialoguePipeline;
using Microsoft.Xna.Framework.Content;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using ProjectMercury;

namespace DialogueSystem
{
    /// <summary>
    /// Drives one conversation as a state machine: a branch plays its lines, then a hub may offer
    /// choices, and a chosen branch plays next, until a branch or choice leads nowhere and the
    /// state becomes Stopped.
    /// </summary>
    public class DialoguePlayer
    {
        public delegate bool CheckValidBranchFunc(string Branch);

        /// <summary>
        /// The states the dialogue can be in.
        /// </summary>
        public enum DialogueState
        {
            Stopped = 0,
            PlayingBranch = 1,
            Hub = 2,
        }

        /// <summary>
        /// AudioEmitter .
        /// </summary>
        public AudioEmitter Emitter;
        /// <summary>
        /// AudioListener .
        /// </summary>
        public AudioListener Listener;

        /// <summary>
        /// LastCharacterID .
        /// </summary>
        public int LastCharacterID;
        /// <summary>
        /// UsedBranches .
        /// </summary>
        public List<String> UsedBranches;
        /// <summary>
        /// SpriteBatch used to draw the Dialog.
        /// </summary>
        private SpriteBatch spriteBatch;

        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
            set { spriteBatch = value; }
        }

        // Instance of the Game class
        /// <summary>
        /// The XNA Game object which this belongs to.
        /// </summary>
        public Game Game { get; set; }

        public Dialogue currentDialogue;
        public DialogueState currentState;

        public BranchPlayer branchPlayer;
        public HubPlayer hubPlayer;

        /// <summary>
        /// Unused.
        /// </summary>
        public delegate void AddToDevConsole(string text);
        /// <summary>
        /// Unused.
        /// </summary>
        public AddToDevConsole AddToConsole;

        // Object that is used to load the fonts and graphics needed, among other things

        /// <summary>
        /// The XNA ContentManager used to load assets with.
        /// </summary>
        public ContentManager Content { get; set; }

        /// <summary>
        /// Unused.
        /// </summary>
        public float HudOffset;
        /// <summary>
        /// Unused.
        /// </summary>
        public delegate bool Engine_IsCancelDownFunc();
        /// <summary>
        /// A function to that returns if the KeyState for Cancel is being held down.
        /// The game uses this to skip the dialog.
        /// </summary>
        public Engine_IsCancelDownFunc Engine_IsCancelDown;
        /// <summary>
        /// A Dialog Command executer.
        /// </summary>
        public delegate void ExecCommandFunc(string Command);
        /// <summary>
        /// The function to execute a Dialog Command with.
        /// Used internally for Action Branches.
        /// </summary>
        public ExecCommandFunc ExecCommand;
        /// <summary>
        /// A function to check if a branch is valid.
        /// Used internally to hide Branch Options in hubs.
        /// </summary>
        /// <param name="Branch"></param>
        public CheckValidBranchFunc CheckValidBranch;

        /// <summary>
        /// Whether to fade the dialog (draw on a plain background) or not.
        /// </summary>
        public bool DrawFaded;
        /// <summary>
        /// Whether this is a preview or not.
        /// </summary>
        public bool TestPreview;
        /// <summary>
        /// Whether to draw a preview or not.
        /// </summary>
        public bool DrawPreview;

        // The variable that holds the spriteFont that is loaded
        /// <summary>
        /// The SpriteFont to be used for the Dialog.
        /// </summary>
        public SpriteFont font;

        private List<string> consequences;

        /// <summary>
        /// The scale of menus and dialogue.  Recommended to keep as a constant for the Class.
        /// </summary>
        public float MenuScale;
        /// <summary>
        /// Unused.
        /// </summary>
        public Boolean Gamepad;

        /// <summary>
        /// Only the first random start picks a random index; later random starts step through
        /// branches in order from there.
        /// </summary>
        public bool FirstRandom = true;

        /// <summary>
        /// The index of the branch.
        /// </summary>
        public Int32 BranchNumber;

        /// <summary>
        /// Unused this time.
        /// </summary>
        public HashSet<string> DialogSoundCueList;

        /// <summary>
        /// The filename of the Dialog File.
        /// </summary>
        public string Filename;

        /// <summary>
        /// Constructs a new DialoguePlayer.
        /// </summary>
        /// <param name="game">The XNA Game to attach the Player to.</param>
        public DialoguePlayer(Game game, ContentManager Content)
        {
            Game = game;
            this.Content = Content;

            branchPlayer = new BranchPlayer(this);
            hubPlayer = new HubPlayer(this);

            spriteBatch = new SpriteBatch(game.GraphicsDevice);
            consequences = new List<string>();
            currentState = DialogueState.Stopped;
        }

        /// <summary>
        /// Starts playing some dialogue given the dialogue and the starting branch name.
        /// </summary>
        /// <param name="dialogue"></param>
        /// <param name="startingbranch"></param>
        public void Start(Dialogue dialogue, string filePath, string startingbranch, Boolean RandomBranch, double GlobalMin, double Time)
        {
            Filename = Util.GetFileName(filePath);
            DrawFaded = false;
            currentDialogue = dialogue;
            currentState = DialogueState.PlayingBranch;
            String StartingBranch = dialogue.StartingBranchID;
            UsedBranches = new List<String>();

            if (!string.IsNullOrEmpty(startingbranch))
                StartingBranch = startingbranch;
            // Falls back to index-based choice when random play is asked for or the requested
            // branch is missing; without RandomBranch, BranchToPick stays 0, so the first key in
            // enumeration order is used.
            if (RandomBranch || string.IsNullOrEmpty(StartingBranch) || !dialogue.DialogueBranches.ContainsKey(StartingBranch))
            {
                int i = 0;
                int BranchToPick = 0;

                if (RandomBranch)
                {
                    if (FirstRandom)
                    {
                        Random r = new Random();
                        // NextDouble is below 1, so the result lies from 0 to count minus 1; with
                        // 5 branches, 0.99 gives index 4.
                        BranchNumber = (Int32)(r.NextDouble() * dialogue.DialogueBranches.Keys.Count);
                        FirstRandom = false;
                    }
                    // An index left over from a dialogue of more branches wraps into this one's.
                    BranchToPick = BranchNumber % dialogue.DialogueBranches.Count;
                    BranchNumber++;
                    // Wraps the next index to 0 once it reaches the branch count, so with 5
                    // branches the order after 4 is 0.
                    if (BranchNumber == dialogue.DialogueBranches.Values.Count)
                        BranchNumber = 0;
                }

                // The branch is found by counting keys in enumeration order, so the pick depends
                // on the dictionary's ordering.
                foreach (string branchID in dialogue.DialogueBranches.Keys)
                {
                    if (i == BranchToPick)
                        StartingBranch = branchID;
                    i++;
                }
            }

            // A non-zero GlobalMin writes into the shared dialogue object, so the changed minimum
            // time stays on that branch for later plays too.
            if (GlobalMin != 0)
                dialogue.DialogueBranches[StartingBranch].GlobalMinTime = Time + GlobalMin;

            DialogueBranch b = branchPlayer.Play(currentDialogue, StartingBranch);
            // Consequences of the starting branch are only recorded as text here, while later
            // branches pass them to ExecCommand in HandleHubEnd.
            foreach (string s in b.Consequences.Keys)
                consequences.Add(s + ": " + b.Consequences[s]);
        }

        /// <summary>
        /// Handle branchplayer ending.
        /// </summary>
        private void HandleBranchEnd()
        {
            DrawFaded = false;
            string hub = branchPlayer.NextHub;
            // A branch whose NextHub is not a known hub ends the conversation.
            if (currentDialogue.DialogueHubs.ContainsKey(hub))
            {
                hubPlayer.Play(currentDialogue, hub);
                currentState = DialogueState.Hub;
            }
            else
            {
                currentState = DialogueState.Stopped;
            }
        }

        /// <summary>
        /// Handle hubplayer ending.
        /// </summary>
        private void HandleHubEnd()
        {
            string choice = hubPlayer.ChosenBranch;
            // A hub that ends with no chosen branch stops the conversation.
            if (choice == null)
            {
                currentState = DialogueState.Stopped;
                return;
            }
            if (currentDialogue.DialogueBranches.ContainsKey(choice))
            {
                DialogueBranch b;
                // Investigate choices pass the hub ID so the branch can be given its hub to return
                // to.
                if (hubPlayer.ChoiceIsInvestigate)
                    b = branchPlayer.Play(currentDialogue, choice, hubPlayer.HubID);
                else
                    b = branchPlayer.Play(currentDialogue, choice);
                foreach (string s in b.Consequences.Keys)
                    if (ExecCommand != null)
                        ExecCommand(s);
                currentState = DialogueState.PlayingBranch;
            }
            else
            {
                currentState = DialogueState.Stopped;
            }
        }

        // Handles our Input
        /// <summary>
        /// Handles input.  Compare dialogue state and current dialogue state to an enumerated list.
        /// </summary>
        /// <param name="input"></param>
        public void HandleInput(DialogInputState input)
        {
            switch (currentState)
            {
                case DialogueState.PlayingBranch:
                    if (input.IsDialogueSkipLine(null))
                    {
                        // The first skip press only switches to the faded view; a second press
                        // while faded skips lines.
                        if (DrawFaded)
                            branchPlayer.SkipLines();
                        else
                            DrawFaded = true;
                    }
                    else if (Engine_IsCancelDown != null)
                    {
                        if (Engine_IsCancelDown())
                        {
                            currentState = DialogueState.Stopped;
                            // Cancelling during a branch stops any playing voice at once; the hub
                            // case below stops no sound.
                            if (branchPlayer.currentSound != null)
                                branchPlayer.currentSound.Stop(AudioStopOptions.Immediate);
                            branchPlayer.speechLines.Clear();
                        }
                    }
                    break;
                case DialogueState.Hub:
                    hubPlayer.HandleInput(input);
                    if (Engine_IsCancelDown != null)
                    {
                        if (Engine_IsCancelDown())
                        {
                            currentState = DialogueState.Stopped;
                            branchPlayer.speechLines.Clear();
                        }
                    }
                    break;
            }
        }

        // Runs a game tick for our Player
        /// <summary>
        /// Run Update code.  Compare dialogue state and current dialogue state to an enumerated list.
        /// </summary>
        /// <param name="gameTime"></param>
        public void Update(GameTime gameTime)
        {
            switch (currentState)
            {
                case DialogueState.PlayingBranch:
                    branchPlayer.Update(gameTime);
                    if (branchPlayer.playingSpeechLine != null)
                    {
                        string subtitle = branchPlayer.playingSpeechLine.Subtitle;
                        int printed = (int)branchPlayer.playingSpeechLine.Amount;
                        float IncrementAmount = .5f;
                        // The check looks at the character just printed; the upper bound keeps the
                        // index inside the subtitle once all of it is shown.
                        if (printed >= 1 && printed < subtitle.Length)
                        {
                            // After a comma, exclamation mark, full stop or question mark the step
                            // drops from .5 to .05 letters per update, so print-out pauses about
                            // ten times longer after punctuation.
                            if (subtitle[printed - 1].ToString() == "," || subtitle[printed - 1].ToString() == "!" || subtitle[printed - 1].ToString() == "." || subtitle[printed - 1].ToString() == "?")
                                IncrementAmount = .05f;
                        }
                        // A PrintOutSpeed of zero means default speed, not a stop; otherwise it
                        // scales the step, so 2 doubles it to 1 letter per update.
                        if (branchPlayer.playingSpeechLine.PrintOutSpeed != 0)
                            IncrementAmount *= (float)branchPlayer.playingSpeechLine.PrintOutSpeed;

                        branchPlayer.playingSpeechLine.Amount += IncrementAmount; //This is the time interval between text printing out
                    }
                    // Branch end is checked after the update in the same frame, so a finished
                    // branch moves on to its hub without waiting a frame.
                    if (branchPlayer.State == BranchPlayer.BranchPlayerState.Stopped)
                        HandleBranchEnd();
                    break;
                case DialogueState.Hub:
                    hubPlayer.Update(gameTime);
                    if (hubPlayer.State == HubPlayer.HubPlayerState.Stopped)
                        HandleHubEnd();
                    break;
            }
        }

        /// <summary>
        /// Draw the lines so that they show up during a Faded state.
        /// </summary>
        /// <param name="Faded"></param>
        public void DrawLines(Boolean Faded)
        {
            Vector2 TextLocation = new Vector2(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height - 90 * MenuScale);
            // Moves the first line up by one text height per extra line, so the block of lines
            // ends at the same place near the bottom; 3 lines start two heights higher.
            TextLocation.Y -= ((branchPlayer.speechLines.Count - 1) * font.MeasureString("blah").Y);
            foreach (SpeechLine speechLine in branchPlayer.speechLines)
            {
                // In the normal view, lines after the one playing are not drawn yet; the faded
                // view draws every line.
                if (Faded || (branchPlayer.speechLines.IndexOf(speechLine) <= branchPlayer.speechLines.IndexOf(branchPlayer.playingSpeechLine)))
                {
                    String output;
                    if (speechLine == branchPlayer.playingSpeechLine && !Faded)
                    {
                        // Amount is a fractional letter count; the cast drops the fraction, so 4.5
                        // shows 4 letters, and once it passes the length the full text is shown.
                        if (speechLine.Subtitle.Length > speechLine.Amount)
                            output = speechLine.Subtitle.Substring(0, (int)speechLine.Amount);
                        else
                            output = speechLine.Subtitle;
                    }
                    else
                        output = speechLine.Subtitle;
                    Color SubtitleColor = Color.White;
                    if (Faded)
                        SubtitleColor = new Color(.4f, .4f, .4f, .4f);

                    // Centring uses the full subtitle width rather than the partly printed text,
                    // so letters appear in place without shifting sideways.
                    Vector2 TextSize = font.MeasureString(speechLine.Subtitle);
                    if (TestPreview)
                        spriteBatch.DrawString(font, output, TextLocation - new Vector2(TextSize.X / 2, 0), SubtitleColor);

                    TextLocation.Y += TextSize.Y;
                }
            }
        }

        /// <summary>
        /// Draws the dialogue.
        /// </summary>
        /// <param name="gameTime"></param>
        public void Draw(GameTime gameTime)
        {
            if (DrawPreview)
            {
                spriteBatch.Begin();
                int x = 30;
                foreach (string s in consequences)
                {
                    x += 16;
                }

                if (currentState == DialogueState.PlayingBranch)
                {
                    if (branchPlayer.playingSpeechLine != null)
                    {
                        // The faded pass draws all lines in dim grey first, then the normal pass
                        // draws the played lines over them in white.
                        if (DrawFaded)
                            DrawLines(true);
                        DrawLines(false);
                    }
                }
                spriteBatch.End();
            }

            // The hub is drawn outside the DrawPreview block, so hub choices appear even when the
            // preview text is hidden.
            if (currentState == DialogueState.Hub)
                hubPlayer.Draw(gameTime);
        }
    }
}
