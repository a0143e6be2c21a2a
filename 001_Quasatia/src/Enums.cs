/*
 * Declares the enumerations the game shares, such as AI, inventory, menu, object and online-mode
 * values. Most members take implicit values counting up from zero in declaration order, so the
 * first member is what an unset field holds. AIType, Layer and PotionType are bit flags whose
 * members combine with bitwise OR. Several enums hold only None.
 */
using System;

namespace Quasatia
{
    /// <summary>
    /// STATIONARY is 0 and so the default; NULL is a normal member with value 4, not the default.
    /// </summary>
    public enum AIState
    {
        STATIONARY,
        SCARED,
        WANDER_SCARED,
        COMBAT,
        NULL,
        WANDER,
        WANDER_RUN,
        WANDER_RUN_CONTINUE,
        GOTO,
        RETURN,
        ONGUARD,
        FINDHELP,
        ITEM_PICKUP,
        ITEM_PRECHARGE,
        FINDENEMY,
    }

    /// <summary>
    /// PLAYER is 1 and HAWK is 2, so 3 means both. With no zero member, an unset AIType is 0 and
    /// matches neither name.
    /// </summary>
    [Flags]
    public enum AIType
    {
        PLAYER = 1,
        HAWK = 2,
    }

    /// <summary>
    /// InventoryOf sends any item whose ArmorType is not None to the armour inventory, even outside
    /// the Armor folder. Because None is 0, an unset field counts as not armour.
    /// </summary>
    public enum ArmorType
    {
        None,
        Cuirass,
        Helmet,
    }

    public enum BoneSetupType
    {
        // XmlSerializer needs a value for the default.
        None,
    }

    public enum BreakEffect
    {
        // XmlSerializer needs a value for the default.
        None,
    }

    public enum CharIconType
    {
        // A character with no shop icon is talked to.
        NONE,
        WEAPONS,
        RECIPES,
        ARMOR,
        UPGRADE,
        BLACKMARKET,
        SHOP,
    }

    /// <summary>
    /// GROUND is 0, so a character starts out grounded unless set otherwise.
    /// </summary>
    public enum CharacterState
    {
        GROUND,
        UP,
        FLYING,
        RIDING,
        DEAD,
    }

    public enum CharacterType
    {
        HUMANOID,
        GIANT,
        SENTRY,
        UNGULATE,
        VERMIN,
        BIRD,
        DOG,
        FISH,
    }

    public enum CombatState
    {
        THROWING,
        WAYPOINTS,
    }

    public enum ConsoleTextType
    {
        Normal,
        ObjectiveText,
    }

    public enum CursorType
    {
        NONE,
        MELEE,
        THROW,
        TALK,
    }

    public enum Difficulty
    {
        Normal,
        Hard,
    }

    public enum EntityType
    {
        OBJECT,
        CHARACTER,
        BRUSH,
    }

    /// <summary>
    /// Values follow declaration order, so LoadLastSave is 0 and ExitItem is 35. Inserting or
    /// reordering members changes the number of every member after that point.
    /// </summary>
    public enum EntryType
    {
        LoadLastSave,
        Game,
        SetControls,
        KeyBind,
        GamepadMode,
        Separator,
        Screen,
        SendStats,
        EffectsVolume,
        MusicVolume,
        VoiceVolume,
        DialogText,
        Resolution,
        FullScreen,
        VSync,
        Shadows,
        BackItem,
        VideoApply,
        SelectProfile,
        LoadGameScreen,
        NewProfileScreen,
        NewGame,
        Online,
        LocalOptions,
        LocalPlayerHealth,
        LocalWeaponDrop,
        FragLimit,
        LocalInAirRoll,
        LocalLevel,
        LocalStart,
        OnlineLevel,
        OnlineHost,
        OnlineJoin,
        RemoveBot,
        Credits,
        ExitItem,
    }


    /// <summary>
    /// DESTROYABLE is 0 and is what an unset object type reads as.
    /// </summary>
    public enum GameObjectType
    {
        DESTROYABLE,
        BOAT,
        DOOR,
        MOVER,
        LOCKBOX,
        HOSTILEZONE,
        THREATENZONE,
        DARKNESSZONE,
        SPAWNPOINT_RED,
        SPAWNPOINT_BLUE,
        SPAWNPOINT,
        SIGNPOST,
        DIFFICULTYSELECT,
        COMPASS,
        CLAYHUMAN,
        FOUNTAIN,
        SWITCH,
        CONCH,
        QUAKESTONE,
        LEVELDOOR,
        SAMELEVELDOOR,
        SHRINE,
        ELEVATOR,
    }

    public enum GamemodeOnline
    {
        Team_Deathmatch,
        Elimination,
        DeathMatch,
        Free_For_All,
    }

    public enum HitEffect
    {
        // XmlSerializer needs a value for the default.
        None,
    }

    public enum InteractType
    {
        NONE,
        HANDS,
        TALK,
        STORE_WEAPONS,
        STORE_POTION,
        STORE_ARMOUR,
        STORE_TRAINER,
        STORE_BLACKMARKET,
        STORE_ITEMS,
        PICKUP,
        FOUNTAIN,
        SWITCH,
        DOOR_SEALED_KEY,
        DOOR_SEALED,
        DOOR_COMBAT,
        DOOR_LOCKED,
        LEVELDOOR,
        DOOR,
        ELEVATOR_DOWN,
        ELEVATOR_UP,
    }

    public enum InventoryGroup
    {
        // XmlSerializer needs a value for the default.
        None,
    }

    public enum InventoryType
    {
        // XmlSerializer needs a value for the default.
        None,
    }

    /// <summary>
    /// Each layer is its own bit, so GAME | FOREGROUND is 33. Test for a layer with a bitwise AND,
    /// not equality.
    /// </summary>
    [Flags]
    public enum Layer
    {
        GAME = 1,
        HORIZON3 = 2,
        HORIZON2 = 4,
        HORIZON1 = 8,
        BACKGROUND = 16,
        FOREGROUND = 32,
        FULLBRIGHT = 64,
    }

    public enum MouseControl
    {
        Directional,
    }

    public enum MusicType
    {
        // XmlSerializer needs a value for the default.
        None,
    }

    /// <summary>
    /// NONE is the empty set. HasFlag(NONE) is true for every value, so test a bit by ANDing it and
    /// comparing with zero.
    /// </summary>
    [Flags]
    public enum PotionType
    {
        NONE = 0,
        COUNTERLIGHTNING = 1,
        WIND = 2,
        FULLSHIELD = 4,
        FLY = 8,
        SUNLIGHT = 16,
    }

    public enum ProjectileHit
    {
        // XmlSerializer needs a value for the default.
        None,
    }

    public enum ProjectileTrail
    {
        GHOST,
        FIRE,
        SPIN,
        DOT,
    }

    public enum QuasatiaType
    {
        OFFLINE,
        ONLINE,
    }

    /// <summary>
    /// Any size but NONE sends an item to the offhand inventory. When that item is held, Hold sets
    /// HasShield.
    /// </summary>
    public enum ShieldSize
    {
        NONE,
        SMALL,
        MEDIUM,
    }

    public enum TriggerType
    {
        // XmlSerializer needs a value for the default.
        None,
    }

    public enum UpgradeType
    {
        // XmlSerializer needs a value for the default.
        None,
    }

    public enum WaypointType
    {
        // XmlSerializer needs a value for the default.
        None,
    }

    public enum WeaponAIType
    {
        // XmlSerializer needs a value for the default.
        None,
    }

    /// <summary>
    /// Standard is 0, so it is the mode an unset field gives.
    /// </summary>
    public enum WeaponsMode
    {
        // Everyone plays DMPlayer and takes the weapons the level drops.
        Standard,
        Classes,
    }
}
