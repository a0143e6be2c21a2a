/*
 * Implements the layers of a screen stack: GameScreen fades each layer on and off by moving
 * TransitionPosition every Update and removes it once an exit fade ends. MenuScreen builds sidebar
 * menus whose entries read and change the shared GameConfig, open further menus, or replace every
 * screen with a QuasatiaGame. Draw lays out the entries and records their rectangles, and the next
 * HandleInput uses them for mouse hover and clicks. LogoScreen hands over to the main menu,
 * CreditsScreen shows a text file, and MessageBoxScreen shows a notice that can lead back to the
 * main menu. All of them reach shared state through their ScreenManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Quasatia.Play;

namespace Quasatia
{
    /// <summary>
    /// The phase a screen is in, set by Update from its transition: TransitionOn and TransitionOff
    /// while fading, Active and Hidden once a fade has finished.
    /// </summary>
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }

    /// <summary>
    /// One layer of the screen stack: it fades on, takes input while on top, and fades off when
    /// it exits.
    /// </summary>
    public class GameScreen
    {
        public bool IsPopup;
        /// <summary>
        /// Fade lengths; a zero length finishes the fade in a single Update, and a zero
        /// TransitionOffTime makes ExitScreen remove the screen at once.
        /// </summary>
        public TimeSpan TransitionOnTime { get; set; }
        public TimeSpan TransitionOffTime { get; set; }
        /// <summary>
        /// 1 is fully off, 0 fully on.
        /// </summary>
        public float TransitionPosition { get; protected set; } = 1;
        public ScreenState ScreenState { get; protected set; } = ScreenState.TransitionOn;
        /// <summary>
        /// Set by ExitScreen when there is an off-fade to play; Update then fades the screen off
        /// and removes it when the fade ends.
        /// </summary>
        public bool IsExiting { get; set; }
        public ScreenManager ScreenManager { get; set; }

        /// <summary>
        /// Opacity to multiply colours by: 0 when fully off, 1 when fully on, e.g.
        /// TransitionPosition 0.25 gives 0.75.
        /// </summary>
        public float TransitionAlpha
        {
            get { return 1f - TransitionPosition; }
        }

        public virtual void LoadContent()
        {
        }

        public virtual void UnloadContent()
        {
        }

        public virtual void HandleInput(InputState input)
        {
        }

        /// <summary>
        /// Only one branch runs: exiting wins over being covered, and a screen that is neither
        /// fades on; otherScreenHasFocus takes no part here.
        /// </summary>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (IsExiting)
            {
                ScreenState = ScreenState.TransitionOff;
                // Removal waits until the off-fade reports it has reached 1, so the screen is
                // drawn fading for TransitionOffTime first.
                if (!UpdateTransition(gameTime, TransitionOffTime, 1))
                    ScreenManager.RemoveScreen(this);
            }
            else if (coveredByOtherScreen)
            {
                // A covered screen stays TransitionOff while fading and becomes Hidden once fully
                // off; uncovered again, it takes the branch below and fades back on.
                ScreenState = UpdateTransition(gameTime, TransitionOffTime, 1) ? ScreenState.TransitionOff : ScreenState.Hidden;
            }
            else
            {
                ScreenState = UpdateTransition(gameTime, TransitionOnTime, -1) ? ScreenState.TransitionOn : ScreenState.Active;
            }
        }

        /// <summary>
        /// Moves TransitionPosition towards its end; false once it is there.
        /// </summary>
        private bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            // The step is the frame's share of the fade length: a 16.7 ms frame on a 500 ms fade
            // moves 0.033, so about 30 frames; a zero length moves 1 and ends in one step.
            float delta = time == TimeSpan.Zero ? 1 : (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);
            // Direction -1 moves towards 0 (on) and 1 towards 1 (off); the clamp keeps the
            // position within 0..1 however long the frame was.
            TransitionPosition = MathHelper.Clamp(TransitionPosition + delta * direction, 0, 1);
            // True while still short of the end in the given direction, which Update reads as
            // still fading.
            return direction < 0 ? TransitionPosition > 0 : TransitionPosition < 1;
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        public void ExitScreen()
        {
            if (TransitionOffTime == TimeSpan.Zero)
                ScreenManager.RemoveScreen(this);
            else
                IsExiting = true;
        }
    }

    /// <summary>
    /// One menu line; which fields matter depends on Type.
    /// </summary>
    public class MenuEntry
    {
        public string Text;
        /// <summary>
        /// Main and campaign menus pass true; their entries use the large font.
        /// </summary>
        public bool Large;
        /// <summary>
        /// Holds the level for Game entries, the key-bind name for KeyBind entries, the profile
        /// name for LoadGameScreen entries and the save name for LoadLastSave entries.
        /// </summary>
        public string Level;
        /// <summary>
        /// Start point tag of the level a Game entry starts; null when not given.
        /// </summary>
        public string StartTag;
        public EntryType Type;
        /// <summary>
        /// The menu a Screen entry opens.
        /// </summary>
        public MenuScreen SubMenu;
        /// <summary>
        /// Rectangle of the entry's text as last drawn; it is empty until the first Draw, so hover
        /// and clicks always use the previous frame's layout.
        /// </summary>
        public Rectangle Bounds;
    }

    /// <summary>
    /// A list of entries in a sidebar; each EntryType has its action. Toggles and volumes change
    /// the settings, Screen opens a submenu, BackItem and Escape leave.
    /// </summary>
    public class MenuScreen : GameScreen
    {
        public string Title;
        public List<MenuEntry> Entries = new List<MenuEntry>();
        /// <summary>
        /// Index into Entries of the highlighted entry; MoveSelection keeps it in range and off
        /// separators.
        /// </summary>
        public int SelectedEntry;
        /// <summary>
        /// On the main menu Escape and B do not leave, Quit ends the program, and the version text
        /// is drawn.
        /// </summary>
        public bool IsMainMenu;
        /// <summary>
        /// Multiplies ScreenManager.ScreenScale for the sidebar width, the text margins and the
        /// scroll margin in Draw.
        /// </summary>
        public float SidebarScale = 1f;
        public float SidebarWidth = 200f;
        /// <summary>
        /// Run by Leave before the screen exits; the local and online menus hook config.Save here
        /// so their settings are written when backing out.
        /// </summary>
        public Action OnExiting;
        /// <summary>
        /// A Set Controls entry waiting for the next key pressed.
        /// </summary>
        private MenuEntry _binding;

        /// <summary>
        /// Menus fade on and off over half a second each.
        /// </summary>
        public MenuScreen(string Title)
        {
            this.Title = Title;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// The overloads fill in what is left out: Type defaults to Game, Level, StartTag and
        /// SubMenu to null, and Large to false in the shortest form.
        /// </summary>
        public void AddMenuItem(string Text, bool Large, string Level)
        {
            AddMenuItem(Text, Large, Level, EntryType.Game);
        }

        public void AddMenuItem(string Text, bool Large, string Level, EntryType Type)
        {
            AddMenuItem(Text, Large, Level, Type, null);
        }

        public void AddMenuItem(string Text, bool Large, string Level, EntryType Type, string StartTag)
        {
            Entries.Add(new MenuEntry { Text = Text, Large = Large, Level = Level, Type = Type, StartTag = StartTag });
        }

        public void AddMenuItem(string Text, bool Large, EntryType Type)
        {
            AddMenuItem(Text, Large, null, Type);
        }

        public void AddMenuItem(string Text, bool Large, EntryType Type, MenuScreen SubMenu)
        {
            Entries.Add(new MenuEntry { Text = Text, Large = Large, Type = Type, SubMenu = SubMenu });
        }

        public void AddMenuItem(string Text, EntryType Type)
        {
            AddMenuItem(Text, false, null, Type);
        }

        /// <summary>
        /// The text an entry shows, with the setting's value after it.
        /// </summary>
        public string EntryText(MenuEntry Entry)
        {
            // Settings are read from the shared GameConfig on every call, so a value changed by
            // ChangeValue or SelectEntry shows on the next Draw.
            GameConfig config = ScreenManager.GameConfig;
            switch (Entry.Type)
            {
                case EntryType.GamepadMode: return Entry.Text + " " + OnOff(config.GamepadMode);
                case EntryType.SendStats: return Entry.Text + " " + OnOff(config.SendStats);
                case EntryType.EffectsVolume: return Entry.Text + " " + config.EffectsVolume;
                case EntryType.MusicVolume: return Entry.Text + " " + config.MusicVolume;
                case EntryType.VoiceVolume: return Entry.Text + " " + config.VoiceVolume;
                case EntryType.DialogText: return Entry.Text + " " + OnOff(config.DialogText);
                case EntryType.Resolution: return Entry.Text + " " + config.Width + "x" + config.Height;
                case EntryType.FullScreen: return Entry.Text + " " + OnOff(config.FullScreen);
                case EntryType.VSync: return Entry.Text + " " + OnOff(config.VSync);
                case EntryType.Shadows: return Entry.Text + " " + OnOff(config.Shadows);
                case EntryType.LocalPlayerHealth: return Entry.Text + " " + config.LocalPlayerHealth;
                case EntryType.LocalWeaponDrop: return Entry.Text + " " + config.LocalWeaponDrop;
                case EntryType.FragLimit: return Entry.Text + " " + config.FragLimit;
                case EntryType.LocalInAirRoll: return Entry.Text + " " + OnOff(config.LocalInAirRoll);
                case EntryType.LocalLevel: return Entry.Text + " " + config.LocalLevel;
                case EntryType.OnlineLevel: return Entry.Text + " " + config.OnlineLevel;
                case EntryType.OnlineJoin: return Entry.Text + " " + config.JoinAddress;
                // While this entry waits for a key it shows "..." instead of the bound key, which
                // is looked up by the bind name held in Level.
                case EntryType.KeyBind: return Entry.Text + " " + (Entry == _binding ? "..." : MiscFunc.KeyToString(ScreenManager.KeysBinds[Entry.Level]));
                // Entries that hold no setting, such as Back or Start, show their text alone.
                default: return Entry.Text;
            }
        }

        private static string OnOff(bool Value)
        {
            return Value ? "On" : "Off";
        }

        public override void HandleInput(InputState input)
        {
            // An empty menu takes no input, which also keeps Entries[SelectedEntry] from being
            // read.
            if (Entries.Count == 0)
                return;
            // While a binding waits, all other input is ignored; the first key newly pressed this
            // frame becomes the bind and normal input resumes next frame.
            if (_binding != null)
            {
                // The key bind is the one the game reads, so the new key counts at once.
                foreach (Keys key in input.CurrentKeyboardState.GetPressedKeys())
                    if (input.IsNewKeyPress(key))
                    {
                        ScreenManager.KeysBinds[_binding.Level].Key = key;
                        _binding = null;
                        break;
                    }
                return;
            }
            // If the selection rests on a separator, for instance a list that starts with one, it
            // moves on to the next selectable entry before the arrows apply.
            if (Entries[SelectedEntry].Type == EntryType.Separator)
                MoveSelection(1);
            if (input.IsNewKeyPress(Keys.Up) || input.IsNewButtonPress(Buttons.DPadUp, 0))
                MoveSelection(-1);
            if (input.IsNewKeyPress(Keys.Down) || input.IsNewButtonPress(Buttons.DPadDown, 0))
                MoveSelection(1);

            // The mouse takes the selection only when it has moved, so a still cursor over an
            // entry does not undo arrow-key moves.
            for (int i = 0; i < Entries.Count; i++)
            {
                if (Entries[i].Type != EntryType.Separator && Entries[i].Bounds.Contains(input.Cursor) && input.IsMouseMoved())
                    SelectedEntry = i;
            }

            // At most one action per frame: step left, step right, choose or leave, checked in
            // that order.
            MenuEntry entry = Entries[SelectedEntry];
            if (input.IsNewKeyPress(Keys.Left) || input.IsNewButtonPress(Buttons.DPadLeft, 0))
                ChangeValue(entry, -1);
            else if (input.IsNewKeyPress(Keys.Right) || input.IsNewButtonPress(Buttons.DPadRight, 0))
                ChangeValue(entry, 1);
            else if (input.IsNewKeyPress(Keys.Enter) || input.IsNewKeyPress(Keys.Space) || input.IsNewButtonPress(Buttons.A, 0)
                || (input.IsNewLeftClick() && entry.Bounds.Contains(input.Cursor)))
                SelectEntry(entry);
            else if (!IsMainMenu && (input.IsNewKeyPress(Keys.Escape) || input.IsNewButtonPress(Buttons.B, 0)))
                Leave();
        }

        private void MoveSelection(int Step)
        {
            do
            {
                // Adding Entries.Count before the modulo keeps the index positive when stepping
                // back: from 0 with 5 entries, (0 - 1 + 5) % 5 = 4, the last entry; the loop
                // repeats past separators.
                SelectedEntry = (SelectedEntry + Step + Entries.Count) % Entries.Count;
            }
            while (Entries[SelectedEntry].Type == EntryType.Separator);
        }

        public void Leave()
        {
            // OnExiting runs before ExitScreen, so settings are saved even when the off-fade
            // delays removal.
            if (OnExiting != null)
                OnExiting();
            ExitScreen();
        }

        /// <summary>
        /// Left and right step volumes and the resolution; other entries act as when chosen.
        /// </summary>
        public void ChangeValue(MenuEntry Entry, int Step)
        {
            GameConfig config = ScreenManager.GameConfig;
            switch (Entry.Type)
            {
                case EntryType.EffectsVolume:
                    // Volumes stay within 0..10; effects and voice changes go through SetVolumes,
                    // music through the soundtrack.
                    config.EffectsVolume = MathHelper.Clamp(config.EffectsVolume + Step, 0, 10);
                    ScreenManager.SetVolumes();
                    break;
                case EntryType.MusicVolume:
                    config.MusicVolume = MathHelper.Clamp(config.MusicVolume + Step, 0, 10);
                    ScreenManager.Soundtrack.SetVolume();
                    break;
                case EntryType.VoiceVolume:
                    config.VoiceVolume = MathHelper.Clamp(config.VoiceVolume + Step, 0, 10);
                    ScreenManager.SetVolumes();
                    break;
                case EntryType.Resolution:
                    // Modes are cut to one per width and height (1920x1080 gives the key
                    // 192001080) and sorted by width, then height, so stepping walks sizes from
                    // small to large.
                    List<DisplayMode> modes = GraphicsAdapter.DefaultAdapter.SupportedDisplayModes
                        .GroupBy(m => m.Width * 100000 + m.Height).Select(g => g.First()).OrderBy(m => m.Width).ThenBy(m => m.Height).ToList();
                    if (modes.Count == 0)
                        break;
                    // A current size not in the list gives -1, so a step of 1 picks the first
                    // mode; the index wraps, e.g. the last of 3 modes stepped by 1 gives (2 + 1 +
                    // 3) % 3 = 0.
                    int index = modes.FindIndex(m => m.Width == config.Width && m.Height == config.Height);
                    DisplayMode mode = modes[(index + Step + modes.Count) % modes.Count];
                    // Only the config changes here; VideoApply puts the size into effect.
                    config.Width = mode.Width;
                    config.Height = mode.Height;
                    break;
                // Health moves in steps of 25 within 25..500, e.g. 100 stepped by -1 gives 75.
                case EntryType.LocalPlayerHealth: config.LocalPlayerHealth = MathHelper.Clamp(config.LocalPlayerHealth + Step * 25, 25, 500); break;
                // The frag limit has no upper bound but never drops below 1.
                case EntryType.FragLimit: config.FragLimit = Math.Max(1, config.FragLimit + Step); break;
                case EntryType.LocalWeaponDrop:
                    // Weapon drops cycle through the names of
                    // ItemDropsSettings.LocalMPCollections.
                    config.LocalWeaponDrop = Cycle(ScreenManager.ItemDropsSettings.LocalMPCollections.Select(c => c.Name).ToList(), config.LocalWeaponDrop, Step);
                    break;
                case EntryType.LocalLevel:
                    config.LocalLevel = Cycle(LocalLevels(), config.LocalLevel, Step);
                    break;
                case EntryType.OnlineLevel:
                    config.OnlineLevel = Cycle(LocalLevels(), config.OnlineLevel, Step);
                    break;
                // Toggles and every other entry treat left or right as choosing the entry, so a
                // toggle flips whichever way is pressed.
                default: SelectEntry(Entry); break;
            }
        }

        /// <summary>
        /// The name after (or before) the current one, round the list.
        /// </summary>
        private static string Cycle(List<string> Names, string Current, int Step)
        {
            // An empty list leaves the value unchanged.
            if (Names.Count == 0)
                return Current;
            // A name not in the list (IndexOf gives -1) resets to the first name whatever the
            // step.
            int index = Names.IndexOf(Current);
            // The double modulo wraps both ways: with [a, b, c], c stepped by 1 gives 3 % 3 = 0
            // (a), and a stepped by -1 gives (-1 % 3 + 3) % 3 = 2 (c).
            return Names[((index < 0 ? 0 : index + Step) % Names.Count + Names.Count) % Names.Count];
        }

        /// <summary>
        /// The local deathmatch levels: those in the levels folder whose name starts "ldm".
        /// </summary>
        public static List<string> LocalLevels()
        {
            // With no levels folder the list is empty, so the local and online menus find no
            // default level.
            if (!System.IO.Directory.Exists(Engine.LevelsPath))
                return new List<string>();
            // Names are the file names without their extension, sorted by name.
            return System.IO.Directory.GetFiles(Engine.LevelsPath, "ldm*.xml").Select(f => System.IO.Path.GetFileNameWithoutExtension(f)).OrderBy(n => n).ToList();
        }

        public void SelectEntry(MenuEntry Entry)
        {
            GameConfig config = ScreenManager.GameConfig;
            switch (Entry.Type)
            {
                // Opens the submenu on top; this menu stays in the stack beneath it.
                case EntryType.Screen: ScreenManager.AddScreen(Entry.SubMenu); break;
                case EntryType.BackItem: Leave(); break;
                case EntryType.ExitItem:
                    // Quit ends the program from the main menu; from a menu over the game it goes
                    // back to the main menu.
                    if (IsMainMenu)
                        ScreenManager.Game.Exit();
                    else
                    {
                        // Every screen, this menu included, is removed by walking a copy of the
                        // list, and then the main menu is built again.
                        foreach (GameScreen screen in ScreenManager._screens.ToArray())
                            ScreenManager.RemoveScreen(screen);
                        ((Start)ScreenManager.Game).MainMenu();
                    }
                    break;
                case EntryType.GamepadMode: config.GamepadMode = !config.GamepadMode; break;
                case EntryType.SendStats: config.SendStats = !config.SendStats; break;
                case EntryType.DialogText: config.DialogText = !config.DialogText; break;
                case EntryType.FullScreen: config.FullScreen = !config.FullScreen; break;
                case EntryType.VSync: config.VSync = !config.VSync; break;
                case EntryType.Shadows: config.Shadows = !config.Shadows; break;
                // Choosing a volume or the resolution steps it up once; volumes stop at 10, while
                // the resolution wraps round to the smallest.
                case EntryType.EffectsVolume:
                case EntryType.MusicVolume:
                case EntryType.VoiceVolume:
                    ChangeValue(Entry, 1);
                    break;
                case EntryType.Resolution: ChangeValue(Entry, 1); break;
                // The chosen video settings are copied into the graphics device manager and
                // applied together, and the final render target is then created again.
                case EntryType.VideoApply:
                    GraphicsDeviceManager graphics = ScreenManager.GraphicsManager;
                    graphics.PreferredBackBufferWidth = config.Width;
                    graphics.PreferredBackBufferHeight = config.Height;
                    graphics.IsFullScreen = config.FullScreen;
                    graphics.SynchronizeWithVerticalRetrace = config.VSync;
                    graphics.ApplyChanges();
                    ScreenManager.CreateFinalRenderTarget();
                    break;
                // Marks this entry as waiting; HandleInput binds the next key pressed to it.
                case EntryType.KeyBind: _binding = Entry; break;
                case EntryType.SetControls:
                    // The controls menu is built afresh each time by Start.ControlsMenu, with Back
                    // added last.
                    MenuScreen controls = new MenuScreen("Set Controls");
                    Start.ControlsMenu(controls, ScreenManager);
                    controls.AddMenuItem("Back", false, EntryType.BackItem);
                    ScreenManager.AddScreen(controls);
                    break;
                case EntryType.NewGame:
                case EntryType.NewProfileScreen:
                    // A new game first makes a new profile, then starts village-act1 marked
                    // IsNewGame; NewProfileScreen does the same.
                    ScreenManager.NewProfile();
                    StartGame(new QuasatiaGame("village-act1", false) { IsNewGame = true });
                    break;
                case EntryType.Game:
                    // Starts the entry's level at its StartTag, or with a null tag when none was
                    // given.
                    StartGame(new QuasatiaGame(Entry.Level, false) { StartpointTag = Entry.StartTag });
                    break;
                case EntryType.LoadLastSave:
                    // SavedGameListRefreshNeeded is set before GetCurrentProfileSavedGames so the
                    // list is read again for the current profile.
                    ScreenManager.SavedGameListRefreshNeeded = true;
                    ScreenManager.GetCurrentProfileSavedGames();
                    // A save picked from the Load Game list is named in Level; without it the
                    // first save of the profile is loaded, and with neither nothing happens.
                    if (Entry.Level != null || ScreenManager.SavedGameList.Count > 0)
                        StartGame(QuasatiaGame.FromSave(Engine.ReadSavedGame(ScreenManager.CurrentProfile, Entry.Level ?? ScreenManager.SavedGameList[0])));
                    break;
                case EntryType.SelectProfile:
                    // Each profile becomes a LoadGameScreen entry carrying its name in Level, so
                    // choosing it leads on to that profile's saves.
                    MenuScreen profiles = new MenuScreen("Select Profile");
                    ScreenManager.GetProfiles();
                    foreach (string profile in ScreenManager.ProfileList)
                        profiles.AddMenuItem(profile, true, profile, EntryType.LoadGameScreen);
                    profiles.AddMenuItem("Back", true, EntryType.BackItem);
                    ScreenManager.AddScreen(profiles);
                    break;
                case EntryType.LoadGameScreen:
                    // A chosen profile becomes current before its saves are listed; a
                    // LoadGameScreen entry without a Level lists the current profile's saves.
                    if (Entry.Level != null)
                        config.Profile = Entry.Level;
                    MenuScreen saves = new MenuScreen("Load Game");
                    ScreenManager.GetProfiles();
                    ScreenManager.SavedGameListRefreshNeeded = true;
                    ScreenManager.GetCurrentProfileSavedGames();
                    // Each save becomes a LoadLastSave entry that names it in Level.
                    foreach (string save in ScreenManager.SavedGameList)
                        saves.AddMenuItem(save, true, save, EntryType.LoadLastSave);
                    saves.AddMenuItem("Back", true, EntryType.BackItem);
                    ScreenManager.AddScreen(saves);
                    break;
                case EntryType.LocalOptions:
                    MenuScreen local = new MenuScreen("LOCAL");
                    // Settings chosen here are saved when the menu is left; Start saves them as
                    // well.
                    local.OnExiting += config.Save;
                    // With no level chosen yet the first local level is used; it stays null if
                    // there are none.
                    if (config.LocalLevel == null)
                        config.LocalLevel = LocalLevels().FirstOrDefault();
                    local.AddMenuItem("Level:", EntryType.LocalLevel);
                    local.AddMenuItem("Health:", EntryType.LocalPlayerHealth);
                    local.AddMenuItem("Weapons:", EntryType.LocalWeaponDrop);
                    local.AddMenuItem("Frag Limit:", EntryType.FragLimit);
                    local.AddMenuItem("In-Air Roll:", EntryType.LocalInAirRoll);
                    local.AddMenuItem("Start", true, EntryType.LocalStart);
                    local.AddMenuItem("Back", true, EntryType.BackItem);
                    ScreenManager.AddScreen(local);
                    break;
                case EntryType.LocalInAirRoll: config.LocalInAirRoll = !config.LocalInAirRoll; break;
                case EntryType.LocalPlayerHealth:
                case EntryType.FragLimit:
                case EntryType.LocalWeaponDrop:
                case EntryType.LocalLevel:
                    ChangeValue(Entry, 1);
                    break;
                // Settings are saved before the deathmatch starts on the chosen local level.
                case EntryType.LocalStart:
                    config.Save();
                    StartGame(new QuasatiaGame(config.LocalLevel, false) { LocalDMMode = true });
                    break;
                case EntryType.Online:
                    MenuScreen online = new MenuScreen("ONLINE");
                    online.OnExiting += config.Save;
                    // As for local play, the online level defaults to the first local level.
                    if (config.OnlineLevel == null)
                        config.OnlineLevel = LocalLevels().FirstOrDefault();
                    online.AddMenuItem("Level:", EntryType.OnlineLevel);
                    online.AddMenuItem("Host", true, EntryType.OnlineHost);
                    online.AddMenuItem("Join", true, EntryType.OnlineJoin);
                    online.AddMenuItem("Back", true, EntryType.BackItem);
                    ScreenManager.AddScreen(online);
                    break;
                case EntryType.OnlineLevel: ChangeValue(Entry, 1); break;
                case EntryType.RemoveBot:
                    // The host's menu removes the newest bot and goes back to the game.
                    QuasatiaGame host = ScreenManager._screens.OfType<QuasatiaGame>().Last();
                    host.RemoveBot(host.BotPlayers[host.BotPlayers.Count - 1]);
                    Leave();
                    break;
                case EntryType.OnlineHost:
                    // Settings are saved before hosting starts on the chosen level.
                    config.Save();
                    StartGame(new QuasatiaGame(config.OnlineLevel, true));
                    break;
                case EntryType.OnlineJoin:
                    // Joining passes an empty level name and the address held in JoinAddress.
                    StartGame(new QuasatiaGame("", false, config.JoinAddress));
                    break;
                case EntryType.Credits: ScreenManager.AddScreen(new CreditsScreen()); break;
            }
        }

        /// <summary>
        /// The game screen takes the place of the menus; they go only once it has loaded, so a
        /// level that fails to open reaches Start.Crash.
        /// </summary>
        public void StartGame(QuasatiaGame Game)
        {
            // The copy is taken before AddScreen, so the new game screen is not among those
            // removed.
            GameScreen[] screens = ScreenManager._screens.ToArray();
            ScreenManager.AddScreen(Game);
            foreach (GameScreen screen in screens)
                ScreenManager.RemoveScreen(screen);
        }

        /// <summary>
        /// Draw also lays out the entries: the Bounds set here drive the mouse tests in the next
        /// HandleInput.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFonts fonts = ScreenManager.Fonts;
            float alpha = TransitionAlpha;
            // Sizes scale with both the screen and the sidebar, e.g. a width of 200 at scale 1.5
            // gives a 300-pixel sidebar the full screen height tall.
            float scale = ScreenManager.ScreenScale * SidebarScale;
            float width = SidebarWidth * scale;
            float height = ScreenManager.ScreenSize.Y;

            spriteBatch.Begin();
            // The sidebar backdrop is 70% black, faded with the transition.
            spriteBatch.Draw(ScreenManager.BlankTexture, new Rectangle(0, 0, (int)width, (int)height), Color.Black * 0.7f * alpha);
            Vector2 position = new Vector2(20 * scale, 60 * scale);
            // The list moves up as far as keeps the selected entry above the bottom of the screen.
            float bottom = position.Y + (string.IsNullOrEmpty(Title) ? 0 : fonts.CapitalisTypOasis24Bold.LineSpacing * 1.5f);
            // bottom adds the title spacing and every line up to and including the selected entry,
            // using the same 1.5 and 1.1 line spacings as the drawing below.
            for (int i = 0; i < Entries.Count && i <= SelectedEntry; i++)
                bottom += (Entries[i].Large ? fonts.CapitalisTypOasis24 : fonts.TimesNewRoman19).LineSpacing * 1.1f;
            // The shift is the overflow plus a scaled 20-pixel margin: with height 720, bottom 800
            // and scale 1 the list moves up 100; when it fits, nothing moves.
            position.Y -= Math.Max(0, bottom - height + 20 * scale);
            if (!string.IsNullOrEmpty(Title))
            {
                spriteBatch.DrawString(fonts.CapitalisTypOasis24Bold, Title, position, Color.Gold * alpha);
                position.Y += fonts.CapitalisTypOasis24Bold.LineSpacing * 1.5f;
            }
            for (int i = 0; i < Entries.Count; i++)
            {
                MenuEntry entry = Entries[i];
                SpriteFont font = entry.Large ? fonts.CapitalisTypOasis24 : fonts.TimesNewRoman19;
                string text = EntryText(entry);
                Vector2 size = font.MeasureString(text);
                entry.Bounds = new Rectangle((int)position.X, (int)position.Y, (int)size.X, (int)size.Y);
                // Separators are grey, the selected entry gold, the rest white.
                Color color = entry.Type == EntryType.Separator ? Color.Gray : (i == SelectedEntry ? Color.Gold : Color.White);
                spriteBatch.DrawString(font, text, position, color * alpha);
                position.Y += font.LineSpacing * 1.1f;
            }
            if (IsMainMenu)
                spriteBatch.DrawString(fonts.TimesNewRoman12, ScreenManager.VersionText, new Vector2(20 * scale, height - 30 * scale), Color.Gray * alpha);
            spriteBatch.End();
        }
    }

    /// <summary>
    /// Shows the game's name for its delay, then, once the game content has loaded, hands over
    /// to the main menu.
    /// </summary>
    public class LogoScreen : GameScreen
    {
        /// <summary>
        /// Least time the logo stays; _shown counts the time the screen has been updated.
        /// </summary>
        private TimeSpan _delay;
        private TimeSpan _shown;
        private SpriteFont _font;

        public LogoScreen(TimeSpan Delay)
        {
            _delay = Delay;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            _font = ScreenManager.Content.Load<SpriteFont>("Fonts/CapitalisTypOasis_32");
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            _shown += gameTime.ElapsedGameTime;
            // Both the delay and the content load must be done; IsExiting stops the main menu
            // being built again on the later frames of the half-second off-fade.
            if (!IsExiting && _shown >= _delay && ScreenManager.GameContentLoaded)
            {
                ExitScreen();
                ((Start)ScreenManager.Game).MainMenu();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            string text = "Quasatia";
            Vector2 size = _font.MeasureString(text);
            ScreenManager.SpriteBatch.Begin();
            // The name is centred on the screen and fades with the transition.
            ScreenManager.SpriteBatch.DrawString(_font, text, ScreenManager.ScreenCenter - size / 2, Color.White * TransitionAlpha);
            ScreenManager.SpriteBatch.End();
        }
    }

    /// <summary>
    /// The credits, read from Content/Credits.txt; Escape or Enter goes back.
    /// </summary>
    public class CreditsScreen : GameScreen
    {
        private string _text;

        public CreditsScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            // The whole file is read once when the screen loads; Draw centres it on the screen as
            // one block.
            using (System.IO.StreamReader reader = new System.IO.StreamReader(TitleContainer.OpenStream("Content/Credits.txt")))
                _text = reader.ReadToEnd();
        }

        public override void HandleInput(InputState input)
        {
            if (input.IsNewKeyPress(Keys.Escape) || input.IsNewKeyPress(Keys.Enter) || input.IsNewButtonPress(Buttons.B, 0))
                ExitScreen();
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteFont font = ScreenManager.Fonts.TimesNewRoman16;
            Vector2 size = font.MeasureString(_text);
            ScreenManager.SpriteBatch.Begin();
            ScreenManager.SpriteBatch.DrawString(font, _text, ScreenManager.ScreenCenter - size / 2, Color.White * TransitionAlpha);
            ScreenManager.SpriteBatch.End();
        }
    }

    /// <summary>
    /// A notice over the other screens; continuing closes it and builds the main menu again.
    /// </summary>
    public class MessageBoxScreen : GameScreen
    {
        public string Message;
        /// <summary>
        /// Start.Crash's notice leads back to the main menu; a level's message only closes.
        /// </summary>
        public bool ReturnToMainMenu = true;

        /// <summary>
        /// No transition times are set, so both stay zero: the box appears within a single Update
        /// and ExitScreen removes it at once.
        /// </summary>
        public MessageBoxScreen(string Message)
        {
            this.Message = Message;
            IsPopup = true;
        }

        public override void HandleInput(InputState input)
        {
            if (input.IsNewKeyPress(Keys.Enter) || input.IsNewKeyPress(Keys.Space) || input.IsNewKeyPress(Keys.Escape)
                || input.IsNewButtonPress(Buttons.A, 0) || input.IsNewLeftClick())
                Continue();
        }

        public void Continue()
        {
            ExitScreen();
            if (ReturnToMainMenu)
                ((Start)ScreenManager.Game).MainMenu();
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteFont font = ScreenManager.Fonts.TimesNewRoman16;
            // The message wraps to 60% of the screen width, e.g. 768 pixels on a 1280-pixel
            // screen, and a blank line and Continue follow it.
            string text = WrapText(font, Message, ScreenManager.ScreenSize.X * 0.6f) + "\n\nContinue";
            Vector2 size = font.MeasureString(text);
            Vector2 position = ScreenManager.ScreenCenter - size / 2;
            // The backing box reaches 20 pixels past the text on every side.
            Rectangle box = new Rectangle((int)position.X - 20, (int)position.Y - 20, (int)size.X + 40, (int)size.Y + 40);

            // The screens beneath are darkened before the box is drawn over them.
            ScreenManager.FadeBackBufferToBlack(0.6f);
            ScreenManager.SpriteBatch.Begin();
            ScreenManager.SpriteBatch.Draw(ScreenManager.BlankTexture, box, Color.Black * 0.8f);
            ScreenManager.SpriteBatch.DrawString(font, text, position, Color.White);
            ScreenManager.SpriteBatch.End();
        }

        /// <summary>
        /// Greedy wrap on single spaces: a word starts a new line only when adding it would pass
        /// Width, e.g. "one two three" where "one two" fits becomes "one two\nthree"; a word wider
        /// than Width stays whole on its own line.
        /// </summary>
        private static string WrapText(SpriteFont Font, string Text, float Width)
        {
            string result = "", line = "";
            foreach (string word in Text.Split(' '))
            {
                if (line.Length > 0 && Font.MeasureString(line + " " + word).X > Width)
                {
                    result += line + "\n";
                    line = word;
                }
                else
                    line = line.Length > 0 ? line + " " + word : word;
            }
            // The last line is added without a trailing newline.
            return result + line;
        }
    }
}
