using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Quasatia.Tests
{
    /// <summary>
    /// Starts the real game and runs its loop (Game.Run, as Program does) until the logo has
    /// handed over to the main menu, then runs each step of a test between frames. MonoGame takes
    /// the first thread that touches it as its UI thread, so every game of the tests runs on one
    /// thread of its own; and a process holds only a few games, so the tests share one where the
    /// command line doesn't matter.
    /// </summary>
    public sealed class TestGame
    {
        private static TestGame _shared;
        /// <summary>
        /// Every game stays referenced: a collected game's finalizer would take its window away
        /// from under the others.
        /// </summary>
        private static System.Collections.Generic.List<TestGame> _games = new System.Collections.Generic.List<TestGame>();

        public static TestGame Shared
        {
            get
            {
                if (_shared == null)
                    _shared = new TestGame();
                return _shared;
            }
        }

        private static BlockingCollection<Action> _work = new BlockingCollection<Action>();

        static TestGame()
        {
            Thread thread = new Thread(() => { foreach (Action action in _work.GetConsumingEnumerable()) action(); });
            thread.IsBackground = true;
            thread.Start();
        }

        private static void OnGameThread(Action action)
        {
            ExceptionDispatchInfo error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            _work.Add(() =>
            {
                try { action(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                done.Set();
            });
            done.Wait();
            if (error != null)
                error.Throw();
        }

        public Start Game;

        /// <summary>
        /// Points the game's data at a new empty folder, and returns it.
        /// </summary>
        public static string NewDataFolder()
        {
            ScreenManager.DataPath = Path.Combine(Path.GetTempPath(), "quasatia-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ScreenManager.DataPath);
            return ScreenManager.DataPath;
        }

        public TestGame(params string[] args)
        {
            _games.Add(this);
            Start.AllowConsoleAccess = false;
            OnGameThread(() =>
            {
                Game = new Start(args);
                Game.ScreenManager.GameConfig.ProgrammerMode = true;
            });
        }

        public ScreenManager ScreenManager
        {
            get { return Game.ScreenManager; }
        }

        public MenuScreen MainMenu
        {
            get { return ScreenManager._screens.OfType<MenuScreen>().Last(m => m.IsMainMenu); }
        }

        public static MenuEntry Entry(MenuScreen menu, string text)
        {
            return menu.Entries.First(e => e.Text == text);
        }

        /// <summary>
        /// Runs the game until the logo is gone, then each step once, a frame apart, and ends the
        /// loop; a minute at most, as a loaded machine runs slowly.
        /// </summary>
        public void Run(params Action[] steps)
        {
            OnGameThread(() =>
            {
                Driver driver = new Driver(Game, steps);
                Game.Components.Add(driver);
                Game.Run();
                Game.Components.Remove(driver);
                // MonoGame's SDL platform keeps its exit count after Run returns, which would end
                // the next Run after one frame.
                object platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
                platform.GetType().GetField("_isExiting", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(platform, 0);
                // Nor its last tick's time, against which the next Run's new timer would first
                // wait out the whole of this one.
                Game.ResetElapsedTime();
                if (driver.Error != null)
                    driver.Error.Throw();
                if (driver.Step < steps.Length)
                    throw new TimeoutException("Ran " + driver.Step + " of " + steps.Length + " steps; screens: "
                        + string.Join(", ", ScreenManager._screens.Select(x => x.GetType().Name)));
            });
        }

        private class Driver : GameComponent
        {
            public Action[] Steps;
            public int Step;
            public ExceptionDispatchInfo Error;
            private DateTime _end = DateTime.Now.AddSeconds(60);

            public Driver(Game game, Action[] steps)
                : base(game)
            {
                Steps = steps;
                UpdateOrder = int.MaxValue;
            }

            public override void Update(GameTime gameTime)
            {
                Start start = (Start)Game;
                bool started = start.ScreenManager._screens.Count > 0 && !(start.ScreenManager._screens[0] is LogoScreen)
                    && !start.preloadThread.IsAlive;
                try
                {
                    if (started && Step < Steps.Length)
                        Steps[Step++]();
                }
                catch (Exception e)
                {
                    Error = ExceptionDispatchInfo.Capture(e);
                }
                if (Error != null || (started && Step == Steps.Length) || DateTime.Now > _end)
                    Game.Exit();
            }
        }
    }
}
