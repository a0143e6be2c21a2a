/*
 * Holds the state of one placed game object. The fields without ignore attributes, such as flags,
 * names, waypoint ID lists and light settings, are the part that gets saved and loaded. Every
 * field marked both [NonSerialized] and [XmlIgnoreAttribute] is live state, such as textures,
 * physics bodies, joints, shadow hulls, lights, sounds, timers and references to other entities,
 * and is skipped by both serializers. Several saved fields have a live counterpart that holds a
 * reference instead, for example the integer waypoint IDs and the GameObject waypoint list. The
 * constructor fixes the entity type and layer.
 */
namespace Quasatia
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Demina;
    using ProjectMercury;
    using Quasatia.Physics.Common;
    using Quasatia.Physics.Dynamics;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Graphics;
    using Krypton;
    using TexturePolygonLib;
    using Krypton.Lights;
    using Quasatia.Physics.Dynamics.Joints;

    /// <summary>
    /// [Serializable] lets binary serialization handle the class, and binary serialization honors
    /// [NonSerialized]. XmlSerializer ignores [NonSerialized] and honors only [XmlIgnoreAttribute],
    /// so a live field must carry both attributes to be skipped by both serializers.
    /// </summary>
    [Serializable]
    public class GameObject : Entity
    {
        /// <summary>
        /// These public fields have no initializer. If XmlSerializer finds no element for one of
        /// them, it leaves the default: bools stay false, floats stay 0, and strings and lists stay
        /// null.
        /// </summary>
        public bool StartOnWall;
        public bool Respawn;
        public bool Reset;
        public string Classfile;
        public bool FlippedHorizontal;
        public bool FlipVertical;
        public string LightColor;
        public bool Locked;
        public bool Sealed;
        public bool Secret;
        public bool TriggerSealed;
        public float LightRange;
        public float Strength;

        /// <summary>
        /// The five waypoint lists store only int IDs. The GameObject references in WaypointList
        /// further down are not serialized, so after loading that list is null unless it is set
        /// again.
        /// </summary>
        public List<int> WaypointIDList;
        public List<int> WaypointIDList_jump;
        public List<int> WaypointIDList_sprint;
        public List<int> WaypointIDList_hang;
        public List<int> WaypointIDList_climb;

        public string Trigger;
        public string ToLevelname;
        public string Name;
        public string Key;
        public string DoorID;

        /// <summary>
        /// XmlSerializer calls the public constructor, which runs these initializers. If the data
        /// has no element for them, they keep 1 and 0.4.
        /// </summary>
        public float AmbientZone_In = 1f;
        public float AmbientZone_Out = 0.4f;

        public List<string> ObjectsContained;
        public bool On;
        public bool On_EditorSet;
        public bool Projectile;
        public string SelectedRandomTexture;
        public float SpinRotation;
        public string TextureName;
        public bool UsedSaved;
        /// <summary>
        /// TransformWith stores int values and is saved. TransformWithIngame holds Entity
        /// references and is skipped, so only the ints survive serialization.
        /// </summary>
        public List<int> TransformWith;
        [NonSerialized]
        [XmlIgnoreAttribute]
        public List<Entity> TransformWithIngame;
        public bool OnGroundOnly;
        public bool IntoWater;
        public bool WallJump;
        public bool ClimbNeeded;
        public bool AutoJump;
        public bool Scared;
        public bool OnCeilingOnly;
        public bool NoWandering;
        public bool BesideDoor;

        /// <summary>
        /// From here on, binary deserialization runs no constructor, so these fields come back as
        /// default values. XmlSerializer does run the constructor, so they hold their initializers
        /// instead.
        /// </summary>
        [NonSerialized]
        [XmlIgnoreAttribute]
        public bool Clientside;

        /// <summary>
        /// Only the DoorID string above is saved. This GameObject reference is null after loading
        /// until code assigns it.
        /// </summary>
        [NonSerialized]
        [XmlIgnoreAttribute]
        public GameObject Door;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public bool UnSealedOpen;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public float HealthAmount;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public double NoPickUpTime;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public string AttachedTo;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public Body AttachedToBody;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public Vector2 AttachedToPosition;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public float AttachedToRotation;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public float AttachedToOriginalRotation;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public bool AttachedToFacingLeft;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public double AttachedToTime;
        [NonSerialized]
        [XmlIgnoreAttribute]
        public Light2D LightInfo;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public List<Entity> SpawnedEntities;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public GameObject RandomSpawnedPickup;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public GameObject RandomSpawnedPickupOwner;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public double RandomSpawnedPickupNextSpawn;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public List<GameObject> WaypointList;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public GameObject CurrentWaypoint;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public GameObject GoalWaypoint;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public Character LastAttacker;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public bool Ghost;

        /// <summary>
        /// Because this is a HashSet, adding the same Character twice stores it once.
        /// </summary>
        [NonSerialized]
        [XmlIgnoreAttribute]
        public HashSet<Character> Projectile_HitList;

        /// <summary>
        /// The class reference is not saved. Only the Classfile string is saved.
        /// </summary>
        [NonSerialized]
        [XmlIgnoreAttribute]
        public GameObjectClass Class;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public Texture2D Texture;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public string BrokenObjectTexturePath;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public Texture2D BrokenObjectTexture;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public Texture2D CollisionTexture;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public Texture2D AttachedTexture;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public Texture2D ProjectileTexture;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public Texture2D CenterTexture;

        /// <summary>
        /// Up has no ignore attributes, unlike the fields around it, so it is saved and loaded with
        /// the persisted data.
        /// </summary>
        public bool Up;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public double NextSparkle;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public double NextCollisionParticleTrigger;
        
        /// <summary>
        /// Vector2.Zero is already the default value of a Vector2 field, so this initializer
        /// changes nothing.
        /// </summary>
        [NonSerialized]
        [XmlIgnoreAttribute]
        public Vector2 LastParticlePosition = Vector2.Zero;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public Vector2 Origin;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public bool Broken;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public BreakableBody BreakableBody;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public List<Body> BrokenBodies;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public TexturePolygon TexturePolygon;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public double NoBreakUntilAfter;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public Joint GrapplingArrowJoint;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public WeldJoint WeldJoint;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public List<Vertices> VertexArray;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public List<ShadowHull> Hulls;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public Entity LastObjectDirectHit;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public double OnFireTime;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public double RemoveTime;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public double OnTime;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public double NextTrigger;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public Entity InUseBy;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public bool Used;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public bool BrokenFading;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public bool BrokenExplode;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public double RespawnTime;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public double LastInteract;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public Character OnBed;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public int ProjectileTarget;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public double LastNetUpdate;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public Cue ProjectileSound;

        [NonSerialized]
        [XmlIgnoreAttribute]
        public bool HasThrowLoop;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor, so each object it creates
        /// starts with type OBJECT and layer GAME. Values read afterward from the data can still
        /// overwrite the inherited members.
        /// </summary>
        public GameObject()
        {
            Type = EntityType.OBJECT;
            Layer = Layer.GAME;
        }
    }
}
