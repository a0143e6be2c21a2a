using System;
using System.Collections.Generic;
using DialoguePipeline;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DialogueSystem.Tests
{
    /// <summary>
    /// One game window (under Xvfb) with the previewer's Dialog content, and a player joined as
    /// Game1 joins it, stepped at 60 frames a second.
    /// </summary>
    static class Preview
    {
        static Game game;
        static TimeSpan clock;

        public static Game Game
        {
            get
            {
                if (game == null)
                {
                    game = new Game();
                    new GraphicsDeviceManager(game);
                    game.Content.RootDirectory = "Dialog";
                    game.RunOneFrame();
                }
                return game;
            }
        }

        public static DialoguePlayer Start(Dialogue dialogue, string file = "test.xml", params string[] cues)
        {
            var player = new DialoguePlayer(Game, Game.Content);
            player.TestPreview = true;
            player.DialogSoundCueList = new HashSet<string>(cues);
            player.font = Game.Content.Load<SpriteFont>("dialogueFont");
            player.MenuScale = 1;
            player.Start(dialogue, file, null, false, 0, 0);
            return player;
        }

        /// <summary>
        /// Runs frames as Game1.Update does, with the given keys held down on every frame.
        /// </summary>
        public static void Run(DialoguePlayer player, DialogInputState input, double seconds, params Keys[] held)
        {
            for (int i = 0; i < seconds * 60; i++)
            {
                input.LastKeyboardStates[0] = input.CurrentKeyboardStates[0];
                input.CurrentKeyboardStates[0] = new KeyboardState(held);
                clock += TimeSpan.FromSeconds(1 / 60.0);
                player.HandleInput(input);
                player.Update(new GameTime(clock, TimeSpan.FromSeconds(1 / 60.0)));
            }
        }

        public static Dialogue Talk()
        {
            return new Dialogue { StartingBranchID = "Start" };
        }

        /// <summary>
        /// Adds a branch whose lines each last a second and carry the command "run " + line ID.
        /// </summary>
        public static void Branch(Dialogue d, string id, string nextHub, string preview, params string[] lines)
        {
            var branch = new DialogueBranch { DialogueBranchID = id, NextHubID = nextHub, PreviewText = preview };
            foreach (string line in lines)
            {
                d.SpeechLines[line] = new SpeechLine { SpeechLineID = line, Subtitle = "Line " + line, Command = "run " + line };
                branch.SpeechLineIDs.Add(line);
            }
            d.DialogueBranches[id] = branch;
        }

        public static void Hub(Dialogue d, string id, params string[] branches)
        {
            var hub = new DialogueHub { DialogueHubID = id };
            for (int i = 0; i < branches.Length; i++)
                hub.Branches[(BranchPosition)i] = branches[i];
            d.DialogueHubs[id] = hub;
        }
    }
}
