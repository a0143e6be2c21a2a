/*
 * Defines the per-class configuration for game objects, along with two helper types for spawning
 * and crafting. SpawnerType describes one spawn rule, and its SubSpawners list holds more rules of
 * the same type, so rules can nest to any depth. NeededIngredient pairs a class-file string with a
 * count. GameObjectClass collects physics, drawing, sound, combat, AI, pickup, projectile, spawner
 * and shop settings. It refers to the two helper types through its SpawnerTypes and
 * NeededIngredients lists. Most resources appear twice: a saved string name, and a runtime field
 * marked [NonSerialized] and [XmlIgnoreAttribute] that holds the loaded Texture2D, TextureBounds,
 * ParticleEffect or Skin. Defaults come from field initializers.
 */
namespace Quasatia
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Demina;
    using Krypton.Lights;
    using ProjectMercury;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Quasatia.Physics.Dynamics;
    using Krypton;
    using Microsoft.Xna.Framework.Audio;
    using Quasatia.Physics.Dynamics.Joints;

    /// <summary>
    /// One spawn rule. Because SubSpawners holds more SpawnerType values, XmlSerializer writes the
    /// rules as nested elements to any depth. A rule with no SubSpawners element keeps that list
    /// null.
    /// </summary>
    public class SpawnerType
    {
        public string IsTriggered;
        public string IsNotTriggered;
        public List<string> Spawner_Classes;
        public int Spawner_Number;
        public int Spawner_RandomNumber;
        public int Spawner_MaxAmount;
        public string Spawner_Triggered;
        public bool Spawner_Objects;
        public bool BottomPostion;
        /// <summary>
        /// These initializers run when XmlSerializer constructs the object, so an entry with no
        /// such elements keeps the values STATIONARY, 1 and UP.
        /// </summary>
        public AIState Spawner_AIState = AIState.STATIONARY;
        public float Probability = 1;
        public List<SpawnerType> SubSpawners;
        public List<string> RandomItems;
        /// <summary>
        /// Enum fields with no initializer, such as Spawner_AIState in other types, default to
        /// whichever member has the value 0. This one is set to UP explicitly.
        /// </summary>
        public CharacterState State = CharacterState.UP;
        public bool NoOffscreenRemove;
        public bool RandomRotation;
    }

    /// <summary>
    /// An entry such as one with Classfile set and no Number element deserializes with Number 1,
    /// because of the initializer below.
    /// </summary>
    public class NeededIngredient
    {
        public string Classfile;
        public int Number = 1;
    }

    /// <summary>
    /// GameObjectClass declares no constructor, so the compiler's public parameterless one is used,
    /// and it is the one XmlSerializer calls. Field initializers therefore supply the defaults for
    /// any setting missing from the data.
    /// </summary>
    [Serializable]
    public class GameObjectClass
    {
        public GameObjectType Type;
        public string Classfile;
        public string Classname;
        public string BaseFile;
        public string DisableIfTriggered;
        public string DisableUnlessTriggered;
        public float OffScreenDistance;
        /// <summary>
        /// Defaults for a class that does not override them: inventory capacity 1 and scale 1.
        /// </summary>
        public int MaxInventory = 1;
        public float Scale = 1f;
        /// <summary>
        /// The default bone name is "weapon" and BoneTop is true, so both apply unless the data
        /// sets them.
        /// </summary>
        public string BoneName = "weapon";
        public bool BoneTop = true;
        public bool Hands;
        public bool NoCombat;
        public bool NoInteractWait;

        public bool DropOnSwitch;

        public InventoryGroup InventoryGroup;
        public InventoryType InventoryType;
        public int InventoryWeight;

        public bool TestItem;
        public string RemoveFromInventoryOnTrigger;

        public bool NoDraw;
        public bool DrawInMinimap;
        public bool EditorOnly;
        public bool MapOnly;
        public List<string> RandomTextures;
        public string Texture;

        /// <summary>
        /// TextureData and LastTextureData are runtime-only. They are null after loading until code
        /// fills them.
        /// </summary>
        [NonSerialized]
        [XmlIgnoreAttribute]
        public uint[] TextureData;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public Texture2D LastTextureData;

        /// <summary>
        /// These texture settings are plain strings. Only Texture has a loaded counterpart in this
        /// class, and that one is TextureData.
        /// </summary>
        public string CenterTexture;
        public string ShieldTexture;
        public string AttachedTexture;
        public string ProjectileTexture;
        public string OutOfHandTexture;
        public string Color;
        public bool Tile;
        public Vector2 TextureOffset;
        public bool Shadow;
        public bool SendToBack;
        public bool LayerSelect;
        public bool TextureSelect;
        public bool MiscObjOnMinimap;
        public bool BoneOnlyForFiring;
        public float BoneRotationOffset;
        public bool BoneRotationFire;
        public string AnimationClass;
        public string AnimationSpecial_Charge;
        public bool MoveBicep;
        public bool MoveBicepB;
        public bool FullTorsoRotate;
        public bool NoWeapon;
        public bool AlwaysDropOnDeath;

        /// <summary>
        /// These float literals are widened to double. So StrikeTime holds about 0.10000000149
        /// rather than exactly 0.1, and the two 0.2f values hold about 0.20000000298.
        /// </summary>
        public double StrikeTime = 0.1f;
        public double StrikeTimeUp = 0.2f;
        public double StrikeTimeDown = 0.2f;
        public float ChargeUpMultiply = 1f;
        public float ChargeUpMultiplyThrow = 1f;
        public float ReleaseMultiply = 1f;

        public string UseAnimation;
        public string OffHandAttackAnimation;
        public bool ThrowOnUse;
        public string InHandAnimation;
        public bool PreChargeNeeded;
        public string PreChargeAnimation;
        public int PreChargeGetItemFrame;

        public string Displayname;
        public string DisplaynamePlural;
        public string ItemInfo;
        public string Signature;
        public string SignTextureName;

        /// <summary>
        /// Only SignTextureName is saved. SignTexture holds the loaded Texture2D and is null after
        /// deserialization.
        /// </summary>
        [NonSerialized]
        [XmlIgnoreAttribute]
        public Texture2D SignTexture;
        
        public string HudTextureName;
        public string HudTextureNameRecipe;

        /// <summary>
        /// HudTexture and HudTextureRecipe are TextureBounds values that go with the saved names
        /// HudTextureName and HudTextureNameRecipe. PowerupTexture, below, goes with
        /// PowerupTextureName in the same way. None of the three is saved.
        /// </summary>
        [NonSerialized]
        [XmlIgnoreAttribute]
        public TextureBounds HudTexture;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public TextureBounds HudTextureRecipe;

        public string PowerupTextureName;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public TextureBounds PowerupTexture;
        
        public bool ClientSide;
        public bool NoNetwork;
        public bool StartOnClient;
        public bool NotOnClient;
        public bool Transformer;
        public string CollisionTexture;
        public Vector2 CollisionOffset;
        public bool Solid;
        public bool Static;
        public bool IsStep;
        public bool Kinematic;
        /// <summary>
        /// Physics defaults unless the data overrides them: gravity scale 1, density 0.45, and
        /// linear and angular damping 1. Restitution and Mass have no initializer and start at 0.
        /// </summary>
        public float GravityScalar = 1f;
        public float Restitution;
        public float Density = 0.45f;
        public float LinearDamping = 1f;
        public float AngularDamping = 1f;
        public bool IgnoreGravity;
        public bool IgnoreGravityProjectile;
        public float Mass;
        public bool NoRotation;
        public bool IgnoreCollision;
        public bool IgnoreBrushCollision;
        public bool IgnoreWeaponCollision;
        public bool IgnoreNonPlayerProjectiles;
        public bool IgnoreGameobjectCollision;
        public bool IgnoreTopOnlyCollision;
        public bool CharacterCollide;
        public bool CollideNonScriptedCharacters;
        public bool CollideNonPlayer;
        public bool CollideNonPlayerOnGround;
        public bool CollideGiants;
        public bool CollideStatues;
        public bool CollidePlayer;
        public bool CollideHorses;
        public bool EditorResizeable;
        public float Height;
        public float Width;
        public bool TextureGeom;
        public bool TextureGeomShadow;
        public bool TopOnly;
        public bool EclipseBody;
        public bool BreakableBody;
        public bool NoBreakWhenProjectile;
        public bool NoNonScriptedBreak;
        public bool NoCenterCut;
        public bool TextureGeomExactCenter;
        public float BodyTotalStength;
        /// <summary>
        /// The float literal 0.075f widened to double gives about 0.07500000298.
        /// PhysicsDisableDistance defaults to 50.
        /// </summary>
        public double CollisionDelay = 0.075f;
        public float PhysicsDisableDistance = 50;
        public bool TopOnlyProjectileHit;
        public bool BounceOffShield;
        public bool MirrorShield;
        public bool IgnoreShield;
        public bool Rope;
        public bool DoubleRope;
        public Vector2 RopeAttachOffset;
        public Vector2 IngameOffset;
        /// <summary>
        /// BrokenEvent, like UseEvent, PickUpEvent and UnlockedEvent below, has no ignore
        /// attributes. It is part of the serialized data and is null when the data leaves it out.
        /// </summary>
        public Event BrokenEvent;
        public float SpinnerRotation;
        public bool SharpEverywhere;
        public float WaterMultiply = 1;
        public bool WeaponOnWeaponCollision;
        public bool IgnoreTransformRotation;
        public bool NonPlayerCollideBreak;
        /// <summary>
        /// ProjectileNumber defaults to 1. The projectile tuning floats that follow have no
        /// initializer and start at 0.
        /// </summary>
        public int ProjectileNumber = 1;
        public bool ProjectileNumberRemoveTogether;
        public float ProjectileProneHit;
        public bool ProjectileHitMainBody;
        public float ProjLaunchForce;
        public float ProjLaunchVelocity;
        public float ProjSpread;
        public float ProjStickVelocity;
        public float ProjMaxDamageVelocity;
        public float ProjMinDamageVelocity;
        public float ProjTorqueForce;
        public bool ProjAllowSpin;
        public float ProjGlideSpeed;
        public ProjectileTrail ProjectileTrail;
        

        public bool QuickSwitchButtonUse;
        public bool NoRaycastPickup;
        public bool PickupOnTouch;
        public bool UseOnPickup;
        public bool UseOnPickupAndAddToInventory;
        public bool ForceSwitchToAndUseOnPickup;
        public bool NoMousePickup;
        public bool NoPickupWhenOn;
        public string PickupItem;
        public bool PickupBaseFile;
        /// <summary>
        /// ExtraPickupItems has no initializer, so it is null when the data has no such element,
        /// not an empty list.
        /// </summary>
        public List<string> ExtraPickupItems;
        public string AmmoClassfile;
        public int AmmoAmount;
        public float HealthAmount;
        public float AIHealthPercentage;
        public float ArmorAmount;
        public int ArmorLevel;
        public float CoinAmount;
        public bool PickupPopup;
        public float DivineAmount;
        public Event UseEvent;
        public string DivineRiseMap;
        public string DivineRiseTag;
        public string PickupSound;
        public int UpgradeLevel;
        public float Upgrade_ChargeMultiply;
        public float Upgrade_Damage;

        public float HealthDropIncrease;
        public float ArmorDropIncrease;

        /// <summary>
        /// NeededIngredients is null unless the data lists at least the element for it. Each
        /// entry's count defaults to 1, through NeededIngredient.Number.
        /// </summary>
        public List<NeededIngredient> NeededIngredients;

        public string SoundClass;
        public string HitSoundClass;
        public HitEffect HitEffect;
        public BreakEffect BreakEffect;
        public ProjectileHit ProjectileHit;

        public string AmbientSound;
        public bool AmbientSound_AmbientSoundbank;
        public string RemoveSound;
        public string CharacterAttackSound;
        public string UseSoundStart;
        public string UseSound;
        public string UseSoundCue;
        public bool UseSoundThroughWalls;
        /// <summary>
        /// UseSoundDistance defaults to 30. The sound names above are plain strings with no loaded
        /// counterpart in this class.
        /// </summary>
        public float UseSoundDistance = 30;
        
        /// <summary>
        /// Each particle-effect name string is followed by a matching ParticleEffect field with the
        /// _File suffix. Only the string is saved, and the _File field stays null after loading
        /// until the effect is assigned.
        /// </summary>
        public string ParticleEffect;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public ParticleEffect ParticleEffect_File;

        public string RemoveParticleEffect;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public ParticleEffect RemoveParticleEffect_File;

        public string BreakParticleEffect;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public ParticleEffect BreakParticleEffect_File;

        /// <summary>
        /// The same string-plus-_File pairing continues through MuzzleFlashParticleEffect.
        /// BreakSoundEffect, after that block, has no loaded counterpart.
        /// </summary>
        public string ParticleEffectOff;
        [NonSerialized]
        [XmlIgnoreAttribute]
        public ParticleEffect ParticleEffectOff_File;
        public string MeleeHitParticleEffect;
        [NonSerialized]
        [XmlIgnoreAttribute]
        public ParticleEffect MeleeHitParticleEffect_File;
        public string ThrowHitParticleEffect;
        [NonSerialized]
        [XmlIgnoreAttribute]
        public ParticleEffect ThrowHitParticleEffect_File;

        public string RespawnParticleEffect;
        [NonSerialized]
        [XmlIgnoreAttribute]
        public ParticleEffect RespawnParticleEffect_File;
        public string UseParticleEffect;
        [NonSerialized]
        [XmlIgnoreAttribute]
        public ParticleEffect UseParticleEffect_File;
        public string UsingParticleEffect;
        [NonSerialized]
        [XmlIgnoreAttribute]
        public ParticleEffect UsingParticleEffect_File;
        public string ExplosionParticleEffect;
        [NonSerialized]
        [XmlIgnoreAttribute]
        public ParticleEffect ExplosionParticleEffect_File;
        public string MuzzleFlashParticleEffect;
        [NonSerialized]
        [XmlIgnoreAttribute]
        public ParticleEffect MuzzleFlashParticleEffect_File;
        public string BreakSoundEffect;
        public bool StartOn;
        public bool OnInHandCharged;
        public bool OnInHandFullyCharged;
        public bool OnInHand;
        public bool OnWhenThrown;
        public bool OnWhenRemoving;
        public float ParticleOffset;
        public float ParticleOffsetX;
        public float ParticleRemoveTimeOffset;

        /// <summary>
        /// LightInfo, UseLight and ExplosionLight carry no ignore attributes, unlike the
        /// ParticleEffect fields. They are part of the class's serialized data.
        /// </summary>
        public Light2D LightInfo;
        public Light2D UseLight;
        public bool UnderwaterEffects;

        public Light2D ExplosionLight;
        public bool ExplodeOnRemove;
        public bool ExplodeOnBreak;
        public bool ExplodeOnCollision;

        public bool ExplodeOnMeleeHit;

        public float ExplodeForce;
        public float ExplodeDamage;
        public float ExplodeHeal;
        public float ExplodeSize;
        public string ExplosionSound;
        public string ExplosionSoundDirectHit;
        public bool ExplosionIgnoreTeam;
        public bool ExplodeBoatsOnly;
        public bool IgnoreExplosions;
        public string ProjectileObject;
        public float HealthStatBoost;
        public float ArmorStatBoost;
        public List<string> CharactersSpawnOnRemove;
        public int CharacterSpawnOnRemoveCount;
        public bool NoChargeInterupt;
        public bool NoPlayerChargeInterupt;
        public bool NoProne;
        public bool AllowChargeRun;
        public bool CharacterStickOnTouch;
        public bool CharacterStickOnTouchDeactivateOnHit;
        public double StayProjectileSpeed;
        public double BeProjectileSpeed;
        public bool GrapplingHook;
        public bool MindControl;
        public bool AttachCenterOnBone;
        public bool ForceWalkOnAttach;
        public bool ForceWalk;
        /// <summary>
        /// IgnorePotions and the other enum settings here, which have no initializer, start at
        /// their enum's member with the value 0.
        /// </summary>
        public PotionType IgnorePotions;
        public ArmorType ArmorType;
        public UpgradeType UpgradeType;
        public bool MoveToOwner;
        public float MoveToTargetForce;
        public float MoveToTargetMaxSpeed;
        public bool RemoveWithoutOwner;
        public bool LeechHit;
        public bool AresHit;
        public bool SideDoor;
        public float UnawareMultiplier = 1f;
        public float PushMultiply = 1f;

        public bool MeleeDestroyable;
        public bool GhostProjectile;
        public string GhostProjectileSound;
        public bool MidasSword;
        public bool ForgeClub;
        public bool ErosArrow;
        public bool MagicClub;
        public bool CutSceneArrow;
        public bool GodDoor;
        public bool ApolloSwitch;
        public bool DaphneWater;
        public bool NoScreenEffects;

        public bool ApolloHeal;
        public float HealPower;

        public bool NoWaterBuoy;
        public bool KeepOnInWater;
        public bool DisqusReturn;

        public Difficulty Difficulty;

        public bool GiantFightWeapon;
        public bool NoGestures;

        /// <summary>
        /// RandomObjectsSpawned is null unless provided. RandomObjectsProbability defaults to 1.
        /// </summary>
        public List<string> RandomObjectsSpawned;
        public float RandomObjectsProbability = 1;

        public Event UnlockedEvent;
        public Event PickUpEvent;
        public TriggerType TriggerType;
        /// <summary>
        /// TriggerDistance defaults to 10. The other trigger, waypoint and music settings start at
        /// their zero defaults.
        /// </summary>
        public float TriggerDistance = 10f;
        public string KeyTag;
        public bool InteractOnHit;
        public WaypointType WaypointType;
        public MusicType MusicType;

        public string Prefab;

        public string PrefabIsTriggered;

        public bool InstantSwitch;
        public bool NoUse;
        public bool KeepOnUse;
        public bool KeepOnThrow;

        public PotionType PotionType;
        public double PotionTime;
        public bool ForceThrow;
        public bool NotThrowable;
        public bool NoCharge;

        public bool Usable;
        public bool UsableAllowLookAround;
        public bool UsableOnlyWhenFacingEnemy;
        public bool ConstantUse;
        public double UseTime;
        public bool ExplodeOnUse;
        public bool StationaryUse;
        public bool AllowRunUse;
        public int UseFrame;
        public Vector2 UseExplosionOffset;
        public int UseStrikeBeginFrame;
        public int UseStrikeEndFrame;
        public int UsePushFrame;
        public float UsePushForce;
        public float UsePushForceUp;
        public bool ShadeSuckUse;
        public bool HealStaffUse;

        public bool ForceSwitchToOnPickup;

        public float DrunkenEffect;
        public bool CharacterGrab;
        public bool CharacterGrab_AI_AutoThrow;
        public float GrabDamage;

        /// <summary>
        /// SpawnerTypes holds the nested SpawnerType rules defined above and is null if absent.
        /// Spawner_Probability defaults to 1.
        /// </summary>
        public bool Spawner_NewSystem;
        public List<SpawnerType> SpawnerTypes;
        public bool Spawner_StopInCombat;
        public bool Spawner_OnScreenReuse;
        public bool Spawner_OnStart;
        public float Spawner_Probability = 1;
        /// <summary>
        /// The int literals 10 and, further on, 15 and 50 convert to double exactly, so
        /// Spawner_RespawnDelay, RespawnTime and RemoveAfterHitTime default to exactly 10, 15 and
        /// 50.
        /// </summary>
        public double Spawner_RespawnDelay = 10;

        public bool RemoveAfterHit;
        public double RemoveInHand;
        public double RemoveAfterThrown;
        public string DropItemClass;
        public double RemoveOnCharacterHit;
        public double RemoveOnCharacterHitDistance;
        public double RespawnTime = 15;

        public string ItemSpawnType;
        /// <summary>
        /// ItemDrop is null unless provided. ItemSpawnTypeDropRate defaults to 1.
        /// </summary>
        public List<string> ItemDrop;
        public float ItemSpawnTypeDropRate = 1;
        public bool NoItemDrop;
        public bool NoFadeOnRemove;

        public float MaxDamage;
        public bool FireHit;
        public bool PosionHit;
        public bool KopisHit;
        public double RemoveAfterHitTime = 50;
        /// <summary>
        /// Both weapon hit scales default to 1, and WeaponHitOffset starts at 0.
        /// </summary>
        public float WeaponHitScale = 1;
        public float WeaponHitScaleY = 1;
        public float WeaponHitOffset;
        public bool UpMelee;
        public bool DownMelee;
        public bool ThrustMelee;
        public bool NoRelease;
        public float MeleeProne;
        public bool PeltaDagger;
        public bool ShieldOfThorns;
        public bool NoPushLimit;

        public float ShieldDamageMultiply = 1;
        
        public WeaponAIType WeaponAIType;
        /// <summary>
        /// As defaults, each Min is below its Max: 4 and 6 for AIRange, 15 and 30 for AIRangeThrow.
        /// Nothing here enforces that order if the data sets other values.
        /// </summary>
        public float AIRangeMax = 6f;
        public float AIRangeMin = 4f;
        public float AIRangeThrowMax = 30f;
        public float AIRangeThrowMin = 15f;
        public int AIAllowedMeleeThrows = 1;
        public bool AIRandomHitPosition = true;
        /// <summary>
        /// Each of these Vector2 defaults holds -3 in X and 3 in Y, and AIRandomHitPosition itself
        /// defaults to true.
        /// </summary>
        public Vector2 AIRandomHitPosition_X = new Vector2(-3f, 3f);
        public Vector2 AIRandomHitPosition_Y = new Vector2(-3f, 3f);
        public CharacterState AI_CharacterUseState;
        public bool NoJumpAttack;
        public float AIJumpAttackRange = 10f;
        public float AI_MinHealth;
        public float AI_MaxHealth;
        public string AI_IsTriggered;
        public string AI_IsNotTriggered;
        public PotionType AI_NeededPotion;
        public float AI_RunPassTime;
        public float AINextThrow;
        public float AI_MeleeThrowProb;
        /// <summary>
        /// Both spawned-character limits default to 4. AI_MinHealth and AI_MaxHealth have no
        /// initializer and start at 0.
        /// </summary>
        public int AI_SpawnedCharacterLimit = 4;
        public int AI_SpawnedCharacterLimitGlobal = 4;
        public bool AI_IsTimedBomb;
        public AIState ForceAIState;
        public string ForceAIStateIfTriggered;

        /// <summary>
        /// These firing-timer fields have no initializer, so they start at 0 and AIFiringNumberMax
        /// starts at 0.
        /// </summary>
        public double AIFiringTime;
        public double AINextFiringTime;
        public bool AIFiringAllowUseAtStart;
        public int AIFiringNumberMax;
        public double AINextFiringTimeRandom;
        
        public float Strength;
        public ShieldSize ShieldSize;
        public string ShootProj_Object;
        public bool ShootProj;

        public bool ShootProjRelease;

        public double ShootProj_NextFire;
        public double HydraSpread;
        public string ArmorSkin;

        /// <summary>
        /// Only the ArmorSkin name is saved. ArmorSkinFile holds the loaded Skin and is null after
        /// deserialization.
        /// </summary>
        [NonSerialized]
        [XmlIgnoreAttribute]
        public Skin ArmorSkinFile;

        /// <summary>
        /// The price fields have no initializer and start at 0 when the data omits them.
        /// </summary>
        public int Price;
        public int RecipePrice;
        public int SellPrice;
        public bool NoSell;
        public bool BlackMarket;
        public string BlackMarketEnable;

        public float TrapForce;
        public float TrapDamage;
        public float TrapSpinSpeed;
        public bool SwitchAllowTurnOff;
        /// <summary>
        /// SwitchRotationSpeed defaults to 0.01. The trap values above it start at 0.
        /// </summary>
        public float SwitchRotationSpeed = 0.01f;
    }
}
