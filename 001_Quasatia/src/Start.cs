/*
 * Sets up the game host. SpriteFonts loads every font with '?' as the fallback glyph. Start reads
 * the graphics settings from the saved config and the command-line arguments, registers
 * ScreenManager and the vibration component, shows the logo screen and loads content on a
 * background thread. Each frame is drawn into ScreenManager.FinalRenderTarget and then scaled onto
 * the back buffer by TitleSafeRatio. Exceptions from Update or Draw go to Crash, which logs them
 * and replaces every screen with an error box. MainMenu builds the menu tree and acts on the
 * launch arguments the first time it runs.
 */
#region Using Statements
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Emitters;
using Microsoft.Xna.Framework.Input;
using Quasatia.Play;
#endregion

namespace Quasatia
{
    /// <summary>
    /// Holds every sprite font the game uses, loaded once from the content manager passed in.
    /// </summary>
    public class SpriteFonts
    {
        public SpriteFont TimesNewRoman;
        public SpriteFont JSLAncient;
        public SpriteFont Arial10;
        public SpriteFont TimesNewRoman7;
        public SpriteFont TimesNewRoman10;
        public SpriteFont TimesNewRoman12;
        public SpriteFont TimesNewRoman16;
        public SpriteFont TimesNewRoman19;
        public SpriteFont TimesNewRoman22;
        public SpriteFont TimesNewRoman22Bold;
        public SpriteFont TimesNewRoman28;
        public SpriteFont CapitalisTypOasis16;
        public SpriteFont CapitalisTypOasis22Bold;
        public SpriteFont CapitalisTypOasis24;
        public SpriteFont CapitalisTypOasis24Bold;
        public SpriteFont CapitalisTypOasis32;
        public SpriteFont JSLAncient12;
        public SpriteFont JSLAncient14;
        public SpriteFont JSLAncient16;
        public SpriteFont JSLAncient18;
        public SpriteFont JSLAncient19;
        public SpriteFont JSLAncient22;
        public SpriteFont JSLAncient28;

        public SpriteFonts(ContentManager contentManager)
        {
            CapitalisTypOasis16 = contentManager.Load<SpriteFont>("Fonts/CapitalisTypOasis_16");
            CapitalisTypOasis22Bold = contentManager.Load<SpriteFont>("Fonts/CapitalisTypOasis_22Bold");
            CapitalisTypOasis24 = contentManager.Load<SpriteFont>("Fonts/CapitalisTypOasis_24");
            CapitalisTypOasis24Bold = contentManager.Load<SpriteFont>("Fonts/CapitalisTypOasis_24Bold");
            CapitalisTypOasis32 = contentManager.Load<SpriteFont>("Fonts/CapitalisTypOasis_32");
            TimesNewRoman7 = contentManager.Load<SpriteFont>("Fonts/TimesNewRoman_7");
            TimesNewRoman10 = contentManager.Load<SpriteFont>("Fonts/TimesNewRoman_10");
            TimesNewRoman12 = contentManager.Load<SpriteFont>("Fonts/TimesNewRoman_12");
            TimesNewRoman16 = contentManager.Load<SpriteFont>("Fonts/TimesNewRoman_16");
            TimesNewRoman19 = contentManager.Load<SpriteFont>("Fonts/TimesNewRoman_19");
            TimesNewRoman22 = contentManager.Load<SpriteFont>("Fonts/TimesNewRoman_22");
            TimesNewRoman22Bold = contentManager.Load<SpriteFont>("Fonts/TimesNewRoman_22Bold");
            TimesNewRoman28 = contentManager.Load<SpriteFont>("Fonts/TimesNewRoman_28");
            JSLAncient28 = contentManager.Load<SpriteFont>("Fonts/JSLAncient_28");
            JSLAncient22 = contentManager.Load<SpriteFont>("Fonts/JSLAncient_22");
            JSLAncient19 = contentManager.Load<SpriteFont>("Fonts/JSLAncient_19");
            JSLAncient18 = contentManager.Load<SpriteFont>("Fonts/JSLAncient_18");
            JSLAncient16 = contentManager.Load<SpriteFont>("Fonts/JSLAncient_16");
            JSLAncient14 = contentManager.Load<SpriteFont>("Fonts/JSLAncient_14");
            JSLAncient12 = contentManager.Load<SpriteFont>("Fonts/JSLAncient_12");
            Arial10 = contentManager.Load<SpriteFont>("Fonts/Arial_10");
            TimesNewRoman = contentManager.Load<SpriteFont>("Fonts/TimesNewRoman");
            JSLAncient = contentManager.Load<SpriteFont>("Fonts/JSLAncient");

            // With a DefaultCharacter set, drawing or measuring a character the font lacks shows
            // '?' instead of throwing an exception in the XNA SpriteFont.
            CapitalisTypOasis16.DefaultCharacter = '?';
            CapitalisTypOasis22Bold.DefaultCharacter = '?';
            CapitalisTypOasis24.DefaultCharacter = '?';
            CapitalisTypOasis24Bold.DefaultCharacter = '?';
            CapitalisTypOasis32.DefaultCharacter = '?';
            TimesNewRoman7.DefaultCharacter = '?';
            TimesNewRoman10.DefaultCharacter = '?';
            TimesNewRoman12.DefaultCharacter = '?';
            TimesNewRoman16.DefaultCharacter = '?';
            TimesNewRoman19.DefaultCharacter = '?';
            TimesNewRoman22.DefaultCharacter = '?';
            TimesNewRoman22Bold.DefaultCharacter = '?';
            TimesNewRoman28.DefaultCharacter = '?';
            JSLAncient28.DefaultCharacter = '?';
            JSLAncient22.DefaultCharacter = '?';
            JSLAncient19.DefaultCharacter = '?';
            JSLAncient18.DefaultCharacter = '?';
            JSLAncient16.DefaultCharacter = '?';
            JSLAncient14.DefaultCharacter = '?';
            JSLAncient12.DefaultCharacter = '?';
            Arial10.DefaultCharacter = '?';
            TimesNewRoman.DefaultCharacter = '?';
            JSLAncient.DefaultCharacter = '?';
        }
    }

    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Start : Game
    {
        [DllImport("user32.dll")]
        private static extern void ClipCursor(ref Rectangle rect);

        /// <summary>
        /// At 100 ns per tick, 166666 ticks is about 16.67 ms, which is roughly 60 updates per
        /// second.
        /// </summary>
        public static readonly TimeSpan TimeStep = TimeSpan.FromTicks(166666);
        public static string Version = "- DRM FREE - 1.3v";
        GraphicsDeviceManager _graphics;
        public ScreenManager ScreenManager { get; set; }
        private bool AntiAliasing;
        public Thread preloadThread;
        /// <summary>
        /// At 1 the frame fills the screen. Smaller values shrink it around the centre in Draw.
        /// </summary>
        public static float TitleSafeRatio = 1f;
        /// <summary>
        /// Set by the -dev argument. It shows Chapter Select and Send Stats in Options, and in
        /// programmer mode it opens the console.
        /// </summary>
        public static bool AllowConsoleAccess;
        /// <summary>
        /// Makes sure MainMenu acts on the launch arguments only on its first call.
        /// </summary>
        public bool MenuShown = false;

        /// <summary>
        /// Compared with each new crash, so an exception that repeats every frame saves the log
        /// only once.
        /// </summary>
        private static string LastError = "";
        public Start(string[] args)
        {
            _graphics = new GraphicsDeviceManager(this);
            // This is subscribed before the device is created, so the back buffer gets the
            // settings from PrepareDeviceSettings.
            _graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(PrepareDeviceSettings);

            try
            {
                // If the native call fails, for example because the DLL is absent, the exception
                // is printed and startup goes on.
                OptimusEnabler.NvAPI_Initialize();
            }
            catch (Exception e) { Console.Out.WriteLine(e.ToString()); }

            // ScreenManager has to exist before the back buffer size is read, because GameConfig
            // comes from it.
            ScreenManager = new ScreenManager(this);
            ScreenManager.ExecArgs = args;
            _graphics.PreferredBackBufferWidth = ScreenManager.GameConfig.Width;
            _graphics.PreferredBackBufferHeight = ScreenManager.GameConfig.Height;
            // Sets 24 display units per simulation unit, so 48 pixels correspond to 2 physics
            // units.
            ConvertUnits.SetDisplayUnitToSimUnitRatio(24f); 
            IsFixedTimeStep = true;
            // Only the first argument is checked. A -nofixedtimestep given in any other position
            // is ignored.
            if (args.Length > 0 && args[0] == "-nofixedtimestep")
                IsFixedTimeStep = false;
            TargetElapsedTime = TimeStep;
            IsMouseVisible = false;
            
            _graphics.SynchronizeWithVerticalRetrace = ScreenManager.GameConfig.VSync;

            // A first argument of -dialog forces a 1280x768 window in place of the configured size
            // and full-screen setting.
            if (args.Length > 0 && args[0] == "-dialog")
            {
                _graphics.IsFullScreen = false;
                _graphics.PreferredBackBufferWidth = 1280;
                _graphics.PreferredBackBufferHeight = 768;
            }
            else 
                _graphics.IsFullScreen = ScreenManager.GameConfig.FullScreen;

            // These flags can appear anywhere in the arguments. The loop runs after the
            // full-screen choice above, so -window overrides the config.
            foreach (string arg in args)
            {
                if (arg == "-window")
                    _graphics.IsFullScreen = false;
                if (arg == "-dev")
                    AllowConsoleAccess = true;
                if(arg == "-sendstats")
                    ScreenManager.GameConfig.SendStats = true;
            }

            Content.RootDirectory = "Content";
            ScreenManager.AntiAliasing = AntiAliasing;
            // As a registered component, ScreenManager is updated and drawn by base.Update and
            // base.Draw.
            Components.Add(ScreenManager);
            ScreenManager.GraphicsManager = _graphics;
            Components.Add(new VibrationManager(this));
            Window.Title = "Quasatia";
        }

        protected override void Initialize()
        {
            // base.Initialize runs first, so the graphics device and the components are ready
            // before any screen is added.
            base.Initialize();            
            float initialDelay = 4;
            if (ScreenManager.GameConfig.ProgrammerMode)
                initialDelay = 0.1f;
            // The logo stays up for 4 seconds, or 0.1 in programmer mode, while the
            // highest-priority thread loads the game content.
            ScreenManager.AddScreen(new LogoScreen(TimeSpan.FromSeconds(initialDelay)));
            preloadThread = new Thread(() => { ScreenManager.LoadGameContent(); });
            preloadThread.Priority = ThreadPriority.Highest;
            preloadThread.Start();
        }

        public static void Crash(ScreenManager SM, string Type, Exception e)
        {
            // A crash during drawing can leave either sprite batch between Begin and End. Each End
            // has its own try because End throws on a batch that was never begun.
            if (Type == "Drawing")
            {
                try
                {
                    SM.SpriteBatch.End();
                }
                catch
                { }
                try
                {
                    SM.ScreenEffects.SpriteBatch.End();
                }
                catch { }
            }
            // Restores the back buffer as the render target, so the message box is drawn to the
            // screen.
            SM.GraphicsDevice.SetRenderTargets(null);
            SM.console.AddErrorToLog("CRASH: " + Type);
            SM.console.AddErrorToLog(e.ToString());
            // GetTotalMemory returns bytes. For example, 5,242,880 bytes is logged as 5120KB.
            long memory = GC.GetTotalMemory(false) / 1024;
            SM.console.AddErrorToLog("Total Memory: " + memory + "KB");
            SM.console.AddErrorToLog(SM.VersionText);
            if (LastError != e.ToString())
            {
                SM.console.SaveLog();
            }
            LastError = e.ToString();
            
            MessageBoxScreen msg = new MessageBoxScreen("Error occured. Hit 'continue' to keep playing. If this happens repeatedly, try restarting game or loading an older saved game");
            SM.AddScreen(msg);
            // The message box is added first, then every other screen is removed. Going from the
            // end keeps the remaining indices valid if RemoveScreen shrinks the list as it goes.
            for (int i = SM._screens.Count - 1; i >= 0; i--)
            {
                if (SM._screens[i] != msg)
                {
                    SM.RemoveScreen(SM._screens[i]);
                }
            }
        }
        protected override void Draw(GameTime gameTime)
        {
            try
            {
                // All screens draw into FinalRenderTarget, and screen effects wrap that pass only
                // once game content is loaded.
                GraphicsDevice.SetRenderTarget(ScreenManager.FinalRenderTarget);
                if (ScreenManager.ScreenEffects != null && ScreenManager.ScreenEffects.Visible && ScreenManager.GameContentLoaded)
                    ScreenManager.ScreenEffects.BeginDraw(ScreenManager.FinalRenderTarget);
                base.Draw(gameTime);

                GraphicsDevice.SetRenderTarget(null);
                GraphicsDevice.Clear(Color.Black);

                ScreenManager.SpriteBatch.Begin();
                //Calculate size differences
                Vector2 ScreenSize = new Vector2(ScreenManager.FinalRenderTarget.Width, ScreenManager.FinalRenderTarget.Height);
                Vector2 DrawSize = ScreenSize * TitleSafeRatio;
                // The scaled frame is centred. For example, 1280x720 at a ratio of 0.9 is drawn at
                // 1152x648 with an offset of (64, 36), leaving a black border.
                Vector2 Offset = new Vector2(ScreenSize.X - DrawSize.X, ScreenSize.Y - DrawSize.Y) / 2;

                ScreenManager.SpriteBatch.Draw(ScreenManager.FinalRenderTarget, new Rectangle((int)Offset.X, (int)Offset.Y, (int)DrawSize.X, (int)DrawSize.Y), Color.White);
                
                ScreenManager.SpriteBatch.End();
            }
            catch (Exception e)
            {
                // Crash runs only when some screen exists. With no screens, the exception is
                // dropped.
                if (ScreenManager._screens.Count > 0)
                    Crash(ScreenManager, "Drawing", e);
            }
        }
        protected override void Update(GameTime gameTime)
        {
            try
            {
                base.Update(gameTime);
            }
            catch (Exception e)
            {
                if (ScreenManager._screens.Count > 0)
                    Crash(ScreenManager, "Update", e);
            }
        }

        public static void ControlsMenu(MenuScreen menu, ScreenManager ScreenManager)
        {
            // An entry per binding, by its name; choosing one binds the next key pressed.
            menu.OnExiting += ScreenManager.GameConfig.Save;
            foreach (KeyBind bind in ScreenManager.GameConfig.KeyBinds)
                menu.AddMenuItem(bind.Name, false, bind.Name, EntryType.KeyBind);
            menu.AddMenuItem("---------", EntryType.Separator);
        }

        public void MainMenu()
        {
            // Builds a new menu tree on each call. ScreenEffects is used here without a null
            // check, so it must already exist.
            ScreenManager.LevelTips = null;
            ScreenManager.ScreenEffects.Visible = true;
            // Create our menu entries.
            MenuScreen mainMenu = new MenuScreen("");
            mainMenu.IsMainMenu = true;
            mainMenu.TransitionOnTime = TimeSpan.FromSeconds(2);
            MenuScreen loadProfileMenu = new MenuScreen("");
            // Profiles and the current profile's saved games are fetched before any count below is
            // read, because the Continue, Load Game and Campaign entries depend on them.
            ScreenManager.GetProfiles();
            ScreenManager.SavedGameListRefreshNeeded = true;
            ScreenManager.GetCurrentProfileSavedGames();
            if (ScreenManager.SavedGameList.Count > 0)
            {
                mainMenu.AddMenuItem("Continue", true, null, EntryType.LoadLastSave);
            }
            // Each entry pairs a label with a map name, and some also pass a start argument. The
            // menu can only be reached from Options in developer mode or with -dev.
            MenuScreen chapterSelectMenu = new MenuScreen("Chapter Select");
            chapterSelectMenu.AddMenuItem("VillageAct1", false, "village-act1");
            chapterSelectMenu.AddMenuItem("OlympusGates", false, "Agora-gate");
            chapterSelectMenu.AddMenuItem("Agora", false, "Agora");
            chapterSelectMenu.AddMenuItem("Forest", false, "Forest");
            chapterSelectMenu.AddMenuItem("ArtemisFight", false, "Forest-grove");
            chapterSelectMenu.AddMenuItem("Apollo", false, "Apollo");
            chapterSelectMenu.AddMenuItem("Apollo Fight", false, "Apollo-upperpalace");
            chapterSelectMenu.AddMenuItem("Hades", false, "Hades");
            chapterSelectMenu.AddMenuItem("OlympusGatesAct2", false, "Agora-gate", EntryType.Game, "start-Act1");
            chapterSelectMenu.AddMenuItem("Acropolis", false, "Acropolis");
            chapterSelectMenu.AddMenuItem("Sea", false, "Sea-hub");
            chapterSelectMenu.AddMenuItem("Sea-HorseIsland", false, "Sea-HorseIsland");
            chapterSelectMenu.AddMenuItem("Sea-Quake", false, "Sea-Quake");
            chapterSelectMenu.AddMenuItem("Sea-Temple", false, "Sea-Temple");
            chapterSelectMenu.AddMenuItem("PoseidonFight", false, "Sea-posideon");
            chapterSelectMenu.AddMenuItem("Athena", false, "Athena");
            chapterSelectMenu.AddMenuItem("Athena-warfare", false, "Athena-warfare");
            chapterSelectMenu.AddMenuItem("Ares", false, "Ares");
            chapterSelectMenu.AddMenuItem("AresFight", false, "Ares", EntryType.Game, "start-Ares");
            chapterSelectMenu.AddMenuItem("OlympusGatesAct3", false, "Agora-gate", EntryType.Game, "start-Act2");
            chapterSelectMenu.AddMenuItem("Zeus", false, "Zeus-hub");
            chapterSelectMenu.AddMenuItem("ZeusFight", false, "Zeus-palace");
            chapterSelectMenu.AddMenuItem("OlympusGatesEnd", false, "Agora-gate", EntryType.Game, "start-End");
            chapterSelectMenu.AddMenuItem("Village Zeus", false, "village-zeus");
            chapterSelectMenu.AddMenuItem("Village End", false, "village-end");
            chapterSelectMenu.AddMenuItem("Stress Test", false, "StressTest");

            MenuScreen options = new MenuScreen("OPTIONS");
            options.OnExiting += ScreenManager.GameConfig.Save;
            options.SidebarScale = 1.1f;
            // Widens the sidebar by the scale, so a width of 200 becomes 220.
            options.SidebarWidth *= options.SidebarScale;
            options.AddMenuItem("Set Controls", false, EntryType.SetControls);
            options.AddMenuItem("Gamepad", false, EntryType.GamepadMode);
            options.AddMenuItem("---------", EntryType.Separator);

            if (ScreenManager.GameConfig.DeveloperMode || AllowConsoleAccess)
            {
                options.AddMenuItem("Chapter Select", false, EntryType.Screen, chapterSelectMenu);
                options.AddMenuItem("Send Stats:", EntryType.SendStats);
                options.AddMenuItem("---------", EntryType.Separator);
            }
            options.AddMenuItem("Effects:", EntryType.EffectsVolume);
            options.AddMenuItem("Music:", EntryType.MusicVolume);
            options.AddMenuItem("Voice:", EntryType.VoiceVolume);
            options.AddMenuItem("Ingame Subtitles:", EntryType.DialogText);
            options.AddMenuItem("---------", EntryType.Separator);
            options.AddMenuItem("Resolution:", EntryType.Resolution);
            options.AddMenuItem("FullScreen:", EntryType.FullScreen);
            MenuScreen AdvancedOptions = new MenuScreen("OPTIONS");
            AdvancedOptions.OnExiting += ScreenManager.GameConfig.Save;
            AdvancedOptions.SidebarScale = 1.1f;
            AdvancedOptions.SidebarWidth *= AdvancedOptions.SidebarScale;
            AdvancedOptions.AddMenuItem("VSync:", EntryType.VSync);
            AdvancedOptions.AddMenuItem("Shadows:", EntryType.Shadows);
            AdvancedOptions.AddMenuItem("---------", EntryType.Separator);
            AdvancedOptions.AddMenuItem("Back", false, EntryType.BackItem);
            // The Advanced submenu sits after the display settings and before Apply, and has its
            // own Back entry.
            options.AddMenuItem("Advanced", false, EntryType.Screen, AdvancedOptions);
            options.AddMenuItem("Apply", EntryType.VideoApply);
            options.AddMenuItem("---------", EntryType.Separator);
            options.AddMenuItem("Back", false, EntryType.BackItem);


            // With more than one profile the player first chooses a profile. With one or none, the
            // load screen opens directly.
            if (ScreenManager.ProfileList.Count > 1)
            {
                loadProfileMenu.AddMenuItem("Load Game", true, EntryType.SelectProfile);
            }
            else
            { 
                loadProfileMenu.AddMenuItem("Load Game", true, EntryType.LoadGameScreen);
            }
            // New Game asks for a profile only when profiles already exist. Otherwise it starts a
            // new game straight away.
            if (ScreenManager.ProfileList.Count > 0)
            {
                loadProfileMenu.AddMenuItem("New Game", true, EntryType.NewProfileScreen);
            }
            else
            {
                loadProfileMenu.AddMenuItem("New Game", true, EntryType.NewGame);
            }
            loadProfileMenu.AddMenuItem("Back", true, EntryType.BackItem);
            // Campaign opens the profile submenu only when a profile or a save exists. In demo
            // mode it is replaced by Restart on the first map.
            if (ScreenManager.GameConfig.DemoMode)
                mainMenu.AddMenuItem("Restart", true, "village-act1");
            else if (ScreenManager.ProfileList.Count > 0 || ScreenManager.SavedGameList.Count > 0)
                mainMenu.AddMenuItem("Campaign", true, EntryType.Screen, loadProfileMenu);
            else
                mainMenu.AddMenuItem("Campaign", true, EntryType.NewGame);
            mainMenu.AddMenuItem("Online", true, EntryType.Online);
            mainMenu.AddMenuItem("Local", true, EntryType.LocalOptions);
            mainMenu.AddMenuItem("Options", true, EntryType.Screen, options);
            mainMenu.AddMenuItem("Credits", true, EntryType.Credits);
            mainMenu.AddMenuItem("Quit", true, EntryType.ExitItem);
            
            ScreenManager.AddScreen(mainMenu);
            if (!MenuShown)
            {
                MenuShown = true;
                // A first argument of -dialog, which already forced a window in the constructor,
                // throws here. -map and +connect each need a second argument, which is passed on
                // to QuasatiaGame.
                if (ScreenManager.ExecArgs.Length > 0 && ScreenManager.ExecArgs[0] == "-dialog")
                    throw new Exception("DialogTest not supported");
                else if (ScreenManager.ExecArgs.Length > 1 && ScreenManager.ExecArgs[0] == "-map")
                    ScreenManager.AddScreen(new QuasatiaGame(ScreenManager.ExecArgs[1], false));
                else if (ScreenManager.ExecArgs.Length > 1 && ScreenManager.ExecArgs[0] == "+connect")
                    ScreenManager.AddScreen(new QuasatiaGame("", false, ScreenManager.ExecArgs[1]));
                else if (ScreenManager.GameConfig.ProgrammerMode && AllowConsoleAccess)
                {
                    // Programmer mode together with -dev opens the console and adds a frame-rate
                    // counter.
                    ScreenManager.console.Active = true;
                    Components.Add(new FrameRateCounter(ScreenManager));
                }
            }
            // Each return to the main menu starts another normal-priority thread that preloads
            // in-game content, and the field is overwritten with it.
            preloadThread = new Thread(() => { ScreenManager.PreloadInGameContent(); });
            preloadThread.Priority = ThreadPriority.Normal;
            preloadThread.Start();
        }

        private void PrepareDeviceSettings(object Sender, PreparingDeviceSettingsEventArgs args) 
        { 
            // PreserveContents keeps the back buffer's contents when render targets are switched,
            // instead of discarding them.
            args.GraphicsDeviceInformation.PresentationParameters.RenderTargetUsage = RenderTargetUsage.PreserveContents; 
        }

        /// <summary>
        /// Wraps the native entry point that the constructor calls inside a try.
        /// </summary>
        private class OptimusEnabler
        {
              [DllImport("nvapi.dll")]
              public static extern int NvAPI_Initialize();
        }

    }


}
