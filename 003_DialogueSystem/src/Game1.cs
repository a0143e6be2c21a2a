/*
 * Runs the dialogue player as a standalone test. At load time it sets up XACT audio, collects
 * voice cue names from the audio project file, reads a dialogue from XML and starts it. On each
 * frame it refreshes the shared input snapshot, lets the player react to input and then advance,
 * and draws it over a cleared screen. The input state is created in Initialize and the player in
 * LoadContent, both of which run before the framework calls Update or Draw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Intermediate;
using DialoguePipeline;

namespace DialogueSystem
{
    public class Game1 : Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        DialogInputState inputState;

        public AudioEngine AudEngine;
        public SoundBank SoundBank;
        public WaveBank WaveBank;
        public AudioEmitter Emitter;
        public AudioListener Listener;
        public HashSet<string> DialogSoundCueList;

        String dialogFile;

        Dialogue dialogue;
        DialoguePlayer dp;

        public Game1(string[] args)
        {
            // dialog directory for consistency
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Dialog";
            this.graphics.PreferredBackBufferWidth = 1024;
            IsMouseVisible = true;

            // A single command-line argument names the dialogue XML to load. Any other argument
            // count falls back to a fixed file.
            if (args.Length == 1)
                dialogFile = args[0];
            else
                dialogFile = "C:\\Users\\DevUser\\Desktop\\Quasatia\\Dialog\\conversations\\acropolis\\hephaestus.xml";
        }

        protected override void Initialize()
        {
            this.inputState = new DialogInputState();

            base.Initialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Get the sound to play
            Emitter = new AudioEmitter();
            Emitter.Position = Vector3.Zero;
            Listener = new AudioListener();
            Listener.Position = Vector3.Zero;
            // The sound and wave banks are handed to the player's branch player further down, so
            // they must exist before the dialogue starts.
            AudEngine = new AudioEngine("Dialog/VoiceCompiled/voice.xgs");
            SoundBank = new SoundBank(AudEngine, "Dialog/VoiceCompiled/Voices.xsb");
            WaveBank = new WaveBank(AudEngine, "Dialog/VoiceCompiled/Voices.xwb");

            // Create list for test functionality to play soundcues directly
            DialogSoundCueList = new HashSet<string>();
            // Read voice.xap for list if Sound cues. Add to DialogSoundCueList HashSet.
            FileInfo f = new FileInfo("Dialog/VoiceCompiled/voice.xap");
            StreamReader sr = f.OpenText();

            string s;
            string line = "";
            string lastline = "";
            // Because lastline is given the previous value of line, it trails s by two lines. A
            // cue name is therefore read from the second line after a line that is exactly four
            // spaces plus "Cue". For example, "        Name = Greeting;" gives "Greeting" once the
            // prefix and the semicolon are removed.
            while ((s = sr.ReadLine()) != null)
            {
                if (lastline == "    Cue")
                {
                    string SoundCueLabel = s.Replace("        Name = ", "").Replace(";", "");
                    DialogSoundCueList.Add(SoundCueLabel);
                }
                lastline = line;
                line = s;
            }
            sr.Close();

            using (XmlReader xmlReader = XmlReader.Create(dialogFile))
            {
                dialogue = IntermediateSerializer.Deserialize<Dialogue>(xmlReader, null);
            }

            dp = new DialoguePlayer(this, this.Content);
            dp.TestPreview = true;
            dp.DialogSoundCueList = DialogSoundCueList;
            dp.font = Content.Load<SpriteFont>("dialogueFont");
            dp.branchPlayer.WaveBank = WaveBank;
            dp.branchPlayer.SoundBank = SoundBank;

            dp.MenuScale = 1;

            dp.Listener = Listener;
            dp.Emitter = Emitter;

            // With a null branch, no random pick and zero GlobalMin, the dialogue's own starting
            // branch is used if it exists, and no minimum time is set.
            dp.Start(dialogue, dialogFile, null, false, 0, 0); // start dialog
            dp.DrawPreview = true;  // Used by Dialog Editor. Set to false if need to hide dialog that will be drawn by Engine UI.
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                this.Exit();

            // The snapshot must be refreshed before HandleInput so that new-press checks compare
            // this frame with the last one. Handling input before dp.Update lets a skip or cancel
            // take effect in the same tick.
            inputState.Update();
            dp.HandleInput(inputState);
            dp.Update(gameTime);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);
            // The player begins and ends its own sprite batch, so none is opened here.
            dp.Draw(gameTime);

            base.Draw(gameTime);
        }
    }
}
