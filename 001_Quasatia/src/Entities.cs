/*
 * Defines the entity model: delegate types for per-entity callbacks, the serializable Entity base
 * with its Character, Brush and SoundEffectEnt subclasses, and small holders for ropes,
 * inventories, gesture text and a character sighting. The XmlInclude list lets an XmlSerializer
 * written for Entity read and write GameObject and the three subclasses through base-typed
 * references. Every runtime-only field (bodies, sounds, AI and dialog state, delegates) is marked
 * XmlIgnore, so only level data such as position, tag, health, team and starting objects
 * round-trips. Entity.Position reads through to the physics body once one is attached and keeps
 * its own copy for before that.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Demina;
using Krypton.Lights;
using Quasatia.Physics.Dynamics;
using Quasatia.Physics.Dynamics.Joints;
using DialoguePipeline;
using DialogueSystem;
using Quasatia.Play;

namespace Quasatia
{
    /// <summary>
    /// Behaviour is stored per entity in delegate fields such as Interact, Die, ControlLogic and
    /// HearSound. XmlSerializer cannot write delegates, which is why those fields all carry
    /// XmlIgnore.
    /// </summary>
    public delegate void InteractFunc(Entity Ent, Character C, GameObjectClass Item, bool Force);
    public delegate void EntityFunc(Entity Ent);
    public delegate void ControlLogicFunc(Entity Ent);
    public delegate void HearSoundFunc(Entity Ent, Entity Source, Vector2 Position);

    /// <summary>
    /// Serializable serves binary and runtime serializers. XmlSerializer instead works from the
    /// public fields and properties and the XmlInclude list below.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(GameObject)), XmlInclude(typeof(Character)), XmlInclude(typeof(Brush)), XmlInclude(typeof(SoundEffectEnt))]
    public class Entity
    {
        /// <summary>
        /// Subclass constructors set this, CHARACTER for Character and BRUSH for Brush, so code can
        /// branch on it without a type test.
        /// </summary>
        public EntityType Type;
        public Layer Layer;
        /// <summary>
        /// Not serialized, so after loading it has to be assigned again before anything reads it.
        /// </summary>
        [XmlIgnore]
        public Engine Engine;
        [XmlIgnore]
        public Body Body;
        /// <summary>
        /// Every set writes here, but body movement never does. After a body is attached, this
        /// field holds the last value assigned rather than the simulated position.
        /// </summary>
        private Vector2 _position;

        /// <summary>
        /// The body's position once the entity has one.
        /// </summary>
        public Vector2 Position
        {
            // With no body, setting (3,4) reads back as (3,4). Once Body exists, the getter
            // returns wherever the simulation has moved the body. Saving with XmlSerializer goes
            // through this getter, so the saved position is the body's current one.
            get { return Body != null ? Body.Position : _position; }
            set
            {
                _position = value;
                // Writing through moves the body at once. Without it the body would keep its old
                // place, and the next read would undo the assignment.
                if (Body != null)
                    Body.Position = value;
            }
        }
        public Vector2 StartPosition;
        public float Height;
        public int ID;
        public string Tag;
        [XmlIgnore]
        public List<Rope> Ropes;
        public float Rotation;
        [XmlIgnore]
        public Character Owner;
        [XmlIgnore]
        public double StartTime;
        [XmlIgnore]
        public Cue Sound;
        [XmlIgnore]
        public AudioEmitter Emitter;
        public bool OffScreenRemove;
        [XmlIgnore]
        public float OriginalMass;
        [XmlIgnore]
        public GameObjectClass Pickup;
        public bool Disabled;
        [XmlIgnore]
        public double RemoveTime;
        [XmlIgnore]
        public InteractFunc Interact;
    }

    [Serializable]
    public class Character : Entity
    {
        /// <summary>
        /// The coins the character carries.
        /// </summary>
        public float Coins;
        /// <summary>
        /// Set once the character has been given its default and starting items.
        /// </summary>
        public bool ItemsGiven;

        /// <summary>
        /// XmlSerializer calls this parameterless constructor when it loads a character, so Type,
        /// Layer and the Die handler are in place for loaded characters too.
        /// </summary>
        public Character()
        {
            Type = EntityType.CHARACTER;
            Layer = Layer.GAME;
            Controls = new Controls();
            // A back-link from Controls to the character it belongs to.
            Controls.Owner = this;
            // Die starts as CFunc.Die. Replacing the delegate changes how this one character dies
            // without needing a subclass.
            Die = CFunc.Die;
        }

        [XmlIgnore]
        public UpdateFunc PreUpdate;
        [XmlIgnore]
        public ControlLogicFunc ControlLogic;
        [XmlIgnore]
        public ControlLogicFunc Control;
        [XmlIgnore]
        public HearSoundFunc HearSound;
        /// <summary>
        /// These lists are created inline so they are never null on a new character. Because they
        /// are XmlIgnore, loading leaves them as these empty lists.
        /// </summary>
        [XmlIgnore]
        public List<Character> CombatAttackers = new List<Character>();
        [XmlIgnore]
        public List<Character> Followers = new List<Character>();
        [XmlIgnore]
        public List<Character> AllPossibleAttackers = new List<Character>();
        public float MaxHealth;
        public float Health;
        public string Name;
        [XmlIgnore]
        public bool CombatMode;
        [XmlIgnore]
        public AIState AIState;
        /// <summary>
        /// Unlike AIState, this field is saved, so a level can record the state a character begins
        /// in.
        /// </summary>
        public AIState AIState_Start;
        [XmlIgnore]
        public AnimationPlayer animationPlayer = new AnimationPlayer();
        [XmlIgnore]
        public AnimationPlayer animationPlayerBlend;
        [XmlIgnore]
        public StateBehavoir AI_StateBehavoir;
        [XmlIgnore]
        public CharacterAction FocusCharacterAction;
        [XmlIgnore]
        public CharacterClass Class;
        [XmlIgnore]
        public string ItemAnimation;
        /// <summary>
        /// Four separate inventories are created empty, each with its own slot list and dictionary.
        /// None of them is saved.
        /// </summary>
        [XmlIgnore]
        public Inventory OffhandInventory = new Inventory();
        [XmlIgnore]
        public Inventory MainInventory = new Inventory();
        [XmlIgnore]
        public Inventory SymbolInventory = new Inventory();
        [XmlIgnore]
        public Inventory ArmorInventory = new Inventory();
        public string Classname;
        [XmlIgnore]
        public Vector2 FocusCharacterDistance;
        /// <summary>
        /// Serialized with the character, so the Controls type must itself be XML-serializable. A
        /// loaded Controls replaces the one the constructor made.
        /// </summary>
        public Controls Controls;
        [XmlIgnore]
        public Vector2 SetFocus;
        [XmlIgnore]
        public Vector2 ScriptFocus;
        [XmlIgnore]
        public bool ScriptControlled;
        /// <summary>
        /// DrawScoreboard compares this string with its Team argument to choose which rows to draw.
        /// </summary>
        public string CharacterColorName;
        public int Team;
        [XmlIgnore]
        public CombatState CombatState;
        [XmlIgnore]
        public Character FocusCharacter;
        [XmlIgnore]
        public CharacterState State;
        [XmlIgnore]
        public string MeleeSwitch;
        [XmlIgnore]
        public double DeathAnimationTime;
        [XmlIgnore]
        public double DieTime;
        [XmlIgnore]
        public PotionType CurrentCodeSetPotions;
        [XmlIgnore]
        public PotionType CurrentPotions;
        [XmlIgnore]
        public double NextWaypointSearch;
        [XmlIgnore]
        public GameObjectClass LastAttackerWeapon;
        [XmlIgnore]
        public double ChargeTime;
        [XmlIgnore]
        public float CurrentCharge;
        [XmlIgnore]
        public bool Prone;
        /// <summary>
        /// A body is kept both as a name lookup and in a list. Anything added to or removed from
        /// one needs the same change in the other.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, Body> BoneBodies = new Dictionary<string, Body>();
        [XmlIgnore]
        public List<Body> BoneBodyList = new List<Body>();
        [XmlIgnore]
        public DialogType AI_DialogType;
        [XmlIgnore]
        public DialogType AI_DialogType_Last;
        [XmlIgnore]
        public DialogType AI_DialogType_LastUsed;
        [XmlIgnore]
        public string DialogAnimation;
        [XmlIgnore]
        public int DialogAnimationStartFrame;
        [XmlIgnore]
        public double DialogAnimationTransitionTime;
        [XmlIgnore]
        public bool DialogAnimationFullBody;
        [XmlIgnore]
        public DialoguePlayer dialogueplayer;
        [XmlIgnore]
        public DialogInputState dialogueInput;
        /// <summary>
        /// Saved with the level and, unlike most lists here, not initialised, so it is null until
        /// it is loaded or assigned.
        /// </summary>
        public List<ItemBuy> ItemBuys;
        [XmlIgnore]
        public Character LastAttacker;
        public int RespawnCount;
        [XmlIgnore]
        public double CustomAnimationTime;
        [XmlIgnore]
        public double LastHit;
        [XmlIgnore]
        public double AI_NextRandomAttributes;
        [XmlIgnore]
        public float AIMaxSpeedRandom_Fly;
        /// <summary>
        /// Saved and initialised empty. XmlSerializer adds loaded entries into this existing list.
        /// </summary>
        public List<string> SelfTriggered = new List<string>();
        [XmlIgnore]
        public double LastFire;
        [XmlIgnore]
        public bool InDialog;
        [XmlIgnore]
        public bool ShowAllGestureText;
        [XmlIgnore]
        public Character DialogChar;
        [XmlIgnore]
        public double StopDialogTime;
        [XmlIgnore]
        public double NextGoal;
        [XmlIgnore]
        public double AINextGestureTime;
        [XmlIgnore]
        public Entity DialogEntity;
        [XmlIgnore]
        public List<GestureText> GestureText = new List<GestureText>();
        [XmlIgnore]
        public Character Rider;
        [XmlIgnore]
        public Character Grabbing;
        [XmlIgnore]
        public Character GrabbedBy;
        [XmlIgnore]
        public double ReformTime;
        [XmlIgnore]
        public bool ReformStarted;
        /// <summary>
        /// Drawn next to Score on the scoreboard and saved with the character.
        /// </summary>
        public int Deaths;
        [XmlIgnore]
        public Vector2 DeadVelocity;
        [XmlIgnore]
        public bool DeadFacing;
        public bool FacingLeft;
        [XmlIgnore]
        public Vector2 DeadPosition;
        [XmlIgnore]
        public Cue PotionCue;
        [XmlIgnore]
        public Character Riding;
        [XmlIgnore]
        public Cue CharacterSound;
        [XmlIgnore]
        public bool BonesOn;
        [XmlIgnore]
        public string LastHitBone;
        [XmlIgnore]
        public float LastHitForce;
        [XmlIgnore]
        public Vector2 LastHitNormal;
        [XmlIgnore]
        public Cue LastGesture;
        [XmlIgnore]
        public List<GameObject> AttachedTo = new List<GameObject>();
        [XmlIgnore]
        public bool AllowRespawn;
        /// <summary>
        /// White leaves a sprite's texture colours unchanged when it is used as a SpriteBatch tint,
        /// so a new character draws untinted.
        /// </summary>
        [XmlIgnore]
        public Color Color = Color.White;
        /// <summary>
        /// 1 means unscaled.
        /// </summary>
        [XmlIgnore]
        public float AnimationScale = 1f;
        [XmlIgnore]
        public bool Death_Fade;
        [XmlIgnore]
        public double GestureAnimation;
        public string Triggered;
        [XmlIgnore]
        public bool HasShield;
        [XmlIgnore]
        public Color CharacterColor;
        [XmlIgnore]
        public float OffhandStrength;
        [XmlIgnore]
        public Vector2 HipsPosition;
        [XmlIgnore]
        public float FocusRotation;
        [XmlIgnore]
        public float ShowNameAlpha;
        [XmlIgnore]
        public float ShowHealthAlpha;
        public List<string> StartingObjects;
        public string Skinfile;
        public bool PosiedonSymbol;
        public string SoundClass;
        /// <summary>
        /// These IDs are 64-bit, matching the long ID that Engine.AddClient takes.
        /// </summary>
        [XmlIgnore]
        public long BotID;
        [XmlIgnore]
        public bool FindCharacterEnemy;
        [XmlIgnore]
        public double AINextHelpCallCheck;
        [XmlIgnore]
        public long NetID;
        [XmlIgnore]
        public double LastNetResponse;
        [XmlIgnore]
        public Character FindCharacter;
        [XmlIgnore]
        public double FindCharacterTimeLost;
        [XmlIgnore]
        public List<CharacterAction> CharacterActions = new List<CharacterAction>();
        [XmlIgnore]
        public InteractType InteractType;
        [XmlIgnore]
        public double InteractWaitTime;
        [XmlIgnore]
        public double InteractWaitTimeTotal;
        [XmlIgnore]
        public double DivineRise;

        [XmlIgnore]
        public EntityFunc Die;

        [XmlIgnore]
        public double FindCharacterTime;
        [XmlIgnore]
        public Vector2 ShotPosition;
        [XmlIgnore]
        public float Armor;
        public int GamepadPlayer;
        public bool Player;
        [XmlIgnore]
        public Entity FocusEntity;
        [XmlIgnore]
        public Vector2 FocusDistance;
        [XmlIgnore]
        public CursorType CursorType;
        /// <summary>
        /// Compared by SortCharactersByScore and drawn by DrawScoreboard.
        /// </summary>
        public int Score;
        [XmlIgnore]
        public CharacterState StateNew;
        [XmlIgnore]
        public bool InThreatenZone;
        [XmlIgnore]
        public bool InHostileZone;
        [XmlIgnore]
        public bool InWater;
        [XmlIgnore]
        public bool OffScreen;
        [XmlIgnore]
        public bool LastOnground;
        [XmlIgnore]
        public bool OnGroundAnimation;
        [XmlIgnore]
        public int ProneDirection;
        [XmlIgnore]
        public Texture2D HeadHudTexture;
        [XmlIgnore]
        public GameObject FocusBlocked_door;
        [XmlIgnore]
        public bool FocusBlocked_objects;
        [XmlIgnore]
        public double NextRoll;
        [XmlIgnore]
        public string GoToOverride;
    }

    [Serializable]
    public class Brush : Entity
    {
        public Brush()
        {
            Type = EntityType.BRUSH;
        }

        public bool OneSided;
        public bool Solid;
        public string TextureName;
        public Color Color;
        public bool NonVisible;
    }

    [Serializable]
    public class SoundEffectEnt : Entity
    {
        public float IngameVolume;
    }

    /// <summary>
    /// RopeJoints has no initialiser, so it is null until the code that builds the rope assigns it.
    /// </summary>
    public class Rope
    {
        public List<Joint> RopeJoints;
    }

    /// <summary>
    /// InventorySlots and InventorySlotsDictionary hold the same slots in two forms: ordered, for
    /// stepping by InventoryIndex, and keyed by string for lookup. Both start empty.
    /// </summary>
    public class Inventory
    {
        public GameObjectClass CurrentItem;
        /// <summary>
        /// An index into InventorySlots. On an empty inventory the default 0 points at no slot, so
        /// check Count before indexing.
        /// </summary>
        public int InventoryIndex;
        public List<InventorySlot> InventorySlots = new List<InventorySlot>();
        public Dictionary<string, InventorySlot> InventorySlotsDictionary = new Dictionary<string, InventorySlot>();
        public Light2D LightInfo;
        public InventoryItem CurrentInvItem;

        public void StopAudio()
        {
            // An inventory holds no cue here (nothing plays an item's sound into it), so there is
            // nothing of its own to stop.
        }
    }

    /// <summary>
    /// Pairs a SpeechLine with display text, an amount and a time. Each Character keeps a list of
    /// these in its GestureText field.
    /// </summary>
    public class GestureText
    {
        public SpeechLine SpeechLine;
        public string Text;
        public float TextAmount;
        public double Time;
    }
}
namespace Quasatia.Play
{
    /// <summary>
    /// Pairs a character with the time it was last seen, stored as a double like Engine's other
    /// time fields.
    /// </summary>
    public class BoxChar
    {
        public Character C;
        public double LastSeen;
    }
}
