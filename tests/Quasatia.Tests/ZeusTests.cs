/*
 * Drives the Zeus level scripts end to end through the shared test game. Each test writes a level
 * file into a fresh data folder, starts that level and fires level triggers inside TestGame.Run.
 * It then inspects the script's dialogue, the screen list or the characters. The class is in the
 * "Game" collection, so its tests share TestGame.Shared with the other tests there, and xUnit runs
 * them one after another rather than in parallel.
 */
using System;
using System.Linq;
using DialogueSystem;
using Microsoft.Xna.Framework;
using Quasatia.Play;
using Xunit;

namespace Quasatia.Tests
{
    [Collection("Game")]
    public class ZeusTests
    {
        [Fact]
        public void ZeusHubLoadsItsConversationAndZeusTalk1PlaysBranch1()
        {
            // Every test starts from a new data folder before writing the level that StartLevel
            // then loads by name.
            TestGame.NewDataFolder();
            LevelTests.WriteLevel("Zeus-hub", LevelTests.Hero(0));
            TestGame game = TestGame.Shared;
            QuasatiaGame level = LevelTests.StartLevel(game, "Zeus-hub", null);
            // Starting "Zeus-hub" must install a Zeus object as the level script; IsType fails the
            // test on any other type and hands back the typed script.
            Zeus zeus = Assert.IsType<Zeus>(level.CurrentLevelScript);

            // The trigger is added in the first action; the empty second action gives the game one
            // more pass before the dialogue state is read.
            game.Run(() => level.AddLevelTrigger("ZeusTalk1"), () => { });

            BranchPlayer branch = zeus.dialogplayer.branchPlayer;
            Assert.Equal(DialoguePlayer.DialogueState.PlayingBranch, zeus.dialogplayer.currentState);
            // Branch 1 opens on speech line L1, whose sound source is "zeus-level-L1", and that
            // sound must already be playing.
            Assert.Equal("L1", branch.playingSpeechLine.SpeechLineID);
            Assert.Equal("zeus-level-L1", branch.playingSpeechLine.SoundSource);
            Assert.True(branch.currentSound.IsPlaying);
        }

        [Fact]
        public void TheShieldedZeusFightRunsWithThePlayersHandsEmpty()
        {
            TestGame.NewDataFolder();
            // A class with only ZeusPowers set is registered under "test-zeus", so the character
            // at (20, 0) takes Zeus's part without a class file of its own.
            Classes.CharacterClasses["test-zeus"] = new CharacterClass { ZeusPowers = true };
            LevelTests.WriteLevel("Zeus-palace", LevelTests.Hero(0), new Character { Classname = "test-zeus", Position = new Vector2(20, 0) }, LevelTests.Marker("z", 5));
            TestGame game = TestGame.Shared;
            QuasatiaGame level = LevelTests.StartLevel(game, "Zeus-palace", null);

            // Both fight triggers fire in the same action while the hero holds nothing, followed
            // by two empty passes.
            game.Run(() => { level.AddLevelTrigger("ZeusFight"); level.AddLevelTrigger("ZeusStage2"); }, () => { }, () => { });

            // No crash notice took the game screen away, and the guard spawned at "z" is the objective.
            Assert.Contains(level, game.ScreenManager._screens);
            // The spawn at marker "z" is the flying end guard, and it becomes the level's
            // objective.
            Assert.Contains(level.LevelScriptObjectiveEntities, e => e is Character && ((Character)e).Classname == @"zeus\guard-flying-end");
        }

        [Fact]
        public void APickedUpThunderboltThrownAtTheShieldedZeusStunsHim()
        {
            TestGame.NewDataFolder();
            // This time the Zeus class also gets 100 health, and the thunderbolt pickup lies at
            // (1, 0).
            Classes.CharacterClasses["test-zeus"] = new CharacterClass { ZeusPowers = true, Health = 100 };
            LevelTests.WriteLevel("Zeus-palace", LevelTests.Hero(0), new Character { Classname = "test-zeus", Position = new Vector2(20, 0) }, LevelTests.Marker("z", -10),
                new GameObject { Classfile = @"Weapons\thunderbolt-pickup", Position = new Vector2(1, 0) });
            TestGame game = TestGame.Shared;
            QuasatiaGame level = LevelTests.StartLevel(game, "Zeus-palace", null);
            Character zeus = level.CharacterList.Find(c => c.Classname == "test-zeus");
            string held = null;

            game.Run(() => level.AddLevelTrigger("ZeusFight"), () =>
            {
                // Focus is refreshed before Interact so that PICKUP acts on the focused
                // thunderbolt; the held item's class file is read between the pickup and the
                // throw.
                level.UpdateFocus();
                level.Player.InteractType = InteractType.PICKUP;
                level.Interact();
                held = level.Player.MainInventory.CurrentItem.Classfile;
                level.Throw(level.Player, zeus.Position);
            });
            // Sixty empty actions give the thrown bolt time to travel to Zeus at x = 20.
            game.Run(Enumerable.Repeat<Action>(() => { }, 60).ToArray());

            Assert.Equal(@"Weapons\thunderbolt-pickup", held);
            // The hit leaves Zeus prone, and LastAttackerWeapon is null once the frames have run.
            Assert.True(zeus.Prone);
            Assert.Null(zeus.LastAttackerWeapon);
        }
    }
}
