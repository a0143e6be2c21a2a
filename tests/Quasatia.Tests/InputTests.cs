/*
 * Covers input settings and play input. Key binds written with GameConfig.Save come back from
 * GameConfig.Load, and a bind that was never saved gets its default key. In a running level, a
 * held movement key pushes the player left, and Escape opens a menu. That menu's Quit entry
 * removes the game screen and leaves the main menu.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Quasatia.Play;
using Xunit;

namespace Quasatia.Tests
{
    [Collection("Game")]
    public class InputTests
    {
        [Fact]
        public void KeyBindsAreSavedWithTheSettingsAndMissingOnesGetDefaults()
        {
            TestGame.NewDataFolder();
            GameConfig config = new GameConfig();
            config.KeyBinds.Add(new KeyBind("Map", Keys.M, Buttons.Back));
            config.Save();

            // Load reads the file Save just wrote into the new data folder.
            GameConfig loaded = GameConfig.Load();

            Assert.Equal(Keys.M, loaded.KeysBinds()["Map"].Key);
            // Interact was never added to the config, so its key comes from the defaults.
            Assert.Equal(Keys.E, loaded.KeysBinds()["Interact"].Key);
        }

        [Fact]
        public void ThePlayerWalksWithTheBoundKeysAndEscapeOpensTheMenu()
        {
            TestGame.NewDataFolder();
            LevelTests.WriteLevel("test-walk", LevelTests.Hero(0));
            TestGame game = TestGame.Shared;
            QuasatiaGame level = LevelTests.StartLevel(game, "test-walk", null);
            Vector2 velocity = Vector2.Zero;

            game.Run(() =>
            {
                InputState input = game.ScreenManager.Input;
                // A and Escape are down together in one keyboard state, so one frame both moves
                // the player and opens the menu.
                input.CurrentKeyboardState = new KeyboardState(Keys.A, Keys.Escape);
                // Controls are updated before the character, so the velocity read next already
                // reflects the A key.
                level.UpdatePlayerControls();
                level.UpdateCharacter(level.Player);
                // Velocity is read before HandleInput, because Escape then opens the menu over the
                // level.
                velocity = level.Player.Body.LinearVelocity;
                level.HandleInput(input);
            });

            Assert.True(velocity.X < 0);
            Assert.True(level.Player.FacingLeft);
            MenuScreen menu = Assert.IsType<MenuScreen>(game.ScreenManager._screens.Last());
            // Selecting Quit runs in its own frame, after the menu has been pushed.
            game.Run(() => menu.SelectEntry(menu.Entries.Single(e => e.Text == "Quit")));
            Assert.DoesNotContain(game.ScreenManager._screens, s => s is QuasatiaGame);
            Assert.Contains(game.ScreenManager._screens, s => s is MenuScreen && ((MenuScreen)s).IsMainMenu);
        }
    }
}
