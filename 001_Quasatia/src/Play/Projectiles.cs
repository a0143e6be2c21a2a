/*
 * Runs the per-frame behaviour and teardown of thrown weapons and projectiles, and handles the
 * break of the weld joint that pins a projectile to what it hit. The projectile is always
 * joint.BodyA's UserData and the struck entity is BodyB's. ProjectileUpdate sets the joint's
 * breakpoint once a stuck projectile slows down, and WeldJoint_Broke then clears
 * projectile.WeldJoint. ProjectileUpdate also pulls returning weapons back to their owner and
 * emits trail particles at fixed spacing. ProjectileDie removes any remaining joint from the world
 * before it removes the entity.
 */
namespace Quasatia.Play
{
    using Quasatia.Physics.Dynamics;
    using Quasatia.Physics.Dynamics.Joints;
    using Microsoft.Xna.Framework;
    using ProjectMercury.Emitters;
    using System;

    internal class Projectiles
    {
        /// <summary>
        /// Picks the hit effect from the struck entity's type and sends it from the joint's world
        /// anchor on the projectile. Clearing WeldJoint at the end keeps ProjectileUpdate and
        /// ProjectileDie from touching a joint that has already broken.
        /// </summary>
        public static void WeldJoint_Broke(Joint joint, float force)
        {
            GameObject projectile = (GameObject) joint.BodyA.UserData;
            Entity entity = joint.BodyB.UserData;
            if (entity.Type == EntityType.CHARACTER)
            {
                Emitter emitter = Particles.playerhit_light["blood"];
                // The blood is pushed along the direction from the projectile's body to the
                // character, at magnitude 100. For example, a character 3 units right of the
                // projectile gives an impulse of (100, 0).
                emitter.ReleaseImpulse = Vector2.Normalize(entity.Body.Position - joint.BodyA.Position) * 100f;
                Particles.playerhit_light.Trigger(joint.WorldAnchorA, projectile.ID);
            }
            else
            {
                Particles.object_hit_small.Trigger(joint.WorldAnchorA, projectile.ID);
            }
            projectile.WeldJoint = null;
        }

        public static void ProjectileUpdate(Entity Ent)
        {
            Vector2 toOwner;
            Emitter erosEmitter;
            Emitter fireEmitter;
            Emitter ghostEmitter;
            Emitter spinEmitter;
            GameObject projectile = Ent as GameObject;
            if (projectile.Broken)
            {
                return;
            }
            float trailSpacing = 4f;
            // Grappling hooks are left out, so their joint keeps whatever breakpoint it already
            // has.
            if ((projectile.WeldJoint != null) && (!projectile.Class.GrapplingHook && projectile.WeldJoint.Active))
            {
                if (projectile.Body.LinearVelocity.Length() < 10f)
                {
                    // Once a stuck projectile has nearly stopped (speed under 10), the joint
                    // breaks when the force on it passes 500.
                    projectile.WeldJoint.Breakpoint = 500f;
                }
            }
            // The return pull applies only while the weapon has an owner, is no longer flagged as
            // in flight, and is less than 5 seconds past StartTime.
            if (projectile.Class.DisqusReturn && ((projectile.Owner != null) && (!projectile.Projectile && (projectile.StartTime > (Ent.Engine.Time - 5.0)))))
            {
                toOwner = Vector2.Normalize(projectile.Owner.Position - projectile.Position);
                // Normalizing a zero vector gives NaN, which happens when the weapon sits exactly
                // on the owner. Skipping the force keeps NaN out of the physics body.
                if (!float.IsNaN(toOwner.X))
                {
                    projectile.Body.ApplyForce(toOwner * 200f);
                }
                if (projectile.Body.LinearVelocity.Length() > 100f)
                {
                    // Caps the speed at 100 and keeps the direction. For example, a velocity of
                    // (300, 400) has length 500 and becomes (60, 80).
                    projectile.Body.LinearVelocity = 100f * Vector2.Normalize(projectile.Body.LinearVelocity);
                }
                // The weapon is picked up only within 5 units of the owner, and only when the
                // owner's current item is not already this weapon's class.
                if ((projectile.Owner.MainInventory.CurrentItem != projectile.Class) && (Vector2.Distance(projectile.Position, projectile.Owner.Position) < 5f))
                {
                    Items.WeaponPickup(projectile, projectile.Owner);
                }
            }
            if (projectile.Projectile)
            {
                // No trail is drawn for a slow projectile (speed 1 or less) or during its first
                // 0.05 seconds, so nothing is drawn at the spawn point.
                if ((projectile.Body.LinearVelocity.Length() > 1f) && (projectile.StartTime < (Ent.Engine.Time - 0.05f)))
                {
                    if (projectile.Class.ProjectileTrail == ProjectileTrail.GHOST)
                    {
                        // With a spacing of 0, a ghost trail emits on every update in which the
                        // projectile has moved at all.
                        trailSpacing = 0f;
                    }
                    if (Vector2.Distance(projectile.Body.Position, projectile.LastParticlePosition) > trailSpacing)
                    {
                        // The Eros and mind-control flags take priority over the ProjectileTrail
                        // setting. Each emitter is turned to the body's rotation before it is
                        // triggered.
                        if (projectile.Class.ErosArrow || projectile.Class.MindControl)
                        {
                            erosEmitter = Particles.weapontrail_eros["Basic Emitter"];
                            erosEmitter.ReleaseRotation = projectile.Body.Rotation;
                            Particles.weapontrail_eros.Trigger(Ent.Position, Ent.ID);
                        }
                        else if (projectile.Class.ProjectileTrail == ProjectileTrail.FIRE)
                        {
                            fireEmitter = Particles.weapontrail["Basic Emitter"];
                            fireEmitter.ReleaseRotation = projectile.Body.Rotation;
                            Particles.weapontrail.Trigger(Ent.Position, Ent.ID);
                        }
                        else if (projectile.Class.ProjectileTrail == ProjectileTrail.GHOST)
                        {
                            ghostEmitter = Particles.weapontrail_ghostsmoke["Basic Emitter"];
                            ghostEmitter.ReleaseRotation = projectile.Body.Rotation;
                            Particles.weapontrail_ghostsmoke.Trigger(Ent.Position, Ent.ID);
                        }
                        else if (projectile.Class.ProjectileTrail == ProjectileTrail.SPIN)
                        {
                            spinEmitter = Particles.throw_spin_trail["Basic Emitter"];
                            spinEmitter.ReleaseRotation = projectile.Body.Rotation;
                            Particles.throw_spin_trail.Trigger(Ent.Position, Ent.ID);
                        }
                        else if (projectile.Class.ProjectileTrail == ProjectileTrail.DOT)
                        {
                            Particles.weapontrail2.Trigger(Ent.Position, Ent.ID);
                        }
                        // The position is recorded whenever the spacing is exceeded, even when no
                        // trail type matched.
                        projectile.LastParticlePosition = projectile.Body.Position;
                    }
                }
            }
        }

        public static void ProjectileDie(Entity Ent)
        {
            // The weld joint has to leave the physics world first, so that no joint is left
            // pointing at the body of the removed entity.
            GameObject gameObject = (GameObject) Ent;
            if (gameObject.WeldJoint != null)
            {
                Ent.Engine.World.RemoveJoint(gameObject.WeldJoint);
            }
            Ent.Engine.RemoveEntity(Ent);
        }
    }
}
