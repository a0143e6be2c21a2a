using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace Quasatia
{
    /// <summary>
    /// Per-type settings that Character.Class points to, read from a class file by
    /// LoadClasses.LoadCharacterFile.
    /// </summary>
    [Serializable]
    public class CharacterClass
    {
        public float Health;
        public List<string> DefaultItems;
        public double AISearchTime;
        public float Maxspeed_Fly;
        public int WeaponUpgradeMaxLevel;
        public int ArmorUpgradeMaxLevel;
        public bool FreeItemBuy;
        public string AnimationClass;
        public string DeathAnimation;
        public string ItemSpawnType;
        public float ItemSpawnTypeDropRate;
        public string ItemDrop;
        public string ClassTag;
        public List<string> ItemDrops = new List<string>();
        public string NoDeathUnlessTriggered;
        public Event EventOnSelfDeath;
        public Event EventOnDeath;
        public double BodyRemoveTime;
        public bool IgnoreBoatCollision;
        public bool NoTopBox;
        public bool ZeusPowers;
        public bool CodeSetPotions;
        public bool ApolloPowers;
        public CharacterType Type;
        public bool AlwaysDisplayName;
        public bool TopHealthBar;
        public bool NeverDisplayHealth;
        public bool DisplayHealth;
        public bool NoCurrentAttacker;
        public bool Ridable;
        public CharIconType CharIcon;
        public bool DisplayName;
        public bool BlackMarket;
        public bool EndGiant;
        public bool WeaponDrop;
        public bool NoDropUnlessPlayerKill;
        public bool NoWeaponDrop;
        public bool NoOffhandDrop;
        public bool OffhandDrop;
        public bool NoDeath;
        public bool NoDeathWithRider;
        public bool Reform;
        public bool NoJoints;
        public AIType AIType;
        public bool StatueBackgroundLayer;
        public bool NoBones;
        public bool ShadeDie;
        public bool NymphDie;
        public bool GodDeath;
        public bool NoFade;
        /// <summary>
        /// A character of this class can be talked to with this conversation.
        /// </summary>
        public DialogType DialogType;
    }

    public static class Classes
    {
        public static Dictionary<string, CharacterClass> CharacterClasses = new Dictionary<string, CharacterClass>();
        public static Dictionary<string, GameObjectClass> GameObjectClasses = new Dictionary<string, GameObjectClass>();
    }

    public class LoadClasses
    {
        private ScreenManager _screenManager;

        public LoadClasses(ScreenManager screenManager)
        {
            _screenManager = screenManager;
        }

        /// <summary>
        /// Reads Content/Classes/Characters/File.xml into Classes.CharacterClasses[File]; a
        /// missing file adds nothing.
        /// </summary>
        public void LoadCharacterFile(string File)
        {
            System.Xml.Linq.XElement Xml = ReadClassFile("Characters", File);
            if (Xml != null)
                Classes.CharacterClasses[File] = (CharacterClass)new XmlSerializer(typeof(CharacterClass)).Deserialize(Xml.CreateReader());
        }

        /// <summary>
        /// Reads Content/Classes/Objects/File.xml into Classes.GameObjectClasses[File]; a missing
        /// file adds nothing, so callers can test for the key afterwards.
        /// </summary>
        public void LoadGameObjectClassFile(string File)
        {
            System.Xml.Linq.XElement Xml = ReadClassFile("Objects", File);
            if (Xml == null)
                return;
            GameObjectClass Class = (GameObjectClass)new XmlSerializer(typeof(GameObjectClass)).Deserialize(Xml.CreateReader());
            // The name a class is loaded by is its Classfile (callers look it up by that), and the
            // part after the folder its Classname; neither comes from a base file.
            Class.Classfile = File;
            Class.Classname = File.Substring(File.LastIndexOf('\\') + 1);
            Classes.GameObjectClasses[File] = Class;
        }

        /// <summary>
        /// The object class of that name, read first if it isn't loaded yet; null when there is
        /// no such file.
        /// </summary>
        public GameObjectClass FindGameObjectClass(string File)
        {
            if (!Classes.GameObjectClasses.ContainsKey(File))
                LoadGameObjectClassFile(File);
            GameObjectClass Class;
            Classes.GameObjectClasses.TryGetValue(File, out Class);
            return Class;
        }

        /// <summary>
        /// Loads every class file of Content/Classes/Objects/Armor not loaded yet, as Armor\name.
        /// </summary>
        public void LoadArmorClasses()
        {
            string Folder = Path.Combine(AppContext.BaseDirectory, _screenManager.Content.RootDirectory, "Classes", "Objects", "Armor");
            foreach (string FilePath in Directory.GetFiles(Folder, "*.xml"))
            {
                FindGameObjectClass(@"Armor\" + Path.GetFileNameWithoutExtension(FilePath));
            }
        }

        /// <summary>
        /// A class file's XML, or null if there is none. A file whose BaseFile names another class
        /// of its folder starts from that one: the base's elements, each replaced by the file's own.
        /// </summary>
        private System.Xml.Linq.XElement ReadClassFile(string Folder, string File)
        {
            System.Xml.Linq.XElement Xml;
            try
            {
                using (Stream Stream = TitleContainer.OpenStream(Path.Combine(_screenManager.Content.RootDirectory, "Classes", Folder, File.Replace('\\', '/') + ".xml")))
                    Xml = System.Xml.Linq.XElement.Load(Stream);
            }
            catch (FileNotFoundException)
            {
                return null;
            }

            System.Xml.Linq.XElement BaseFile = Xml.Element("BaseFile");
            System.Xml.Linq.XElement Base = BaseFile == null ? null : ReadClassFile(Folder, BaseFile.Value);
            if (Base == null)
                return Xml;
            foreach (System.Xml.Linq.XElement Element in Xml.Elements())
            {
                System.Xml.Linq.Extensions.Remove(Base.Elements(Element.Name));
                Base.Add(Element);
            }
            return Base;
        }
    }

    [Serializable]
    public class LocalMPWeaponsType
    {
        public string Name;
        public List<string> Drops;
        public List<string> DefaultItems;
    }

    /// <summary>
    /// The weapon collections a local deathmatch can drop and start with.
    /// </summary>
    [Serializable]
    public class ItemDropsSettings
    {
        public List<LocalMPWeaponsType> LocalMPCollections = new List<LocalMPWeaponsType>();
    }

    /// <summary>
    /// What an online game's bots and players are made of: skins, classes, bot names, and the
    /// colours players can have.
    /// </summary>
    [Serializable]
    public class MultiplayerSettings
    {
        public List<MPSkin> MPSkins = new List<MPSkin>();
        public List<MPClassEntry> MPClasses = new List<MPClassEntry>();
        public List<string> BotNames;
        public List<PlayerColor> PlayerColors = new List<PlayerColor>();
    }

    [Serializable]
    public class MPSkin
    {
        public string Filename;
        public string Soundclass;
    }

    [Serializable]
    public class MPClassEntry
    {
        public string Filename;
    }

    [Serializable]
    public class PlayerColor
    {
        public string Name;
        public Color Color;
    }

    public class Skin
    {
    }

    /// <summary>
    /// The campaign's maps: their display names, and the worldmap sections that group them.
    /// </summary>
    [Serializable]
    public class SingleplayerSettings
    {
        public string[][] SeaMaps;
        public List<Map> SinglePlayerMaps = new List<Map>();
        public List<WorldmapSection> WorldmapSections = new List<WorldmapSection>();
    }

    [Serializable]
    public class Map
    {
        public string FileName;
        public string Name;
    }

    [Serializable]
    public class WorldmapSection
    {
        public string Name;
        public List<SinglePlayerMap> Maps = new List<SinglePlayerMap>();
    }

    [Serializable]
    public class SinglePlayerMap
    {
        public string FileName;
        public bool NoAutoSaveAtStart;
        public bool AllowTravelInCombat;
    }

    public class LevelSection
    {
        public float Width;
        public float Height;
    }

    /// <summary>
    /// A profile's saved game: the world triggers, the levels as they were left, and where the
    /// player is.
    /// </summary>
    [Serializable]
    public class SavedGame
    {
        public double TotalGameTime;
        public string CurrentLevel;
        public List<string> WorldTriggers = new List<string>();
        public List<string> OpenLevels = new List<string>();
        public List<SavedLevel> Levels = new List<SavedLevel>();
    }

    [Serializable]
    public class SavedLevel
    {
        public string Levelname;
        public List<string> Triggers = new List<string>();
        public List<Entity> Entities = new List<Entity>();
    }
}
