using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Input;

namespace Quasatia
{
    /// <summary>
    /// The player's settings, read from the settings file at start and written by Save; a missing
    /// file gives the defaults.
    /// </summary>
    [Serializable]
    public class GameConfig
    {
        public int Width = 1280;
        public int Height = 720;
        public bool VSync = true;
        public bool FullScreen;
        public bool Shadows = true;
        public int EffectsVolume = 10;
        public int MusicVolume = 10;
        public int VoiceVolume = 10;
        public bool DialogText = true;
        public bool GamepadMode;
        public MouseControl MouseControl;
        public bool ShowXButton;
        public float HudOffset;
        public float Zoom = 1f;
        public bool SendStats;
        public bool ProgrammerMode;
        public bool DeveloperMode;
        public bool DemoMode;
        public bool TutorialCompleted;
        public bool AllowCoop;
        /// <summary>
        /// The profile last played.
        /// </summary>
        public string Profile;

        public GamemodeOnline MpMode;
        public WeaponsMode MpWeapons;
        public string PlayerClass;
        public string TeamColor = "Red";
        public int MPBots = 2;
        public int FragLimit = 5;
        public int TimeLimit;
        public float LocalPlayerHealth = 100;
        public string LocalWeaponDrop = "Standard";
        public bool LocalInAirRoll;
        /// <summary>
        /// The level a local deathmatch is played on.
        /// </summary>
        public string LocalLevel;
        /// <summary>
        /// The port an online game is hosted on.
        /// </summary>
        public int Port = 14242;
        /// <summary>
        /// The level an online game is hosted on, and the host a client joins.
        /// </summary>
        public string OnlineLevel;
        public string JoinAddress = "127.0.0.1";

        /// <summary>
        /// A key and a button for each control the game asks for by name.
        /// </summary>
        public List<KeyBind> KeyBinds = new List<KeyBind>();

        public static readonly KeyBind[] DefaultKeyBinds =
        {
            new KeyBind("Left", Keys.A, Buttons.DPadLeft),
            new KeyBind("Right", Keys.D, Buttons.DPadRight),
            new KeyBind("Up", Keys.W, Buttons.DPadUp),
            new KeyBind("Down", Keys.S, Buttons.DPadDown),
            new KeyBind("Interact", Keys.E, Buttons.X),
            new KeyBind("Look Around", Keys.LeftShift, Buttons.RightStick),
            new KeyBind("Map", Keys.Tab, Buttons.Back),
            new KeyBind("Use Nectar", Keys.Q, Buttons.Y),
            new KeyBind("Switch Offhand", Keys.R, Buttons.LeftShoulder),
            new KeyBind("Throw", Keys.F, Buttons.RightShoulder),
        };

        /// <summary>
        /// The bindings by name; a control the file lacks gets its default.
        /// </summary>
        public Dictionary<string, KeyBind> KeysBinds()
        {
            foreach (KeyBind bind in DefaultKeyBinds)
                if (!KeyBinds.Exists(b => b.Name == bind.Name))
                    KeyBinds.Add(new KeyBind(bind.Name, bind.Key, bind.Button));
            Dictionary<string, KeyBind> binds = new Dictionary<string, KeyBind>();
            foreach (KeyBind bind in KeyBinds)
                binds[bind.Name] = bind;
            return binds;
        }

        public static string FileName
        {
            get { return Path.Combine(ScreenManager.DataPath, "Settings.xml"); }
        }

        public static GameConfig Load()
        {
            if (!File.Exists(FileName))
                return new GameConfig();
            using (FileStream stream = File.OpenRead(FileName))
                return (GameConfig)new XmlSerializer(typeof(GameConfig)).Deserialize(stream);
        }

        public void Save()
        {
            Directory.CreateDirectory(ScreenManager.DataPath);
            using (FileStream stream = File.Create(FileName))
                new XmlSerializer(typeof(GameConfig)).Serialize(stream, this);
        }
    }
}
