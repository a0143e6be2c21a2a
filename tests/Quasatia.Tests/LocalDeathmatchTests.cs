using System.Linq;
using Microsoft.Xna.Framework;
using Quasatia.Play;
using Xunit;

namespace Quasatia.Tests
{
    [Collection("Game")]
    public class LocalDeathmatchTests
    {
        private static GameObject Spawn(GameObjectType type, float x)
        {
            Classes.GameObjectClasses["test-" + type] = new GameObjectClass { Type = type };
            return new GameObject { Classfile = "test-" + type, Position = new Vector2(x, 0) };
        }

        /// <summary>
        /// Starts a local match with a frag limit of 2 from the main menu, on a level of a red and
        /// a blue spawnpoint and the given objects.
        /// </summary>
        private static QuasatiaGame StartMatch(TestGame game, params GameObject[] objects)
        {
            TestGame.NewDataFolder();
            LevelTests.WriteLevel("ldm-test", objects.Concat(new[] { Spawn(GameObjectType.SPAWNPOINT_RED, -5), Spawn(GameObjectType.SPAWNPOINT_BLUE, 5) }).ToArray());
            QuasatiaGame match = null;

            game.Run(() =>
            {
                game.Game.MainMenu();
                game.MainMenu.SelectEntry(TestGame.Entry(game.MainMenu, "Local"));
                MenuScreen local = (MenuScreen)game.ScreenManager._screens.Last();
                game.ScreenManager.GameConfig.LocalLevel = "ldm-test";
                game.ScreenManager.GameConfig.FragLimit = 2;
                local.SelectEntry(TestGame.Entry(local, "Start"));
                match = game.ScreenManager._screens.OfType<QuasatiaGame>().Single();
            });
            return match;
        }

        [Fact]
        public void AKillCountsAFragAndTheFragLimitEndsTheMatchWithTheMenuLater()
        {
            TestGame game = TestGame.Shared;
            QuasatiaGame match = StartMatch(game);
            Character red = match.CharacterList.Single(c => c.CharacterColorName == "Red");
            Character blue = match.CharacterList.Single(c => c.CharacterColorName == "Blue");
            Assert.True(Vector2.Distance(red.Position, new Vector2(-5, 0)) < 2);
            Assert.True(Vector2.Distance(blue.Position, new Vector2(5, 0)) < 2);
            Assert.Same(red, match.Player);
            Assert.Contains(blue, match.LocalPlayers);
            // Both stand on screen, so their info draws (a slow frame draws after at most 30
            // updates); a crash notice would have replaced the match.
            game.Run(Enumerable.Repeat<System.Action>(() => { }, 31).ToArray());
            Assert.False(red.OffScreen || blue.OffScreen);
            Assert.Contains(match, game.ScreenManager._screens);

            // The first kill counts a frag; the dead player comes back at its colour's spawn.
            game.Run(() => blue.Health = 0, () => { });
            Assert.Equal(1, red.Score);
            Assert.False(match.EndedGame);
            game.Run(() => match.Time += Engine.RespawnDelay, () => { });
            Assert.Equal(CharacterState.GROUND, blue.State);
            Assert.Equal(blue.MaxHealth, blue.Health);
            Assert.Equal(1, blue.RespawnCount);
            Assert.True(Vector2.Distance(blue.Position, new Vector2(5, 0)) < 2);

            game.Run(() => blue.Health = 0, () => { });
            Assert.True(match.EndedGame);

            game.Run(() => match.EndedGameTime = match.RealTime - 9, () => { });
            Assert.IsType<MenuScreen>(game.ScreenManager._screens.Last());
            // The match gave the shared LDMPlayer class its weapons; other tests' players load it afresh.
            Classes.CharacterClasses.Remove("LDMPlayer");
        }

        [Fact]
        public void ThunderboltsThrownAtTheOtherPlayerTakeItsHealthAndTheKillIsAFrag()
        {
            TestGame game = TestGame.Shared;
            QuasatiaGame match = StartMatch(game, new GameObject { Classfile = @"Weapons\thunderbolt-pickup", Position = new Vector2(-5, 0) });
            Character red = match.Player;
            Character blue = match.LocalPlayers.Single();

            // The match's only weapon thrown, red's info draws from an empty inventory.
            game.Run(() => match.Throw(red, blue.Position));
            game.Run(Enumerable.Repeat<System.Action>(() => { }, 31).ToArray());
            Assert.Null(red.MainInventory.CurrentItem);
            Assert.Contains(match, game.ScreenManager._screens);
            Assert.Equal(blue.MaxHealth - 50, blue.Health);
            Assert.Equal(@"Weapons\thunderbolt", blue.LastAttackerWeapon.Classfile);

            // A second thunderbolt, picked up beside the spawnpoint (E), kills.
            game.Run(() => match.Interact(), () => match.Throw(red, blue.Position));
            game.Run(Enumerable.Repeat<System.Action>(() => { }, 31).ToArray());
            Assert.Equal(CharacterState.DEAD, blue.State);
            Assert.Equal(1, red.Score);
            Classes.CharacterClasses.Remove("LDMPlayer");
        }
    }
}
