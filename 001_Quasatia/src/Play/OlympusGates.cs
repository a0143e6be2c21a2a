/*
 * Level script for the "Olympus Gates" section. It seeds world triggers from the chosen start
 * point, and each frame it drives the gate fog (the "EndFire" object) and the "FireWall" body
 * according to which story-stage trigger is set. StartLevel adds triggers cumulatively, so a later
 * start point also carries every earlier act's triggers. Update first records the waypoint nearest
 * the grounded player. It then checks stage triggers from latest to earliest in one if/else chain,
 * so only the most advanced stage's branch runs. Gates_EnabledTime and Gates_Disabled persist
 * across frames to time the opening camera sweep.
 */
using System;
using Nuclex.Input;
using CommandConsole;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Particles;
using ProjectMercury;
using ProjectMercury.Renderers;
using ProjectMercury.Modifiers;
using ProjectMercury.Emitters;
using ProjectMercury.Controllers;
using ProjectMercury.Triggers;
using Quasatia;
using Classes;
using Scripting;

namespace Quasatia.Play
{
    [Serializable]
    public class OlympusGates : LevelScript
    {
        public OlympusGates()
        {
            Section = "Olympus Gates";
        }

        public override void StartLevel(Engine Engine)
        {
            // These are independent checks. Each later start point repeats the earlier acts'
            // triggers, and "start-End" also adds the thunderbolt weapon to the player's
            // inventory.
            if (Engine.StartpointTag == "start-Act1")
            {
                Engine.AddWorldTrigger("Act1-end");
            }
            if (Engine.StartpointTag == "start-Act2")
            {
                Engine.AddWorldTrigger("Act1-end");
                Engine.AddWorldTrigger("Act2-start");
                Engine.AddWorldTrigger("Act2-end");
            }
            if (Engine.StartpointTag == "start-End")
            {
                Engine.AddWorldTrigger("Act1-end");
                Engine.AddWorldTrigger("Act2-start");
                Engine.AddWorldTrigger("Act2-end");
                Engine.AddWorldTrigger("Act3-start");
                Engine.AddWorldTrigger("obj-end");
                Engine.AddWorldTrigger("ExitZeus");
                InventoryFunc.AddItem(Engine.Player, @"Weapons\thunderbolt");
            }
        }

        // Not-gameplay related:
        public Vector2 LastOngroundWaypointPosition;
        /// <summary>
        /// Absolute engine time at which the opening camera sweep ends; 0 means the sweep has not
        /// started yet.
        /// </summary>
        public double Gates_EnabledTime;
        /// <summary>
        /// Set when the sweep finishes, so the opening camera logic never takes over again for this
        /// script instance.
        /// </summary>
        public bool Gates_Disabled;
        public override void Update(Engine Engine)
        {
            // Runs only while the player was last on ground. LastDist starts at float.MaxValue so
            // the first waypoint always wins, and with an empty waypoint list the previous
            // position is kept.
            if (Engine.Player.LastOnground)
            {
                float LastDist = float.MaxValue;
                foreach (GameObject G in Engine.WaypointList)
                {
                    if (Vector2.Distance(G.Position, Engine.Player.Body.Position) < LastDist)
                    {
                        LastOngroundWaypointPosition = G.Position;
                        LastDist = Vector2.Distance(G.Position, Engine.Player.Body.Position);
                    }
                }
            }

            {
                // Zeus's Gates
                GameObject FogGate = (Engine.EntityByTagOrID("EndFire") as GameObject);
                // Both are switched off every frame, and each stage branch re-enables only what it
                // needs; without this reset, a state set by an earlier stage would linger.
                FogGate.On = false;
                GameObject FireWall = (Engine.EntityByTagOrID("FireWall") as GameObject);
                FireWall.Body.Enabled = false;
                // Branches go from latest stage to earliest, and because this is an else-if chain,
                // a set "ExitZeus" hides all earlier-stage logic.
                if (Engine.IsTriggered("ExitZeus"))
                {
                    FogGate.On = true;
                    FireWall.Body.Enabled = true;
                    // Within 200 units of the gate the game autosaves once; the "LastSave" trigger
                    // stops the save repeating on later frames.
                    if (Vector2.Distance(FogGate.Position, Engine.Player.Position) < 200 && !Engine.IsTriggered("LastSave"))
                    {
                        Engine.AddWorldTrigger("LastSave");
                        Engine.AutoSave();
                    }
                    // Within 4 units the map switches to "village-zeus". The "EndVillage" trigger
                    // makes sure Switchmap is called only once, and the long fade flag is set both
                    // before and after the call.
                    if (Vector2.Distance(FogGate.Position, Engine.Player.Position) < 4)
                    {
                        if (!Engine.IsTriggered("EndVillage"))
                        {
                            Engine.Player.Body.LinearVelocity = Vector2.Zero;
                            Engine.AddWorldTrigger("EndVillage");
                            Engine.GameScreenFadeLong = true;
                            Engine.Switchmap("village-zeus", "Start", true);
                            Engine.GameScreenFadeLong = true;
                        }
                    }
                }
                else if (Engine.IsTriggered("Act3-start"))
                {
                    // Unseals every entity tagged "Act3-start" on each frame of this stage.
                    foreach (GameObject G in Engine.EntityTagDict["Act3-start"])
                    {
                        G.Sealed = false;
                    }
                    if (!Engine.IsTriggered("ToZeus"))
                    {
                        Engine.AddWorldTrigger("ToZeus");
                    }
                    // The fog shows only during the first 3 seconds of map time, and only when the
                    // previous level was "village-act3".
                    if (Engine.MapTime < 3 && Engine.ScreenManager.LastLevel == "village-act3")
                    {
                        FogGate.On = true;
                    }
                }
                else if (Engine.IsTriggered("Act2-end"))
                {
                    FogGate.On = true;
                    FireWall.Body.Enabled = true;
                    // Once the act 2 exit has fired, velocity is zeroed every frame so the player
                    // stays put while the map switch proceeds.
                    if (Engine.IsTriggered("gates-act2-done"))
                    {
                        Engine.Player.Body.LinearVelocity = new Vector2(0, 0);
                    }
                    // This is the same 4-unit gate check as the final exit, but it is guarded by a
                    // level trigger rather than a world trigger and leads to "village-act3".
                    if (Vector2.Distance(FogGate.Position, Engine.Player.Position) < 4 && !Engine.IsTriggered("gates-act2-done"))
                    {
                        Engine.Player.Body.LinearVelocity = Vector2.Zero;
                        Engine.AddLevelTrigger("gates-act2-done");
                        Engine.GameScreenFadeLong = true;
                        Engine.Switchmap("village-act3", "Start", true);
                        Engine.GameScreenFadeLong = true;
                    }
                }
                else if (Engine.IsTriggered("Act2-start"))
                {
                    if (Engine.MapTime < 3 && Engine.ScreenManager.LastLevel == "village-act2")
                    {
                        FogGate.On = true;
                    }
                }
                else if (Engine.IsTriggered("Act1-end"))
                {
                    FogGate.On = true;
                    // The cutscene flag follows "ZeusLook", then is forced on while "ZeusTalk" is
                    // set and "ZeusAttack" is not.
                    if (Engine.IsTriggered("ZeusLook"))
                    {
                        Engine.Cutscene = true;
                    }
                    else
                    {
                        Engine.Cutscene = false;
                    }
                    if (Engine.IsTriggered("ZeusTalk") && !Engine.IsTriggered("ZeusAttack"))
                    {
                        Engine.Cutscene = true;
                    }
                    // After "ZeusHitPlayer" the camera snaps to the player, who becomes a prone
                    // sensor body, and slow motion is pushed 0.1 s past the current time every
                    // frame. Once the body's Y exceeds -70 the map switches to "village-act2" and
                    // the "ZeusAttack" level trigger is removed.
                    if (Engine.IsTriggered("ZeusHitPlayer"))
                    {
                        Engine.Camera._currentPosition = Engine.Player.Position;
                        Engine.Player.Body.IsSensor = true;
                        Engine.Player.ProneDirection = 1;
                        Engine.SlowmoEventTime = Engine.Time + 0.1f;
                        if (Engine.Player.Body.Position.Y > -70)
                        {
                            Engine.GameScreenFadeLong = true;
                            Engine.Switchmap("village-act2", "start", true);
                            Engine.RemoveLevelTrigger("ZeusAttack");
                            Engine.GameScreenFadeLong = true;
                        }
                    }
                }
                else
                {
                    // This is the first stage, before "Act1-end". The fog shows for 3 seconds
                    // after arriving from "village-act1".
                    if (Engine.MapTime < 3 && Engine.ScreenManager.LastLevel == "village-act1")
                    {
                        FogGate.On = true;
                    }
                    if (Engine.IsTriggered("BeginWalk"))
                    {
                        if (!Gates_Disabled)
                        {
                            // Example: "BeginWalk" first seen at Time 100 gives an end of 114. The
                            // camera tracks "Camera" until Time 109, switches to "Camera2" once
                            // fewer than 5 seconds remain, and at 114 the cutscene ends and the
                            // sweep is disabled.
                            if (Gates_EnabledTime == 0)
                            {
                                Gates_EnabledTime = Engine.Time + 14;
                            }
                            if (Gates_EnabledTime > Engine.Time)
                            {
                                Engine.Camera.Speed = 12;
                                if (Gates_EnabledTime < Engine.Time + 5)
                                {
                                    Engine.Camera.TrackingPosition = Engine.EntityByTagOrID("Camera2").Position;
                                }
                                else
                                {
                                    Engine.Camera.TrackingPosition = Engine.EntityByTagOrID("Camera").Position;
                                }
                                Engine.Camera.TargetZoom = 0.6f * Engine.ScreenManager.ScreenScale;
                                Engine.Cutscene = true;
                                // View distance scales inversely with the camera's current zoom.
                                Engine.ScreenManager.ViewDistance = 50f / Engine.Camera.Zoom;
                            }
                            else
                            {
                                Engine.Cutscene = false;
                                Gates_Disabled = true;
                            }
                        }
                    }
                }
            }
        }
    }
}
