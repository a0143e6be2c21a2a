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
    public delegate void InteractFunc(Entity Ent, Character C, GameObjectClass Item, bool Force);
    public delegate void EntityFunc(Entity Ent);
    public delegate void ControlLogicFunc(Entity Ent);
    public delegate void HearSoundFunc(Entity Ent, Entity Source, Vector2 Position);

    public class Entity
    {
        public EntityType Type;
        public Layer Layer;
        public Engine Engine;
        public Body Body;
        public Vector2 Position;
        public Vector2 StartPosition;
        public float Height;
        public int ID;
        public string Tag;
        public List<Rope> Ropes;
        public float Rotation;
        public Character Owner;
        public double StartTime;
        public Cue Sound;
        public AudioEmitter Emitter;
        public bool OffScreenRemove;
        public float OriginalMass;
        public GameObjectClass Pickup;
        public bool Disabled;
        public double RemoveTime;
        public InteractFunc Interact;
    }

    public class Character : Entity
    {
        public UpdateFunc PreUpdate;
        public ControlLogicFunc ControlLogic;
        public ControlLogicFunc Control;
        public HearSoundFunc HearSound;
        public List<Character> CombatAttackers;
        public List<Character> Followers;
        public List<Character> AllPossibleAttackers;
        public float MaxHealth;
        public float Health;
        public string Name;
        public bool CombatMode;
        public AIState AIState;
        public AIState AIState_Start;
        public AnimationPlayer animationPlayer;
        public AnimationPlayer animationPlayerBlend;
        public StateBehavoir AI_StateBehavoir;
        public CharacterAction FocusCharacterAction;
        public CharacterClass Class;
        public string ItemAnimation;
        public Inventory OffhandInventory;
        public Inventory MainInventory;
        public Inventory SymbolInventory;
        public Inventory ArmorInventory;
        public string Classname;
        public Vector2 FocusCharacterDistance;
        public Controls Controls;
        public Vector2 SetFocus;
        public Vector2 ScriptFocus;
        public bool ScriptControlled;
        public string CharacterColorName;
        public int Team;
        public CombatState CombatState;
        public Character FocusCharacter;
        public CharacterState State;
        public string MeleeSwitch;
        public double DeathAnimationTime;
        public double DieTime;
        public PotionType CurrentCodeSetPotions;
        public PotionType CurrentPotions;
        public double NextWaypointSearch;
        public GameObjectClass LastAttackerWeapon;
        public double ChargeTime;
        public float CurrentCharge;
        public bool Prone;
        public Dictionary<string, Body> BoneBodies;
        public List<Body> BoneBodyList;
        public DialogType AI_DialogType;
        public DialogType AI_DialogType_Last;
        public DialogType AI_DialogType_LastUsed;
        public string DialogAnimation;
        public int DialogAnimationStartFrame;
        public double DialogAnimationTransitionTime;
        public bool DialogAnimationFullBody;
        public DialoguePlayer dialogueplayer;
        public DialogInputState dialogueInput;
        public List<ItemBuy> ItemBuys;
        public Character LastAttacker;
        public int RespawnCount;
        public double CustomAnimationTime;
        public double LastHit;
        public double AI_NextRandomAttributes;
        public float AIMaxSpeedRandom_Fly;
        public List<string> SelfTriggered;
        public double LastFire;
        public bool InDialog;
        public bool ShowAllGestureText;
        public Character DialogChar;
        public double StopDialogTime;
        public double NextGoal;
        public double AINextGestureTime;
        public Entity DialogEntity;
        public List<GestureText> GestureText;
        public Character Rider;
        public Character Grabbing;
        public Character GrabbedBy;
        public double ReformTime;
        public bool ReformStarted;
        public int Deaths;
        public Vector2 DeadVelocity;
        public bool DeadFacing;
        public bool FacingLeft;
        public Vector2 DeadPosition;
        public Cue PotionCue;
        public Character Riding;
        public Cue CharacterSound;
        public bool BonesOn;
        public string LastHitBone;
        public float LastHitForce;
        public Vector2 LastHitNormal;
        public Cue LastGesture;
        public List<GameObject> AttachedTo;
        public bool AllowRespawn;
        public Color Color;
        public float AnimationScale;
        public bool Death_Fade;
        public double GestureAnimation;
        public string Triggered;
        public bool HasShield;
        public Color CharacterColor;
        public float OffhandStrength;
        public Vector2 HipsPosition;
        public float FocusRotation;
        public float ShowNameAlpha;
        public float ShowHealthAlpha;
        public List<string> StartingObjects;
        public string Skinfile;
        public bool PosiedonSymbol;
        public string SoundClass;
        public long BotID;
        public bool FindCharacterEnemy;
        public double AINextHelpCallCheck;
        public long NetID;
        public double LastNetResponse;
        public Character FindCharacter;
        public double FindCharacterTimeLost;
        public List<CharacterAction> CharacterActions;
        public InteractType InteractType;
        public double InteractWaitTime;
        public double InteractWaitTimeTotal;
        public double DivineRise;

        public void Die(Entity Ent)
        {
            // TODO(issue 5)
        }

        public double FindCharacterTime;
        public Vector2 ShotPosition;
        public float Armor;
        public int GamepadPlayer;
        public bool Player;
        public Entity FocusEntity;
        public Vector2 FocusDistance;
        public CursorType CursorType;
        public int Score;
        public CharacterState StateNew;
        public bool InThreatenZone;
        public bool InHostileZone;
        public bool InWater;
        public bool OffScreen;
        public bool LastOnground;
        public bool OnGroundAnimation;
        public int ProneDirection;
        public Texture2D HeadHudTexture;
        public GameObject FocusBlocked_door;
        public bool FocusBlocked_objects;
        public double NextRoll;
        public string GoToOverride;
    }

    public class Brush : Entity
    {
        public bool OneSided;
        public bool Solid;
        public string TextureName;
        public Color Color;
        public bool NonVisible;
    }

    public class SoundEffectEnt : Entity
    {
        public float IngameVolume;
    }

    public class Rope
    {
        public List<Joint> RopeJoints;
    }

    public class Inventory
    {
        public GameObjectClass CurrentItem;
        public int InventoryIndex;
        public List<InventorySlot> InventorySlots;
        public Dictionary<string, InventorySlot> InventorySlotsDictionary;
        public Light2D LightInfo;
        public InventoryItem CurrentInvItem;

        public void StopAudio()
        {
            // TODO(issue 5)
        }
    }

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
    public class BoxChar
    {
        public Character C;
        public double LastSeen;
    }
}
