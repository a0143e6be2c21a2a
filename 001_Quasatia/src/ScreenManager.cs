using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Demina;
using Quasatia.Play;
using Path = System.IO.Path;

namespace Quasatia
{
    /// <summary>
    /// Holds the screen stack and what every screen shares: fonts, content, settings, the UI atlas,
    /// sounds, profiles and saved games.
    /// </summary>
    public class ScreenManager : DrawableGameComponent
    {
        /// <summary>
        /// Where the settings file, profiles, saved games and the log are kept.
        /// </summary>
        public static string DataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "Quasatia");
        public const string SavedGameExtension = ".sav";

        public List<GameScreen> _screens = new List<GameScreen>();
        private List<GameScreen> _screensToUpdate = new List<GameScreen>();
        public InputState Input = new InputState();
        public string[] ExecArgs = new string[0];
        public GameConfig GameConfig;
        public bool AntiAliasing;
        public GraphicsDeviceManager GraphicsManager;
        public SpriteBatch SpriteBatch;
        public Texture2D BlankTexture;
        public ScreenEffects ScreenEffects;
        public GameConsole console = new GameConsole();
        public string VersionText = Start.Version;
        public RenderTarget2D FinalRenderTarget;
        public List<string> LevelTips;
        public List<string> SavedGameList = new List<string>();
        public bool SavedGameListRefreshNeeded = true;
        public List<string> ProfileList = new List<string>();
        public ContentManager Content;
        public UIDictionary UIDict;
        public SpriteFonts Fonts;
        public LoadClasses LoadClasses;
        public QuasatiaGame CurrentQuasatiaGame;
        public Engine CurrentEngine;
        public volatile bool GameContentLoaded;
        public ContentManager dialogContent;
        public HashSet<string> DialogSoundCueList;
        public WaveBank WaveBank_dialog;
        public SoundBank SoundBank_dialog;
        public float ScreenScale = 1f;
        public float ViewDistance;
        public Dictionary<string, KeyBind> KeysBinds;
        public AudioEngine AudEngine;
        public float Slowmo = 1f;
        public string CurrentLevel;
        public SingleplayerSettings SingleplayerSettings;
        public Soundtrack Soundtrack;
        public ItemDropsSettings ItemDropsSettings;
        public Dictionary<Buttons, TextureBounds> ButtonTextures;
        public List<string> PlayerColorsList;
        public MultiplayerSettings MultiplayerSettings;
        public Dictionary<string, MPSkin> MPSkins;
        public Texture2D buttonBack;
        public Dictionary<string, Color> PlayerColors;
        public SoundBank SoundBank;
        public WaveBank WaveBank;
        public string LastLevel;
        public Vector2 ScreenSize;
        public Vector2 ScreenCenter;
        public bool NoCursor;

        public ScreenManager(Game game)
            : base(game)
        {
            GameConfig = GameConfig.Load();
            Content = new ThreadSafeContentManager(game.Services, "Content");
            Soundtrack = new Soundtrack(this);
            ButtonTextures = new Dictionary<Buttons, TextureBounds>();
            KeysBinds = GameConfig.KeysBinds();
        }

        protected override void LoadContent()
        {
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            BlankTexture = new Texture2D(GraphicsDevice, 1, 1);
            BlankTexture.SetData(new[] { Color.White });
            CreateFinalRenderTarget();
            ScreenEffects = new ScreenEffects(Game);
            ScreenEffects.SpriteBatch = SpriteBatch;
            ScreenEffects.LoadContent();
            foreach (GameScreen screen in _screens)
                screen.LoadContent();
        }

        /// <summary>
        /// The screens draw into this target at the back buffer's size; Start.Draw copies it to the
        /// screen.
        /// </summary>
        public void CreateFinalRenderTarget()
        {
            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            if (FinalRenderTarget != null)
                FinalRenderTarget.Dispose();
            FinalRenderTarget = new RenderTarget2D(GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, false,
                pp.BackBufferFormat, pp.DepthStencilFormat, pp.MultiSampleCount, RenderTargetUsage.PreserveContents);
            ScreenSize = new Vector2(pp.BackBufferWidth, pp.BackBufferHeight);
            ScreenCenter = ScreenSize / 2f;
            ScreenScale = ScreenSize.Y / 720f;
            if (ScreenEffects != null)
                ScreenEffects.Reload();
        }

        /// <summary>
        /// Runs on its own thread while the logo shows.
        /// </summary>
        public void LoadGameContent()
        {
            Fonts = new SpriteFonts(Content);
            UIDict = new UIDictionary(Content, "UI/ui-atlas");
            ButtonTextures[Buttons.X] = UIDict["button-x"];
            LoadClasses = new LoadClasses(this);
            SingleplayerSettings = LoadSettings<SingleplayerSettings>("Singleplayer.xml");
            ItemDropsSettings = LoadSettings<ItemDropsSettings>("ItemDrops.xml");
            MultiplayerSettings = LoadSettings<MultiplayerSettings>("Multiplayer.xml");
            MPSkins = new Dictionary<string, MPSkin>();
            foreach (MPSkin skin in MultiplayerSettings.MPSkins)
                MPSkins[skin.Filename] = skin;
            PlayerColorsList = new List<string>();
            PlayerColors = new Dictionary<string, Color>();
            foreach (PlayerColor color in MultiplayerSettings.PlayerColors)
            {
                PlayerColorsList.Add(color.Name);
                PlayerColors[color.Name] = color.Color;
            }
            AudEngine = new AudioEngine("Content/Audio/Quasatia.xgs");
            WaveBank = new WaveBank(AudEngine, "Content/Audio/Sounds.xwb");
            SoundBank = new SoundBank(AudEngine, "Content/Audio/Sounds.xsb");
            dialogContent = new ThreadSafeContentManager(Game.Services, "Content");
            WaveBank_dialog = new WaveBank(AudEngine, "Content/Audio/Dialog.xwb");
            SoundBank_dialog = new SoundBank(AudEngine, "Content/Audio/Dialog.xsb");
            // The dialogue cues are the Cue names of Dialog.xap: a "Name = ...;" line two lines
            // after a line "Cue", as DialogueSystem's Game1 reads voice.xap.
            DialogSoundCueList = new HashSet<string>();
            string[] xap = File.ReadAllLines("Content/Audio/Dialog.xap");
            for (int i = 2; i < xap.Length; i++)
                if (xap[i - 2].Trim() == "Cue")
                    DialogSoundCueList.Add(xap[i].Trim().Replace("Name = ", "").TrimEnd(';'));
            SetVolumes();
            GameContentLoaded = true;
        }

        /// <summary>
        /// The Effects and Voice volumes of the settings on their XACT categories: the sound
        /// bank's cues play in Default, the dialogue voices in Voice.
        /// </summary>
        public void SetVolumes()
        {
            AudEngine.GetCategory("Default").SetVolume(GameConfig.EffectsVolume / 10f);
            AudEngine.GetCategory("Voice").SetVolume(GameConfig.VoiceVolume / 10f);
        }

        /// <summary>
        /// A settings file of the game's content, Content/Settings/FileName.
        /// </summary>
        private T LoadSettings<T>(string FileName)
        {
            using (Stream stream = TitleContainer.OpenStream(Path.Combine(Content.RootDirectory, "Settings", FileName)))
                return (T)new System.Xml.Serialization.XmlSerializer(typeof(T)).Deserialize(stream);
        }

        /// <summary>
        /// Loads the game screen's own textures into the content cache ahead of the first level.
        /// </summary>
        public void PreloadInGameContent()
        {
            Content.Load<Texture2D>("UI/Hud/ui-bottomtile");
            Content.Load<Texture2D>("UI/charheads/head-crossout");
            Content.Load<Texture2D>("UI/Hud/ui-itembox-fill");
            Content.Load<Texture2D>("UI/Hud/ui-objbox-fill");
        }

        public static string ProfilesPath
        {
            get { return Path.Combine(DataPath, "Profiles"); }
        }

        /// <summary>
        /// The profile the settings name, or the first one when it is gone.
        /// </summary>
        public string CurrentProfile
        {
            get
            {
                if (GameConfig.Profile != null && ProfileList.Contains(GameConfig.Profile))
                    return GameConfig.Profile;
                return ProfileList.Count > 0 ? ProfileList[0] : null;
            }
        }

        /// <summary>
        /// Makes a new profile, "Player 1" or the next free number, and makes it current.
        /// </summary>
        public string NewProfile()
        {
            GetProfiles();
            int number = 1;
            while (ProfileList.Contains("Player " + number))
                number++;
            string name = "Player " + number;
            Directory.CreateDirectory(Path.Combine(ProfilesPath, name));
            GetProfiles();
            GameConfig.Profile = name;
            GameConfig.Save();
            SavedGameListRefreshNeeded = true;
            return name;
        }

        public void GetProfiles()
        {
            ProfileList = new List<string>();
            if (Directory.Exists(ProfilesPath))
                foreach (string dir in Directory.GetDirectories(ProfilesPath))
                    ProfileList.Add(Path.GetFileName(dir));
            ProfileList.Sort(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Lists the current profile's saved games, newest first; the list is only read again
        /// when SavedGameListRefreshNeeded is set.
        /// </summary>
        public void GetCurrentProfileSavedGames()
        {
            if (!SavedGameListRefreshNeeded)
                return;
            SavedGameListRefreshNeeded = false;
            SavedGameList = new List<string>();
            if (CurrentProfile == null)
                return;
            DirectoryInfo dir = new DirectoryInfo(Path.Combine(ProfilesPath, CurrentProfile));
            List<FileInfo> files = new List<FileInfo>(dir.GetFiles("*" + SavedGameExtension));
            files.Sort((a, b) => b.LastWriteTimeUtc.CompareTo(a.LastWriteTimeUtc));
            foreach (FileInfo file in files)
                SavedGameList.Add(Path.GetFileNameWithoutExtension(file.Name));
        }

        public void AddScreen(GameScreen Screen)
        {
            Screen.ScreenManager = this;
            Screen.IsExiting = false;
            if (SpriteBatch != null)
                Screen.LoadContent();
            _screens.Add(Screen);
        }

        public void RemoveScreen(GameScreen Screen)
        {
            if (SpriteBatch != null)
                Screen.UnloadContent();
            _screens.Remove(Screen);
            _screensToUpdate.Remove(Screen);
        }

        public override void Update(GameTime gameTime)
        {
            Input.Update(this);
            if (ScreenEffects != null)
                ScreenEffects.Update(gameTime);
            if (GameContentLoaded)
                AudEngine.Update();

            _screensToUpdate.Clear();
            _screensToUpdate.AddRange(_screens);

            bool otherScreenHasFocus = !Game.IsActive;
            bool coveredByOtherScreen = false;

            // The top screen takes the input; a screen under a full screen is told it is covered.
            while (_screensToUpdate.Count > 0)
            {
                GameScreen screen = _screensToUpdate[_screensToUpdate.Count - 1];
                _screensToUpdate.RemoveAt(_screensToUpdate.Count - 1);

                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                if (screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Active)
                {
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(Input);
                        otherScreenHasFocus = true;
                    }
                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            foreach (GameScreen screen in _screens.ToArray())
            {
                if (screen.ScreenState != ScreenState.Hidden)
                    screen.Draw(gameTime);
            }
            // Start.Draw began the effects this frame on the same condition.
            if (ScreenEffects != null && ScreenEffects.Visible && GameContentLoaded)
                ScreenEffects.Draw(gameTime);
            if (console.Active && GameContentLoaded)
                DrawConsole();
        }

        /// <summary>
        /// The developer console's last lines in a plain box at the top, under the frame-rate
        /// counter.
        /// </summary>
        private void DrawConsole()
        {
            SpriteFont font = Fonts.Arial10;
            int count = Math.Min(console.Log.Count, 8);
            SpriteBatch.Begin();
            SpriteBatch.Draw(BlankTexture, new Rectangle(0, 70, FinalRenderTarget.Width, 10 + 8 * font.LineSpacing), Color.DarkSlateGray * 0.5f);
            for (int i = 0; i < count; i++)
                SpriteBatch.DrawString(font, console.Log[console.Log.Count - count + i], new Vector2(30, 75 + i * font.LineSpacing), Color.White);
            SpriteBatch.End();
        }

        /// <summary>
        /// Darkens the whole screen, for popups and fades.
        /// </summary>
        public void FadeBackBufferToBlack(float alpha)
        {
            SpriteBatch.Begin();
            SpriteBatch.Draw(BlankTexture, new Rectangle(0, 0, FinalRenderTarget.Width, FinalRenderTarget.Height), Color.Black * alpha);
            SpriteBatch.End();
        }
    }

    /// <summary>
    /// The game's log: errors are kept until SaveLog writes them out.
    /// </summary>
    public class GameConsole
    {
        public bool Active;
        public List<string> Log = new List<string>();

        public static string LogFile
        {
            get { return Path.Combine(ScreenManager.DataPath, "log.txt"); }
        }

        /// <summary>
        /// A line for the console to show.
        /// </summary>
        public void AddText(string Text)
        {
            Log.Add(Text);
        }

        public void AddErrorToLog(string Text)
        {
            Log.Add(DateTime.Now.ToString("s") + " " + Text);
        }

        public void SaveLog()
        {
            Directory.CreateDirectory(ScreenManager.DataPath);
            File.WriteAllLines(LogFile, Log);
        }
    }

    /// <summary>
    /// Named rectangles of the one UI atlas texture, read from a table of "name x y width height"
    /// lines beside it.
    /// </summary>
    public class UIDictionary
    {
        public Texture2D Texture;
        private Dictionary<string, TextureBounds> _bounds = new Dictionary<string, TextureBounds>();

        public UIDictionary(ContentManager Content, string AtlasName)
        {
            Texture = Content.Load<Texture2D>(AtlasName);
            string[] lines;
            using (StreamReader reader = new StreamReader(TitleContainer.OpenStream(Path.Combine(Content.RootDirectory, AtlasName + ".txt"))))
                lines = reader.ReadToEnd().Split('\n');
            foreach (string line in lines)
            {
                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 5)
                    continue;
                TextureBounds bounds = new TextureBounds();
                bounds.Location = new Rectangle(int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]), int.Parse(parts[4]));
                _bounds[parts[0]] = bounds;
            }
        }

        public TextureBounds this[string Name]
        {
            get { return _bounds[Name]; }
        }
    }

    /// <summary>
    /// Gamepad vibration; nothing in the game asks for any yet, so it only holds its place among
    /// the game's components.
    /// </summary>
    public class VibrationManager : GameComponent
    {
        public VibrationManager(Game game)
            : base(game)
        {
        }
    }

    /// <summary>
    /// The music player, at the music volume of the settings.
    /// </summary>
    public class Soundtrack
    {
        public bool Enabled;
        public int CombatTime;
        public string TriggeredMusic;
        public bool TriggeredMusicKeepOnReturn;
        public bool IntenseCombat;
        public double VictoryTime;
        private ScreenManager _screenManager;

        public Soundtrack(ScreenManager screenManager)
        {
            _screenManager = screenManager;
        }

        public void SetVolume()
        {
            MediaPlayer.Volume = _screenManager.GameConfig.MusicVolume / 10f;
        }
    }
}
