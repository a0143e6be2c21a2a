// Stand-in for the game's modified Farseer physics engine (Quasatia.Physics). Compiled into the
// game itself, since this fork types Body.UserData as the game's Entity. Plain: bodies keep their
// state, forces change velocity, the world moves dynamic bodies by their velocity (scaled by
// SlowMo) and RayCast reports the fixtures a segment crosses. There is no collision response, so
// Gravity is held but not applied.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Quasatia.Physics.Dynamics.Joints;

namespace Quasatia.Physics
{
    public enum DebugViewFlags
    {
        Slowmo = 1,
        SuperSlowmo = 2,
    }
}

namespace Quasatia.Physics.Common
{
    public class Vertices : List<Vector2>
    {
    }
}

namespace Quasatia.Physics.Dynamics
{
    public enum BodyType
    {
        Static,
        Kinematic,
        Dynamic,
    }

    public delegate float RayCastCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction);

    public class World
    {
        public Vector2 Gravity;
        public float SlowMo = 1f;
        public List<Body> BodyList = new List<Body>();
        public List<Joint> JointList = new List<Joint>();
        /// <summary>
        /// Raised with the joint and the force that broke it.
        /// </summary>
        public event Action<Joint, float> JointBroken;

        public World(Vector2 gravity)
        {
            Gravity = gravity;
        }

        public void AddBody(Body body)
        {
            body.World = this;
            BodyList.Add(body);
        }

        public void RemoveBody(Body body)
        {
            BodyList.Remove(body);
        }

        public void AddJoint(Joint joint)
        {
            JointList.Add(joint);
        }

        public void RemoveJoint(Joint joint)
        {
            JointList.Remove(joint);
        }

        /// <summary>
        /// Moves the dynamic bodies; a joint whose bodies pull apart with more force than its
        /// Breakpoint breaks.
        /// </summary>
        public void Step(float dt)
        {
            foreach (Body body in BodyList.ToArray())
            {
                if (body.Enabled && body.BodyType != BodyType.Static)
                    body.Position += body.LinearVelocity * dt * SlowMo;
            }
            foreach (Joint joint in JointList.ToArray())
            {
                float force = (joint.BodyB.LinearVelocity - joint.BodyA.LinearVelocity).Length() * joint.BodyB.Mass * 60f;
                if (!joint.Enabled || force <= joint.Breakpoint)
                    continue;
                joint.Enabled = false;
                JointList.Remove(joint);
                if (JointBroken != null)
                    JointBroken(joint, force);
            }
        }

        /// <summary>
        /// Reports each fixture whose box the segment crosses, nearest first; the callback's
        /// answer clips the segment (0 stops, 1 goes on, a fraction clips).
        /// </summary>
        public void RayCast(RayCastCallback callback, Vector2 point1, Vector2 point2)
        {
            List<KeyValuePair<float, Fixture>> hits = new List<KeyValuePair<float, Fixture>>();
            Ray ray = new Ray(new Vector3(point1, 0), new Vector3(point2 - point1, 0));
            foreach (Body body in BodyList)
            {
                if (!body.Enabled)
                    continue;
                foreach (Fixture fixture in body.FixtureList)
                {
                    Vector2 min = body.Position - fixture.HalfSize, max = body.Position + fixture.HalfSize;
                    float? at = ray.Intersects(new BoundingBox(new Vector3(min, -1), new Vector3(max, 1)));
                    if (at.HasValue && at.Value <= 1f)
                        hits.Add(new KeyValuePair<float, Fixture>(at.Value, fixture));
                }
            }
            hits.Sort((a, b) => a.Key.CompareTo(b.Key));
            float maxFraction = 1f;
            foreach (KeyValuePair<float, Fixture> hit in hits)
            {
                if (hit.Key > maxFraction)
                    break;
                Vector2 point = point1 + (point2 - point1) * hit.Key;
                float answer = callback(hit.Value, point, Vector2.Normalize(point1 - point2), hit.Key);
                if (answer == 0)
                    return;
                if (answer < maxFraction)
                    maxFraction = answer;
            }
        }
    }

    public class Body
    {
        public World World;
        public Vector2 Position;
        public Vector2 LinearVelocity;
        public float Mass = 1f;
        public float Rotation;
        public Entity UserData;
        public Joint UserData_joint;
        public Vector2 Death_Position;
        public float Death_Rotation;
        public List<Fixture> FixtureList = new List<Fixture>();
        public BodyType BodyType;
        public bool Enabled = true;

        public bool IsStatic
        {
            get { return BodyType == BodyType.Static; }
            set { BodyType = value ? BodyType.Static : BodyType.Dynamic; }
        }

        public bool IsSensor
        {
            get { return FixtureList.Exists(f => f.IsSensor); }
            set { FixtureList.ForEach(f => f.IsSensor = value); }
        }

        public Body(World world)
        {
            world.AddBody(this);
        }

        /// <summary>
        /// A force changes velocity by force / mass over one 60th of a second.
        /// </summary>
        public void ApplyForce(Vector2 force)
        {
            if (BodyType == BodyType.Dynamic && Mass > 0)
                LinearVelocity += force / Mass / 60f;
        }
    }

    public class Fixture
    {
        public Body Body;
        public Vector2 HalfSize;
        public bool IsSensor;

        /// <summary>
        /// A box of the given size around its body's position.
        /// </summary>
        public Fixture(Body body, float width, float height)
        {
            Body = body;
            HalfSize = new Vector2(width, height) / 2f;
            body.FixtureList.Add(this);
        }
    }

    public class BreakableBody
    {
    }
}

namespace Quasatia.Physics.Dynamics.Joints
{
    public class Joint
    {
        public Body BodyA;
        public Body BodyB;
        public Vector2 WorldAnchorA;
        public Vector2 WorldAnchorB;
        public float Breakpoint = float.MaxValue;
        public bool Active = true;
        public bool Enabled = true;
    }

    public class WeldJoint : Joint
    {
    }
}

namespace Quasatia.Physics.Input
{
}

namespace Quasatia.Physics.Collision
{
}
