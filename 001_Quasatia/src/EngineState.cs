/*
 * Holds the engine's game-wide state as public fields and declares the abstract hooks a concrete
 * game screen must supply: server characters, spawn points, special triggers, network clients and
 * the cursor. It adds two helpers. One makes a body dynamic. The other picks a character-specific
 * sound cue name before calling PlaySound. It also defines the LevelScript base, whose virtual
 * hooks do nothing until a script overrides them, and small record classes for the minimap,
 * delayed events, weapon alerts and debug-view flags.
 */
using System.Collections.Generic;
using System.Threading;
using Quasatia.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Demina;
using Quasatia.Physics.Dynamics;

namespace Quasatia
{
    public abstract partial class Engine
    {
        private sealed partial class SightRay
        {
            /// <summary>
            /// SightRay is private and sealed inside Engine, so only Engine's own code creates
            /// these records and reads their fields.
            /// </summary>
            public Body self;
            public Body target;
            public bool Blocked;
            public bool IgnoreDoor;
            public Vector2 Sight;
            public int hits;
        }

        // The game screen (QuasatiaGame) gives these.
        public abstract void AddServerCharacters();

        /// <summary>
        /// Takes a colour name and returns a world position. How a colour maps to a spawn point is
        /// left to the derived game.
        /// </summary>
        public abstract Vector2 SelectSpawnpoint(string Color);

        public abstract void SpecialTriggers(string Trigger);

        /// <summary>
        /// Returns a Character, so callers should keep the returned value rather than assume it is
        /// the NewPlayer they passed in.
        /// </summary>
        public abstract Character AddClient(long ID, Character NewPlayer);

        public abstract void DrawCursor();

        public Character Player;
        public double Time;
        public double RealTime;
        public double MapTime;
        public Effect HudShader;
        public string Levelname;
        public List<GameObject> WaypointList;
        public GameTime GameTime;
        public List<GameObject> GameObjectsList;
        public List<Entity> Entities;
        public List<Entity> LevelScriptObjectiveEntities;
        public List<Character> CharacterList;
        public List<SoundEffectEnt> SoundEffectEntities;
        public Dictionary<string, List<Entity>> EntityTagDict;
        public Camera2D Camera;
        public World World;
        public SinglePlayerMap CurrentSinglePlayerMap;
        public InputState input;
        public SavedGame SavedGame;
        public double TotalGameTime;
        public List<WeaponAlert> WeaponAlerts;
        public float Drunken;
        public float DrunkenLerp;
        public Vector2 ScreenOffset;
        public Minimap Minimap;
        public Thread backgroundThread;
        /// <summary>
        /// A ManualResetEvent stays signalled once Set is called, so every later wait on it returns
        /// at once until it is reset.
        /// </summary>
        public ManualResetEvent backgroundThreadExit;
        public bool ObserveMode;
        public AudioListener listener;
        public Vector2 LookAround;
        public Character GodDeath;
        public string DivineRiseMap;
        public string DivineRiseTag;
        public Character LastDialogCutsceneChar;
        public Entity ItemSelect;
        public List<Character> LocalPlayers;
        public Vector2 CurrentCameraZoneOffset;
        public float InWaterSound;
        public List<DelayedEvent> DelayedEvents;
        public DebugViewXNA DebugView;
        public double EscapeDeathStarted;
        public double EndedGameTime;
        public double SlowmoEventTime;
        public List<ItemBuy> ItemSelectItems;
        public List<Character> PossiblePlayers;
        public WorldmapSection CurrentWorldmapSection;
        public LevelSection LevelSection;
        public double NextTorchReminder;
        public int FragLimit;
        public int TimeLimit;
        public string Host;
        public WeaponsMode Weaponsmode;
        public GamemodeOnline Gamemode;
        public List<GameObject> Spawnpoints;
        public int Elimination_RoundNumber;
        public List<Character> BotPlayers;
        public List<Character> NetPlayers;
        public object physicsSimLock;
        public System.Diagnostics.Stopwatch StopWatch;
        public string LevelSwitch;
        public SpriteBatch Spritebatch;
        public NetworkManager Network;
        public QuasatiaType QuasatiaNetworkMode;
        public Difficulty Difficulty;
        public bool Cutscene;
        public bool StartedGame;
        public string StartpointTag;
        public bool GameScreenFadeLong;
        public float HudFadeIn;
        public bool LocalDMMode;
        public List<Entity> OffScreenRemoveEntities;
        public bool ArenaTutorialMode;
        public bool isHost;
        public bool isClient;
        public bool otherScreenHasFocus;
        /// <summary>
        /// Static, so one reference is shared across every Engine object, and the last assignment
        /// wins.
        /// </summary>
        public static Engine instance;

        public List<string> FoundRecipes;
        public LevelScript CurrentLevelScript;
        public Thread physicsThread;
        public int RedScore;
        public int BlueScore;

        /// <summary>
        /// A dropped item's body moves with the world; the physics stand-in filters no
        /// collisions.
        /// </summary>
        public void SetCollision(Body body)
        {
            // Only BodyType is changed. The body's fixtures, mass and position are left as they
            // were.
            body.BodyType = BodyType.Dynamic;
        }

        /// <summary>
        /// Plays the sound in the character's voice: its sound class's cue of that name, or the
        /// plain cue.
        /// </summary>
        public void PlayCharacterSound(string Sound, Character C, float Volume, CharacterClass Class)
        {
            // A null or empty SoundClass falls back to the bare name. Otherwise, for example,
            // SoundClass "orc" with Sound "hurt" plays the cue "orc_hurt". The two false arguments
            // fill PlaySound's remaining flags.
            PlaySound(string.IsNullOrEmpty(C.SoundClass) ? Sound : C.SoundClass + "_" + Sound, C, Volume, false, false);
        }

        public double DelayCameraRealTime;
        public bool MapMode;
        public bool EndedGame;
    }

    public class LevelScript
    {
        public string Section;

        public LevelScript()
        {
        }

        // A level script overrides the hooks it needs; the others do nothing.
        public virtual void SetupFunctions(Entity Ent)
        {
        }

        public virtual void Trigger(Engine Engine, string Trigger)
        {
        }

        public virtual void Update(Engine Engine)
        {
        }

        /// <summary>
        /// The hooks receive the Engine on each call instead of storing it, so a script object
        /// holds no engine reference between calls.
        /// </summary>
        public virtual void StartLevel(Engine Engine)
        {
        }

        public virtual void LoadContent(Engine Engine)
        {
        }

        public virtual void DrawHud(Engine Engine)
        {
        }
    }

    /// <summary>
    /// FoundPositions starts as an empty list rather than null, so positions can be added at once.
    /// The TextureBounds fields stay unset until something assigns them.
    /// </summary>
    public class Minimap
    {
        public List<Vector2> FoundPositions = new List<Vector2>();
        public bool NewFoundPosition;
        public bool MinimapMode;
        public bool MinimapForced;
        public TextureBounds map_store_item;
        public TextureBounds map_store_weapon;
        public TextureBounds map_store_potion;
        public TextureBounds map_store_armor;
        public TextureBounds map_store_blackmarket;
        public TextureBounds map_store_trainer;
        public TextureBounds map_switch;
    }

    /// <summary>
    /// Records who is affected, which event fires and when. Engine keeps these in its DelayedEvents
    /// list.
    /// </summary>
    public class DelayedEvent
    {
        public Character Character;
        public Event Trigger;
        public double Time;
    }

    /// <summary>
    /// Only a time is stored. Engine's WeaponAlerts list holds these records.
    /// </summary>
    public class WeaponAlert
    {
        public double Time;
    }

    /// <summary>
    /// Carries just the debug-view flags. Engine.DebugView holds one instance.
    /// </summary>
    public class DebugViewXNA
    {
        public DebugViewFlags Flags;
    }
}
