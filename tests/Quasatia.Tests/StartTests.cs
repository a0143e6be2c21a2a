/*
 * Checks the game's start-up path: the main menu built for each profile layout, options and key
 * bindings written to the settings file, command-line switches, the crash notice that replaces all
 * screens, and console drawing. Most tests start from a fresh data folder and use the shared game,
 * so any setting they change is put back before they end. Menu entries are found through
 * TestGame.Entry by their text. The drawing tests render the screen manager into its final render
 * target and compare the pixels.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Quasatia.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        /// <summary>
        /// A profile folder under ProfilesPath; with withSave it also holds an empty village-act1
        /// saved game, enough for the menu to see a save.
        /// </summary>
        private static void MakeProfile(string name, bool withSave)
        {
            string dir = Path.Combine(ScreenManager.ProfilesPath, name);
            Directory.CreateDirectory(dir);
            if (withSave)
                File.WriteAllText(Path.Combine(dir, "village-act1" + ScreenManager.SavedGameExtension), "");
        }

        /// <summary>
        /// Builds the main menu again, as the game does on each return to it, and gives it back.
        /// </summary>
        private static MenuScreen ShowMainMenu(TestGame game)
        {
            MenuScreen menu = null;
            game.Run(() =>
            {
                // Console access is turned off before the menu is built.
                Start.AllowConsoleAccess = false;
                game.Game.MainMenu();
                menu = game.MainMenu;
            });
            return menu;
        }

        [Fact]
        public void LeavingOptionsWritesTheSettingsThatTheNextStartReads()
        {
            TestGame.NewDataFolder();
            TestGame game = TestGame.Shared;
            MenuScreen options = null;
            int music = 0;
            game.Run(() =>
            {
                game.Game.MainMenu();
                // The Options submenu is taken from its entry before it is opened, so the test
                // holds the same menu that is shown.
                options = TestGame.Entry(game.MainMenu, "Options").SubMenu;
                game.MainMenu.SelectEntry(TestGame.Entry(game.MainMenu, "Options"));
                music = game.ScreenManager.GameConfig.MusicVolume;
                // One step down on the music value.
                options.ChangeValue(TestGame.Entry(options, "Music:"), -1);
                // Changing a value writes nothing yet; the settings file appears only after Back
                // in the next step.
                Assert.False(File.Exists(GameConfig.FileName));
            }, () => options.SelectEntry(TestGame.Entry(options, "Back")));

            // A fresh Load reads the file back, with the volume one below where it started.
            Assert.Equal(music - 1, GameConfig.Load().MusicVolume);
        }

        [Fact]
        public void MainMenuOffersNewGameWithNoProfile()
        {
            TestGame.NewDataFolder();
            MenuScreen menu = ShowMainMenu(TestGame.Shared);

            // With no profile the entries come in this order, and the first one starts a new game.
            Assert.Equal(new[] { "Campaign", "Online", "Local", "Options", "Credits", "Quit" }, menu.Entries.Select(e => e.Text));
            Assert.Equal(EntryType.NewGame, menu.Entries[0].Type);
        }

        [Fact]
        public void MainMenuOffersContinueForAProfileWithASave()
        {
            TestGame.NewDataFolder();
            MakeProfile("Hero", true);
            MenuScreen menu = ShowMainMenu(TestGame.Shared);

            MenuEntry campaign = TestGame.Entry(menu, "Campaign");
            // One profile with a save makes the first entry load the last save, and Campaign opens
            // a screen of load, new profile and back.
            Assert.Equal(EntryType.LoadLastSave, menu.Entries[0].Type);
            Assert.Equal(EntryType.Screen, campaign.Type);
            Assert.Equal(new[] { EntryType.LoadGameScreen, EntryType.NewProfileScreen, EntryType.BackItem }, campaign.SubMenu.Entries.Select(e => e.Type));
        }

        [Fact]
        public void TwoProfilesAreChosenBetweenBeforeLoading()
        {
            TestGame.NewDataFolder();
            MakeProfile("A", false);
            MakeProfile("B", false);
            MenuScreen menu = ShowMainMenu(TestGame.Shared);

            // With two profiles no save is offered directly; Campaign first asks which profile to
            // use.
            Assert.DoesNotContain(menu.Entries, e => e.Type == EntryType.LoadLastSave);
            Assert.Equal(EntryType.SelectProfile, TestGame.Entry(menu, "Campaign").SubMenu.Entries[0].Type);
        }

        [Fact]
        public void ChapterSelectNeedsDeveloperMode()
        {
            TestGame.NewDataFolder();
            TestGame game = TestGame.Shared;
            // Developer mode is set off, on and off again on the shared game, so later tests see
            // it off.
            game.ScreenManager.GameConfig.DeveloperMode = false;
            MenuScreen without = TestGame.Entry(ShowMainMenu(game), "Options").SubMenu;
            game.ScreenManager.GameConfig.DeveloperMode = true;
            MenuScreen with = TestGame.Entry(ShowMainMenu(game), "Options").SubMenu;
            game.ScreenManager.GameConfig.DeveloperMode = false;

            Assert.DoesNotContain(without.Entries, e => e.Text == "Chapter Select" || e.Text == "Send Stats:");
            Assert.Contains(with.Entries, e => e.Text == "Chapter Select");
            Assert.Contains(with.Entries, e => e.Text == "Send Stats:");
        }

        [Fact]
        public void DevSwitchAddsChapterSelect()
        {
            TestGame.NewDataFolder();
            // A new game started with the -dev switch, not the shared one.
            TestGame game = new TestGame("-dev");
            game.Run();

            Assert.Contains(TestGame.Entry(game.MainMenu, "Options").SubMenu.Entries, e => e.Text == "Chapter Select");
        }

        [Fact]
        public void DialogSwitchEndsInTheCrashNoticeWhoseContinueShowsTheMainMenu()
        {
            TestGame.NewDataFolder();
            TestGame game = new TestGame("-dialog");
            game.Run();

            // After the switch the crash notice is the only screen left, and the log names the
            // cause.
            MessageBoxScreen notice = Assert.IsType<MessageBoxScreen>(Assert.Single(game.ScreenManager._screens));
            Assert.StartsWith("Error occured. Hit 'continue'", notice.Message);
            Assert.Contains("DialogTest not supported", File.ReadAllText(GameConsole.LogFile));

            // Continue, then one more step, leaves only the main menu.
            game.Run(() => notice.Continue(), () => { });
            Assert.True(Assert.IsType<MenuScreen>(Assert.Single(game.ScreenManager._screens)).IsMainMenu);
        }

        /// <summary>
        /// Does its work in the screens' update, as a key press on a menu would.
        /// </summary>
        private class Press : GameScreen
        {
            /// <summary>
            /// Called on every update for as long as the screen stays added.
            /// </summary>
            public Action Action;

            public override void Update(Microsoft.Xna.Framework.GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
            {
                Action();
            }
        }

        [Fact]
        public void ALevelThatFailsToOpenFromTheMenuEndsInTheCrashNotice()
        {
            TestGame.NewDataFolder();
            TestGame game = TestGame.Shared;
            game.Run(() =>
            {
                game.Game.MainMenu();
                MenuScreen menu = game.MainMenu;
                // Adding Press makes the Campaign selection happen during the next update, on the
                // same path as a key press.
                game.ScreenManager.AddScreen(new Press { Action = () => menu.SelectEntry(TestGame.Entry(menu, "Campaign")) });
            }, () => { });

            // The level does not open, so the crash notice is the only screen and the log names
            // the level file.
            Assert.IsType<MessageBoxScreen>(Assert.Single(game.ScreenManager._screens));
            Assert.Contains("village-act1.xml", File.ReadAllText(GameConsole.LogFile));
        }

        [Fact]
        public void ARebindingIsUsedAtOnceAndKeptInTheSettings()
        {
            TestGame.NewDataFolder();
            TestGame game = TestGame.Shared;
            game.Run(() =>
            {
                game.Game.MainMenu();
                MenuScreen options = TestGame.Entry(game.MainMenu, "Options").SubMenu;
                game.MainMenu.SelectEntry(TestGame.Entry(game.MainMenu, "Options"));
                options.SelectEntry(TestGame.Entry(options, "Set Controls"));
                MenuScreen controls = (MenuScreen)game.ScreenManager._screens.Last();
                controls.SelectEntry(TestGame.Entry(controls, "Left"));
                // A keyboard state with J down, handed to the controls menu after Left was
                // selected, binds Left to J.
                controls.HandleInput(new InputState { CurrentKeyboardState = new KeyboardState(Keys.J) });
                Assert.Equal(Keys.J, game.ScreenManager.KeysBinds["Left"].Key);
                controls.SelectEntry(TestGame.Entry(controls, "Back"));
            });

            Assert.Equal(Keys.J, GameConfig.Load().KeysBinds()["Left"].Key);
            // Left is set back to A on the shared game for the tests that follow.
            game.ScreenManager.KeysBinds["Left"].Key = Keys.A;
        }

        [Fact]
        public void RepeatedCrashLeavesOnlyTheNoticeAndWritesTheLogOnce()
        {
            TestGame.NewDataFolder();
            TestGame game = TestGame.Shared;
            // The same exception object is passed to both crashes.
            Exception error = new Exception("same");
            game.Run(() =>
            {
                game.Game.MainMenu();
                Start.Crash(game.ScreenManager, "Update", error);
                // The log is deleted between the two crashes and must stay absent, so the second
                // crash writes no log.
                File.Delete(GameConsole.LogFile);
                Start.Crash(game.ScreenManager, "Update", error);
            });

            Assert.False(File.Exists(GameConsole.LogFile));
            Assert.IsType<MessageBoxScreen>(Assert.Single(game.ScreenManager._screens));
        }
    

        /// <summary>
        /// Whether the screen as drawn changes when the console gets another last line.
        /// </summary>
        private static bool ConsoleDrawsANewLastLine(ScreenManager manager)
        {
            // Draws once, adds a new last line to the console, draws again and compares every
            // pixel.
            Color[] before = DrawScreen(manager);
            manager.console.AddText("WWWWWWWW");
            return !before.SequenceEqual(DrawScreen(manager));
        }

        private static Color[] DrawScreen(ScreenManager manager)
        {
            // Draws into the final render target, then unbinds it so its pixels can be read back.
            manager.GraphicsDevice.SetRenderTarget(manager.FinalRenderTarget);
            manager.Draw(new GameTime());
            manager.GraphicsDevice.SetRenderTarget(null);
            // One colour per pixel, width times height.
            Color[] pixels = new Color[manager.FinalRenderTarget.Width * manager.FinalRenderTarget.Height];
            manager.FinalRenderTarget.GetData(pixels);
            return pixels;
        }

        [Fact]
        public void AnActiveConsoleDrawsItsLastLineAndAnInactiveOneDoesNot()
        {
            TestGame.NewDataFolder();
            TestGame game = TestGame.Shared;
            // Both start at the opposite of the expected result, so a Run that skipped its action
            // fails the assertions.
            bool active = false, inactive = true;
            game.Run(() =>
            {
                game.ScreenManager.console.Active = true;
                active = ConsoleDrawsANewLastLine(game.ScreenManager);
                game.ScreenManager.console.Active = false;
                inactive = ConsoleDrawsANewLastLine(game.ScreenManager);
            });

            Assert.True(active);
            Assert.False(inactive);
        }
    }
}
