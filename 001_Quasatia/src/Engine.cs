using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Quasatia.Physics;
using Quasatia.Physics.Dynamics;
using Quasatia.Physics.Input;
using Quasatia.Physics.Collision;
using Quasatia.Physics.Common;

using ProjectMercury;
using ProjectMercury.Emitters;
using ProjectMercury.Modifiers;
using ProjectMercury.Renderers;

using Nuclex.Input;

using Lidgren.Network;


namespace Quasatia
{
    public partial class Engine : GameScreen
    {
        private sealed partial class SightRay
        {
            #region Ray callback

            public float RayCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction)
            {
                // && binds tighter than ||, so each side checks its own nulls.
                if (self != null && self.FixtureList.Contains(fixture) || target != null && target.FixtureList != null && target.FixtureList.Contains(fixture)) //the raycast ignores the source and target fixture lists
                {
                    return 1;
                }

                Entity ent = fixture.Body.UserData; //the entity that the fixture belongs to
                // Whether this fixture blocks; a block found at another fixture stays.
                bool blocks = false;

                if (ent.Type is EntityType.BRUSH) //blocks
                {
                    Brush brush = ent as Brush;

                    if (!brush.OneSided && brush.Solid) //only two-sided & solid brushes can block light
                    {
                        blocks = true; //light reached a two-sided solid brush; noone can see through wall
                    }
                }

                else if (ent.Type is EntityType.OBJECT) //objects
                {
                    GameObject obj = ent as GameObject;

                    if (obj.Class.Type is GameObjectType.DOOR)
                    {
                        if (!obj.Sealed)
                        {
                            // For example, with StartPosition.Y 200 and Height 64, only hits with
                            // Y above 168 block.
                            if (!IgnoreDoor && point.Y > (obj.StartPosition.Y - obj.Height / 2f)) //doors block vision depending of the spot on their surface that the ray reached
                            {
                                blocks = true;
                            }

                            // Recorded for any unsealed door that is hit, even when IgnoreDoor is
                            // set or the hit point does not block.
                            if (self != null && self.UserData.Type is EntityType.CHARACTER)
                            {
                                (self.UserData as Character).FocusBlocked_door = (GameObject)fixture.Body.UserData; //the focusing character discovered a closed door
                            }
                        }
                        
                        else
                        {
                            blocks = true; //sealed doors are always opaque
                        }
                    }

                    else if (obj.Class.Type is GameObjectType.DESTROYABLE && !obj.Class.TopOnly)
                    {
                        if (!obj.Broken)
                        {
                            blocks = true;
                        }
                    }

                    else if (obj.Class.Type is GameObjectType.BOAT && obj.Layer != Layer.GAME)
                    {
                        blocks = true; //boats block vision

                        if (self != null && self.UserData.Type is EntityType.CHARACTER && (self.UserData as Character).Class.IgnoreBoatCollision) //characters that ignore boat collision see through the boat
                        {
                            blocks = false;
                        }
                    }

                    else if (self != null && self.UserData.Type is EntityType.CHARACTER)
                    {
                        (self.UserData as Character).FocusBlocked_objects = true; //the focusing character discovered a blocking object
                    }
                }

                // Only a fixture that blocks moves Sight and clips the ray.
                if (blocks)
                {
                    Blocked = true;
                    Sight = point; //the ray was blocked and this is the location of the block
                    
                    hits++;
                    // Returning the fraction clips the ray at this point, so only closer fixtures
                    // are reported after this one.
                    return fraction; //truncated ray
                }

                // Returning 1 leaves the ray at full length, so the cast keeps looking past this
                // fixture.
                return 1;
            }

            #endregion
        }
    }
}
