/*
 * Drives scripted behaviour for three levels that share the Athena section, choosing a branch each
 * Update by Engine.Levelname. Each branch looks up entities by tag or ID and changes them
 * directly. The deception level manages mover sounds, returns the player to the nearest waypoint
 * after a fall and reopens sensor doors once their guards die. The warfare level opens a spawn
 * door and shows a hint. The Athena level runs spinners from a world trigger and moves three doors
 * according to where the Athena character stands, using the shared rule in AthenaDoorLogic.
 */
using System;
using Microsoft.Xna.Framework;

namespace Quasatia.Play
{
    [Serializable]
    public class Athena : LevelScript
    {
        /// <summary>
        /// Marks that the bone-dust hint has been shown; cleared on any frame where the player has
        /// followers or "SpawnedGuy" is not triggered.
        /// </summary>
        bool Alerted = false;
        /// <summary>
        /// Stays zero until a waypoint is first recorded; the deception level moves the fallen
        /// player here.
        /// </summary>
        public Vector2 LastOngroundWaypointPosition;

        public Athena()
            : base()
        {
            this.Section = "Athena";
        }

        /// <summary>
        /// A sealed door is skipped entirely. While the character is right of the door and the door
        /// body's Y is at least its start Y minus 4, Interact is called on it every Update.
        /// Otherwise a force of mass × 200 pushes the body toward +Y. When it reaches its start Y,
        /// the invisible wall is removed, the sound plays, and the door is sealed and made static,
        /// so this happens once.
        /// </summary>
        public void AthenaDoorLogic(Character Athena, GameObject Door)
        {

            if (!Door.Sealed)
            {

                if (Athena.Position.X > Door.Position.X)
                {
                    if (Door.Body.Position.Y >= Door.StartPosition.Y - 4)
                    {
                        Door.Interact(Door, null, null, true);
                    }
                }
                else
                {
                    Door.Body.ApplyForce(new Vector2(0, Door.Body.Mass * 200));
                    if (Door.Body.Position.Y >= Door.StartPosition.Y)
                    {
                        if (!Door.Sealed && Door.Engine.EntityByTagOrID("inviswall") != null)
                        {
                            Door.Engine.RemoveEntity(Door.Engine.EntityByTagOrID("inviswall"));
                        }

                        Door.Engine.PlaySound("FX_Door_OpenClose", Door);
                        Door.Sealed = true;
                        Door.Body.IsStatic = true;
                    }

                }
            }
        }


        public override void StartLevel(Engine Engine)
        {
            base.StartLevel(Engine);
        }

        public override void Update(Engine Engine)
        {
            if (Engine.Levelname == "Athena-deception")
            {
                foreach (GameObject go in Engine.GameObjectsList)
                {
                    if (go.Class.Type == GameObjectType.MOVER)
                    {
                        // The looping cue is created once per mover; later frames only refresh its
                        // 3D position against the listener.
                        if (go.Sound == null)
                        {
                            go.Sound = Engine.ScreenManager.SoundBank.GetCue("FX_Loop_MovingPlatform");
                            go.Sound.Apply3D(Engine.listener, go.Emitter);
                            go.Sound.Play();
                        }
                        else
                        {
                            go.Sound.Apply3D(Engine.listener, go.Emitter);
                        }
                    }
                }

                if (Engine.Player.LastOnground)
                {
                    // Strict less-than keeps the first of equally near waypoints, and the choice
                    // is refreshed only while the player was last on ground.
                    float prev = float.MaxValue;
                    foreach (GameObject go in Engine.WaypointList)
                    {
                        if (Vector2.Distance(go.Position, Engine.Player.Body.Position) < prev)
                        {
                            this.LastOngroundWaypointPosition = go.Position;
                            prev = Vector2.Distance(go.Position, Engine.Player.Body.Position);
                        }
                    }
                }

                // Any Y greater than -110 counts as a fall; velocity is zeroed along with the move
                // so the player arrives at the waypoint at rest.
                if (Engine.Player.Body.Position.Y > -110)
                {
                    Engine.Player.Body.LinearVelocity = new Vector2(0, 0);
                    Engine.Player.Body.Position = this.LastOngroundWaypointPosition;
                }

                Entity sen1c = Engine.EntityByTagOrID("sen1c");
                Entity sen2c = Engine.EntityByTagOrID("sen2c");
                Entity sen3c = Engine.EntityByTagOrID("sen3c");

                // Unsealing before Interact makes the reopen happen once, while the matching senm
                // object is switched off on every frame after the guard dies.
                if (sen1c != null && (sen1c as Character).State == CharacterState.DEAD)
                {
                    GameObject go = Engine.EntityByTagOrID("sen1") as GameObject;

                    if (go.Sealed)
                    {
                        go.Sealed = false;

                        go.Interact(go, null, null, true);
                    }
                    (Engine.EntityByTagOrID("senm1") as GameObject).On = false;

                }

                if (sen2c != null && (sen2c as Character).State == CharacterState.DEAD)
                {
                    GameObject go = Engine.EntityByTagOrID("sen2") as GameObject;

                    if (go.Sealed)
                    {
                        go.Sealed = false;
                        go.Interact(go, null, null, true);
                    }
                    (Engine.EntityByTagOrID("senm2") as GameObject).On = false;
                }

                if (sen3c != null && (sen3c as Character).State == CharacterState.DEAD)
                {
                    GameObject go = Engine.EntityByTagOrID("sen3") as GameObject;

                    if (go.Sealed)
                    {
                        go.Sealed = false;
                        go.Interact(go, null, null, true);
                    }
                    (Engine.EntityByTagOrID("senm3") as GameObject).On = false;
                }

            }
            else if (Engine.Levelname == "Athena-warfare")
            {
                GameObject door = (Engine.EntityByTagOrID("SpawnDoor") as GameObject);

                // The Sealed check limits the door opening to the first frame on which the player
                // has followers.
                if (door.Sealed && Engine.Player.Followers.Count > 0)
                {
                    door.Sealed = false;
                    (Engine.EntityByTagOrID("SpawnDoor") as GameObject).Interact(
                    (Engine.EntityByTagOrID("SpawnDoor") as GameObject), null, null, true);
                }

                if (!Engine.IsTriggered("Athena-complete"))
                {

                    if (!Engine.IsTriggered("SpawnedGuy"))
                    {
                        Alerted = false;
                    }

                    if (Engine.Player.Followers.Count > 0)
                    {
                        Alerted = false;
                    }

                    // MapTime above 6 keeps the hint from appearing at the very start; the return
                    // ends this Update once it is shown.
                    if (!Alerted && Engine.StartedGame && Engine.MapTime > 6 && Engine.Player.Followers.Count == 0
                         && Engine.IsTriggered("warfare-started"))
                    {
                        Engine.AddConsoleText("Use bone dust to spawn soldiers", true, ConsoleTextType.ObjectiveText);
                        Alerted = true;
                        return;
                    }




                }

            }
            else if (Engine.Levelname == "Athena")
            {
                Character Athena = Engine.EntityByTagOrID("athena") as Character;

                GameObject d1 = Engine.EntityByTagOrID("d1") as GameObject;
                GameObject d2 = Engine.EntityByTagOrID("d2") as GameObject;
                GameObject d3 = Engine.EntityByTagOrID("d3") as GameObject;

                GameObject spin1 = Engine.EntityByTagOrID("spin1") as GameObject;
                GameObject spin2 = Engine.EntityByTagOrID("spin2") as GameObject;
                GameObject spin3 = Engine.EntityByTagOrID("spin3") as GameObject;

                SoundEffectEnt spinsound = Engine.EntityByTagOrID("spinsound") as SoundEffectEnt;

                // Spinners and their sound follow the trigger every frame and are set before the
                // Athena null check, so they are handled even when she is absent.
                if (Engine.IsTriggered("obj-athena"))
                {
                    spin1.On = true;
                    spin2.On = true;
                    spin3.On = true;
                    spinsound.IngameVolume = 1;
                }
                else
                {
                    spinsound.IngameVolume = 0;
                    spin1.On = false;
                    spin2.On = false;
                    spin3.On = false;
                }

                if (Athena == null)
                {
                    return;
                }

                // Passing left of d3 raises the trigger once; the spinners, already set for this
                // frame, start on the next Update.
                if (Athena.Position.X < d3.Position.X)
                {
                    if (!Engine.IsTriggered("obj-athena"))
                    {

                        Engine.AddWorldTrigger("obj-athena");
                    }
                }


                // Each door is judged separately against Athena's X position.
                AthenaDoorLogic(Athena, d1);
                AthenaDoorLogic(Athena, d2);
                AthenaDoorLogic(Athena, d3);

            }


        }
    }
}
