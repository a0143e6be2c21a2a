using System;
using System.IO;
using System.Xml.Serialization;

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
        public int MPBots;
        public int FragLimit;
        public int TimeLimit;
        public float LocalPlayerHealth;
        public string LocalWeaponDrop;
        public bool LocalInAirRoll;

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
