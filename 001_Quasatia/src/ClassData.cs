using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Demina;
using ProjectMercury;
using Krypton.Lights;
using Quasatia.Physics.Dynamics;
using Quasatia.Physics.Dynamics.Joints;
using DialoguePipeline;
using DialogueSystem;

namespace Quasatia
{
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
        public List<string> ItemDrops;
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
    }

    public static class Classes
    {
        public static Dictionary<string, CharacterClass> CharacterClasses;
        public static Dictionary<string, GameObjectClass> GameObjectClasses;
    }

    public class LoadClasses
    {
        private ScreenManager _screenManager;

        public LoadClasses(ScreenManager screenManager)
        {
            _screenManager = screenManager;
        }

        public void LoadCharacterFile(string File)
        {
            // TODO(issue 5)
        }

        public void LoadGameObjectClassFile(string File)
        {
            // TODO(issue 5)
        }

        public void LoadArmorClasses()
        {
            // TODO(issue 5)
        }
    }

    public class LocalMPWeaponsType
    {
        public string Name;
        public List<string> Drops;
        public List<string> DefaultItems;
    }

    public class ItemDropsSettings
    {
        public List<LocalMPWeaponsType> LocalMPCollections;
    }

    public class MultiplayerSettings
    {
        public List<MPSkin> MPSkins;
        public List<MPClassEntry> MPClasses;
        public List<string> BotNames;
    }

    public class MPSkin
    {
        public string Filename;
        public string Soundclass;
    }

    public class MPClassEntry
    {
        public string Filename;
    }

    public class Skin
    {
    }

    public class SingleplayerSettings
    {
        public string[][] SeaMaps;
        public List<Map> SinglePlayerMaps;
    }

    public class Map
    {
        public string FileName;
        public string Name;
    }

    public class WorldmapSection
    {
        public string Name;
    }

    public class SinglePlayerMap
    {
        public bool NoAutoSaveAtStart;
        public bool AllowTravelInCombat;
    }

    public class LevelSection
    {
        public float Width;
        public float Height;
    }

    public class SavedGame
    {
        public double TotalGameTime;
        public List<SavedLevel> Levels;
    }

    public class SavedLevel
    {
        public string Levelname;
    }
}
