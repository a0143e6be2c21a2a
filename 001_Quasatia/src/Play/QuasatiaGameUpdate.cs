/*
 * Runs one frame of the game screen's logic in a fixed order. Focus state, autosave, alerts,
 * drunken sway and the fade between levels come first, and a finished fade-out switches the level
 * and ends the frame early. Then come the minimap trail, camera targeting, audio listener, delayed
 * events and the world's slow motion with matching audio pitch, followed by HUD fades. After
 * base.Update, which is skipped for nothing but is followed by an early return if the screen is
 * exiting, it handles the cursor offset, item buying, object dialogs, attackers, co-op joining and
 * leaving, zone checks, consumable counts and the end-of-match menu. Most steps read and write
 * shared instance fields such as Player, Camera, LocalPlayers and the ScreenManager's effects and
 * audio engine.
 */
namespace Quasatia.Play
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using Quasatia;
    using Quasatia.DialogPipeline;
    using Quasatia.Library;
    using Quasatia.Network;
    using Quasatia.Physics;
    using Quasatia.Properties;
    using DialoguePipeline;
    using Krypton.Processing;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Nuclex.Input.Devices;
    using ProjectMercury;
    using ProjectMercury.Emitters;
    using ProjectMercury.Modifiers;
    using ProjectMercury.Renderers;
    using Quasatia.Network.Data.Character;
    using Microsoft.Xna.Framework.Video;
    using Quasatia.Network.Data.Weapon;

    public partial class QuasatiaGame : Engine
    {
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Stored before any early return, so the field holds this frame's focus even when the
            // rest of the update is skipped.
            this.otherScreenHasFocus = otherScreenHasFocus;
            // This only releases the cursor lock; nothing in this method locks it again.
            if (otherScreenHasFocus && input != null)
            {
                input.LockCursor = false;
            }

            // While a level switch is in progress, or when an offline game (neither host nor
            // client) sits behind another screen, only the base update runs. Networked games keep
            // simulating while covered.
            if (IsSwitchingLevel || (!isHost && !isClient && otherScreenHasFocus))
            {
                base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                return;
            }

            // autosave once when starting game
            if (!IsNewGame && this.SavedGame != null && this.SavedGame.TotalGameTime == TotalGameTime)
            {
                // A loaded save whose TotalGameTime still equals the current total counts as
                // already autosaved, so AutoSave is not called straight after loading.
                AutoSaved = true;
            }
            else if (CurrentSinglePlayerMap != null && CurrentSinglePlayerMap.NoAutoSaveAtStart)
            {
                // Maps flagged NoAutoSaveAtStart suppress the start autosave in the same way.
                AutoSaved = true;
            }
            // The single & evaluates both operands but gives the same result as &&. Nothing in
            // this method sets AutoSaved after AutoSave returns.
            if (this.QuasatiaNetworkMode != QuasatiaType.ONLINE && MapTime > 1 & !AutoSaved)
            {
                AutoSave();
            }

            // Walks backwards from Count down to 1 so that removing an entry never shifts one that
            // is still unvisited. An alert expires once its Time is below RealTime, not game Time.
            for (int i = WeaponAlerts.Count; i > 0; i--)
            {
                if (WeaponAlerts[i - 1].Time < RealTime)
                {
                    WeaponAlerts.Remove(WeaponAlerts[i - 1]);
                }
            }

            // DrunkenLerp decays by 0.001 per frame while positive and can end just below zero,
            // for example 0.0005 becomes -0.0005. Drunken then closes 10% of its gap to
            // DrunkenLerp each frame: from 0 toward 0.5, the first frame gives 0.05.
            if (DrunkenLerp > 0)
            {
                DrunkenLerp -= 0.001f;
            }
            Drunken = MathHelper.Lerp(Drunken, DrunkenLerp, 0.1f);
            // Both axes get the same sin(Time) * Drunken, so the screen sways along a diagonal.
            // The blur's dizziness follows Drunken and drops to 0 once Drunken is not positive.
            if (Drunken > 0)
            {
                ScreenOffset.X += (float)Math.Sin(Time) * Drunken;
                ScreenOffset.Y += (float)Math.Sin(Time) * Drunken;
                _screenManager.ScreenEffects.Blur.dizziness = Drunken;
            }
            else
            {
                _screenManager.ScreenEffects.Blur.dizziness = 0;
            }

            // END

            // transitioning between levels
            if (GameScreenFade)
            {
                // The fade-out lowers the transition by 0.005 per frame in long mode (200 frames
                // from 1 to 0) or by 0.02 otherwise (50 frames).
                if (GameScreenFadeLong)
                {
                    GameScreenFadeTransition -= 0.005f;
                }
                else
                {
                    GameScreenFadeTransition -= 0.02f;
                }
            }
            else if (GameScreenFadeTransition < 1)
            {
                // The fade-in always rises by 0.005 per frame. Minimap mode is switched off once
                // the transition reaches 1.
                GameScreenFadeTransition += 0.005f;
                if (GameScreenFadeTransition >= 1 && Minimap.MinimapMode)
                {
                    Minimap.MinimapMode = false;
                }
            }
            else if (this.TransitionPosition < 1)
            {
                // The comparison is exact, so minimap mode is cleared only on frames where
                // TransitionPosition is exactly 0.
                if (this.TransitionPosition == 0)
                {
                    if (this.Minimap.MinimapMode)
                    {
                        this.Minimap.MinimapMode = false;
                    }
                }
            }
            // Once the fade-out reaches 0 the level is switched inside this frame. The exit event
            // is created before the worker starts, and SwitchLevel runs on this thread while the
            // worker runs. The event is then set and Join blocks until the worker returns, so the
            // worker has to finish once backgroundThreadExit is set or the frame never completes.
            // A switch that throws sets it too, and the event is released once the worker is done.
            if (GameScreenFade && GameScreenFadeTransition <= 0)
            {
                backgroundThread = new Thread(BackgroundLoaderWorkerThread);
                backgroundThread.IsBackground = true;
                backgroundThreadExit = new ManualResetEvent(false);

                backgroundThread.Start();

                try
                {
                    SwitchLevel();
                }
                finally
                {
                    backgroundThreadExit.Set();
                    backgroundThread.Join();
                    backgroundThreadExit.Dispose();
                }

                // The switching frame ends here, so camera, slow motion and HUD updates are
                // skipped for it.
                base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                return;
            }

            // END
            // minimap

            if (Player != null && Player.DivineRise == 0)
            {
                // Records a trail of discovered positions. The player's position is added only
                // when no stored point lies within 10 units, compared as squared distance against
                // 100. The scan is linear in the number of stored points. Nothing is recorded
                // during a divine rise.
                bool found = false;
                foreach (Vector2 foundpos in Minimap.FoundPositions)
                {
                    if (Vector2.DistanceSquared(Player.Position, foundpos) < 10 * 10)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    Minimap.FoundPositions.Add(Player.Position);
                    Minimap.NewFoundPosition = true;
                }
            }

            // END

            if ((ObserveMode) && !ObserveModeNoViewChange)
            {
                // In observe mode the view distance shrinks as zoom grows, for example zoom 2
                // gives 50 / 2 = 25.
                _screenManager.ViewDistance = 50f / Camera.Zoom;
            }

            // The real ScreenScale is saved, and with anti-aliasing it is forced to 1 for the
            // camera and aim block below. It is restored right after that block, and no return
            // lies in between.
            float screenscalefirst = _screenManager.ScreenScale;
            if (_screenManager.AntiAliasing)
            {
                _screenManager.ScreenScale = 1;
            }

            // A dead player in online Elimination skips aiming and camera steering. Only the audio
            // listener follows the camera.
            if (Player != null && this.QuasatiaNetworkMode == QuasatiaType.ONLINE && this.Gamemode == GamemodeOnline.Elimination && Player.State == CharacterState.DEAD)
            {
                listener.Position = new Vector3(ConvertUnits.ToDisplayUnits(this.Camera._currentPosition), 50);
            }
            // player aim control
            else if (Player != null && input != null && !ObserveMode)
            {
                // Mouse look-around takes the cursor's offset from the screen centre with Y
                // stretched by 1.77. Inside a circle of 300 * ScreenScale it gives nothing. Beyond
                // it, the excess is scaled by 1.9 and capped at length 900. Example with scale 1:
                // an offset of (400, 0) leaves (100, 0), which becomes (190, 0).
                if (ControlsFunc.IsDown(input, _screenManager.KeysBinds["Look Around"]))
                {
                    if (!input.GamepadMode)
                    {
                        LookAround = new Vector2(0, 0);

                        // 300 length circle left
                        float circlereach = 300 * _screenManager.ScreenScale;

                        Vector2 centricpos = input.Cursor - _screenManager.ScreenCenter;
                        centricpos = new Vector2(centricpos.X, centricpos.Y * 1.77f);
                        if (centricpos.Length() > circlereach)
                        {
                            LookAround = (centricpos - Vector2.Normalize(centricpos) * circlereach) * 1.9f;
                            if (LookAround.Length() > 900)
                            {
                                LookAround = Vector2.Normalize(LookAround) * 900;
                            }
                        }
                    }
                    else
                    {
                        // Gamepad look-around maps full right-stick deflection to 900. Y is
                        // negated because XNA reports stick-up as positive while screen Y grows
                        // downward.
                        LookAround = new Vector2(input.GamePadState.ThumbSticks.Right.X, -input.GamePadState.ThumbSticks.Right.Y) * 900;
                    }
                }
                else
                {
                    // When the key is released, LookAround loses 20% per frame and gains a lead
                    // from velocity: the mount's full velocity * 1.65 when riding, otherwise only
                    // horizontal velocity * 2. At a steady velocity it settles where L = 0.8L +
                    // 2v, so L = 10v. For example, 5 units/s settles at 50.
                    LookAround *= 0.8f;

                    if (Player.Riding != null)
                    {
                        LookAround += Player.Riding.Body.LinearVelocity * 1.65f;
                    }
                    else
                    {
                        LookAround += new Vector2(Player.Body.LinearVelocity.X * 2, 0);
                    }
                }
                // The long and white fade flags end once the player is no longer rising and the
                // game has started.
                if (Player.DivineRise == 0 && GameScreenFadeLong && StartedGame)
                {
                    GameScreenFadeLong = false;
                    GameScreenFadeWhite = false;
                }

                // Reset every frame. Only the cutscene and fast-fall branches below raise it to
                // 10.
                Camera.MaxFromTrackingPosition = 0;
                // Once no cutscene runs, the camera follows at its own speed again.
                if (!Cutscene)
                    Camera.Speed = Camera2D.DefaultSpeed;

                // The offset, including this frame's drunken sway, decays by 20% per frame. This
                // happens only while this aiming block runs.
                ScreenOffset *= 0.8f;

                // Camera targets are chosen in priority order: god death, divine rise, dialog,
                // cutscene, item selection, giant fight, then normal follow once
                // DelayCameraRealTime has passed. If none applies, TrackingPosition keeps its
                // previous value.
                if (GodDeath != null && (GodDeath.DeathAnimationTime > Time || GodDeath.Class.EndGiant))
                {
                    Camera.TrackingPosition = GodDeath.Position;
                    if (GodDeath.Class.Type == CharacterType.GIANT)
                    {
                        // For a giant, the camera follows the head bone instead of the body
                        // origin.
                        Camera.TrackingPosition = CFunc.GetBonePosition(GodDeath, "head", false);
                    }
                }
                else if (Player.DivineRise > 0)
                {
                    // DivineRise holds the rise's start time. After 0.5 s an upward force is
                    // applied every frame, and after 2 s the map switches to DivineRiseMap with
                    // its tag, unless the screen is exiting.
                    if (!string.IsNullOrEmpty(DivineRiseMap))
                    {
                        Camera.TargetZoom = _screenManager.ScreenScale * 1.2f;
                        if (Player.DivineRise < Time - .5f)
                            Player.Body.ApplyForce(new Vector2(0, -500));

                        if (Player.DivineRise < Time - 2)
                        {
                            if (!IsExiting)
                            {
                                GameScreenFadeLong = true;
                                // GameScreenFadeLong is set both before and after the call, so it
                                // is true once Switchmap returns.
                                Switchmap(DivineRiseMap, DivineRiseTag, true);
                                GameScreenFadeLong = true;
                            }
                        }
                        Camera.TrackingPosition = Player.Position;
                    }
                    else if (Levelname == "Agora-gate" && IsTriggered("Act2PlayerRise") && !IsTriggered("Act2"))
                    {
                        Camera.TargetZoom = _screenManager.ScreenScale * 1.2f;
                        if (Player.DivineRise < Time - .5f)
                            Player.Body.ApplyForce(new Vector2(0, -500));

                        if (Player.DivineRise < Time - 5)
                        {
                            if (!IsExiting)
                            {
                                GameScreenFadeLong = true;
                                Switchmap("village-act3", "Start", true);
                                GameScreenFadeLong = true;
                            }
                        }
                        Camera.TrackingPosition = Player.Position;
                    }
                    else if (Levelname == "village-act1")
                    {
                        Camera.TargetZoom = _screenManager.ScreenScale * 1.2f;
                        if (Player.DivineRise < Time - .5f)
                            Player.Body.ApplyForce(new Vector2(0, -500));

                        if (Player.DivineRise < Time - 5)
                        {
                            if (!IsExiting)
                            {
                                // In demo mode the screen exits over a 5 s transition instead of
                                // loading the next map.
                                if (_screenManager.GameConfig.DemoMode)
                                {
                                    TransitionOffTime = TimeSpan.FromSeconds(5.0);
                                    ExitScreen();
                                }
                                else
                                {
                                    // Outside demo mode the tutorial is marked completed and the
                                    // game moves to Agora-gate. The achievement trigger is added
                                    // only once.
                                    ScreenManager.GameConfig.TutorialCompleted = true;
                                    GameScreenFadeLong = true;
                                    Switchmap("Agora-gate", "Start", true);
                                    GameScreenFadeLong = true;

                                    if (!IsTriggered("achi-Tutorial"))
                                    {
                                        AddWorldTrigger("achi-Tutorial");
                                    }

                                    // Tutorial key for Zeus fight
                                    if (Player.MainInventory.InventorySlotsDictionary.ContainsKey("Keys\\village-boat-captainkey"))
                                        InventoryFunc.RemoveItem(Player, Classes.GameObjectClasses["Keys\\village-boat-captainkey"]);
                                }
                            }

                        }
                        Camera.TrackingPosition = Player.Position;
                    }
                    else if (Levelname == "village-act2")
                    {
                        Camera.TargetZoom = _screenManager.ScreenScale * 1.2f;
                        if (Player.DivineRise < Time - .5f)
                            Player.Body.ApplyForce(new Vector2(0, -500));

                        if (Player.DivineRise < Time - 5)
                        {
                            if (!IsExiting)
                            {
                                GameScreenFadeLong = true;
                                Switchmap("Agora-gate", "Start", true);
                                GameScreenFadeLong = true;
                            }
                        }
                        Camera.TrackingPosition = Player.Position;
                    }
                    else
                    {
                        // Rises on any other map push harder (-800) and never switch maps from
                        // here.
                        Camera.TargetZoom = _screenManager.ScreenScale * 1.2f;
                        if (Player.DivineRise < Time - .5f)
                            Player.Body.ApplyForce(new Vector2(0, -800));
                        Camera.TrackingPosition = Player.Position;
                    }

                    // Glow particles are emitted at the player's position on every frame of the
                    // rise.
                    Particles.divine_glow.Trigger(Player.Position);
                }
                else if (Player.InDialog && LastDialogCutsceneChar != null)
                {
                    // In a dialog the camera sits a quarter of the speaker's height above its
                    // body, or 15% for giants. Giants zoom to 1x scale below AnimationScale 3 and
                    // to 0.9x otherwise.
                    Camera.TargetZoom = _screenManager.ScreenScale * 1.2f;
                    float dy = LastDialogCutsceneChar.Height * 0.25f;
                    if (LastDialogCutsceneChar.Class.Type == CharacterType.GIANT)
                    {
                        dy = LastDialogCutsceneChar.Height * 0.15f;
                        if (LastDialogCutsceneChar.AnimationScale < 3f)
                        {
                            Camera.TargetZoom = _screenManager.ScreenScale;
                        }
                        else
                        {
                            Camera.TargetZoom = _screenManager.ScreenScale * 0.9f;
                        }
                    }

                    // Without speaker focus, pos - (pos - entity) / 2 is the midpoint between
                    // speaker and dialog entity. For example, (10, 0) and (4, 0) give (7, 0)
                    // before the height offset.
                    if (LastDialogCutsceneChar.AI_DialogType != null && LastDialogCutsceneChar.AI_DialogType.FocusCameraOnSpeaker)
                        Camera.TrackingPosition = LastDialogCutsceneChar.Body.Position - new Vector2(0, dy);
                    else if(LastDialogCutsceneChar.DialogEntity != null)
                        Camera.TrackingPosition = LastDialogCutsceneChar.Body.Position - new Vector2(0, dy) - (LastDialogCutsceneChar.Body.Position - LastDialogCutsceneChar.DialogEntity.Position) / 2;
                    else
                        Camera.TrackingPosition = Player.Position;
                }
                else if (Cutscene)
                {
                    if (!Player.OnGroundAnimation)
                    {
                        // In the air during a cutscene the camera may drift up to 10 from its
                        // target.
                        Camera.MaxFromTrackingPosition = 10;
                    }
                    Camera.TargetZoom = _screenManager.ScreenScale * 1.2f;
                    Camera.TrackingPosition = Player.Body.Position - new Vector2(0, Player.Height / 4) + ConvertUnits.ToSimUnits(LookAround) + ScreenOffset;
                }
                else if (ItemSelect != null)
                {
                    Camera.TargetZoom = _screenManager.ScreenScale * 1.2f;
                    // The view is centred between the player, raised by a quarter of its height,
                    // and the selected item.
                    Camera.TrackingPosition = Player.Body.Position - new Vector2(0, Player.Height / 4) - (Player.Body.Position - ItemSelect.Position) / 2;
                }
                else if (Player.Class.EndGiant && IsTriggered("GiantFight") && CharacterByClassTag("ZeusGiant") != null)
                {
                    Camera.TargetZoom = _screenManager.ScreenScale * 0.9f;
                    var chr = CharacterByClassTag("ZeusGiant");
                    // The camera leans halfway toward the Zeus giant, capped at 20 units. A gap of
                    // 60 halves to 30 and is then clamped to 20.
                    Vector2 distfromchar = (Player.Body.Position - chr.Position) / 2;
                    if (distfromchar.Length() > 20)
                    {
                        distfromchar = Vector2.Normalize(distfromchar) * 20;
                    }
                    Camera.TrackingPosition = Player.Body.Position - distfromchar;
                }
                else if (DelayCameraRealTime <= RealTime)
                {
                    // Positive Y is downward, so falling faster than 70 allows a lag of 10.
                    if (Player.Body.LinearVelocity.Y > 70)
                    {
                        Camera.MaxFromTrackingPosition = 10;
                    }

                    // For those platformers: don't look around when standing or dying
                    if (Player.State == CharacterState.GROUND || Player.State == CharacterState.DEAD)
                    {
                        LookAround = Vector2.Zero;
                    }

                    // This mode reads LocalPlayers[0], so it needs at least one local player.
                    // Tracking uses the unstretched midpoint. Zoom uses the gap with Y weighted by
                    // 1.6, minus (length - 60) / 100, floored at 0.5, then multiplied by
                    // ScreenScale. For example, config zoom 1 with a gap of 110 gives 0.5.
                    if (LocalDMMode)
                    {
                        var playerpos = Player.Body.Position;
                        var playerdiff = LocalPlayers[0].Body.Position - playerpos;
                        Camera.TrackingPosition = playerpos + (playerdiff / 2) + ScreenOffset;
                        Camera.TargetZoom = _screenManager.GameConfig.Zoom;
                        Camera.Speed = 150;
                        Camera.TargetZoomSpeed = 0.6f;
                        playerdiff.Y *= 1.6f;
                        if (playerdiff.Length() > 60)
                        {
                            Camera.TargetZoom -= (playerdiff.Length() - 60) / 100;
                            if (Camera.TargetZoom < 0.5f)
                            {
                                Camera.TargetZoom = 0.5f;
                            }
                        }
                        Camera.TargetZoom *= _screenManager.ScreenScale;
                    }
                    else if (LocalPlayers.Count > 0 && LocalPlayers[0].State != CharacterState.DEAD)
                    {
                        // A living co-op partner pulls the camera 40% (1 / 2.5) of the way toward
                        // them.
                        var playerpos = Player.Body.Position - new Vector2(0, Player.Height / 4);
                        var playerdiff = (LocalPlayers[0].Body.Position - new Vector2(0, Player.Height / 4)) - playerpos;
                        Camera.TrackingPosition = playerpos + (playerdiff / 2.5f) + ScreenOffset;
                        Camera.TargetZoom = _screenManager.ScreenScale * _screenManager.GameConfig.Zoom;
                    }
                    else
                    {
                        if (Player.Class.Type == CharacterType.GIANT)
                        {
                            // Giants are tracked at their body origin without the quarter-height
                            // lift.
                            Camera.TrackingPosition = Player.Body.Position + ConvertUnits.ToSimUnits(LookAround) + ScreenOffset;
                        }
                        else
                        {
                            Camera.TrackingPosition = Player.Body.Position - new Vector2(0, Player.Height / 4) + ConvertUnits.ToSimUnits(LookAround) + ScreenOffset;
                        }
                        if (Player.State == CharacterState.DEAD)
                        {
                            Camera.TargetZoom = _screenManager.ScreenScale * 1.2f;
                        }
                        else
                        {
                            Camera.TargetZoom = _screenManager.ScreenScale * _screenManager.GameConfig.Zoom;
                        }
                    }

                    if (Player.State != CharacterState.DEAD)
                    {
                        // The camera-zone offset applies only while the player is alive.
                        Camera.TrackingPosition += CurrentCameraZoneOffset;
                    }
                }

                // Local Death -> game over
                if (!isHost && !isClient && !LocalDMMode && !DeadMenuShown && Player.DieTime > 0 && Player.DieTime < (Time - 1.4f))
                {
                    // An offline death quick-loads 1.4 s after DieTime. DeadMenuShown keeps this
                    // from repeating.
                    QuickLoad();
                    DeadMenuShown = true;
                }

                // During dialog the listener follows the camera, otherwise the player's body. Both
                // are converted to display units at depth 50.
                if (Player.InDialog)
                {
                    listener.Position = new Vector3(ConvertUnits.ToDisplayUnits(Camera._currentPosition), 50);
                }
                else
                {
                    listener.Position = new Vector3(ConvertUnits.ToDisplayUnits(Player.Body.Position), 50);
                }

                // The bloom lerp value steps with health: below 10 it is 0.005, below 20 it is
                // 0.01, below 30 it is 0.03, and otherwise 0.1. For example, health 15 gives 0.01.
                if (Player.Health < 10)
                {
                    _screenManager.ScreenEffects.Bloom.SettingsLerp = 0.005f;
                }
                else if (Player.Health < 20)
                {
                    _screenManager.ScreenEffects.Bloom.SettingsLerp = 0.01f;
                }
                else if (Player.Health < 30)
                {
                    _screenManager.ScreenEffects.Bloom.SettingsLerp = 0.03f;
                }
                else
                {
                    _screenManager.ScreenEffects.Bloom.SettingsLerp = 0.1f;
                }
            }

            // done aiming

            _screenManager.ScreenScale = screenscalefirst;

            // SLOOOOOW MO!

            // in water? slow down sound!
            if (Player != null && Player.InWater)
            {
                // Eases 10% per frame toward 96 in water and toward 0 out of it, so entering from
                // 0 first gives 9.6. The value is pushed to the audio engine each frame.
                InWaterSound = MathHelper.Lerp(InWaterSound, 96, 0.1f);
            }
            else
            {
                InWaterSound = MathHelper.Lerp(InWaterSound, 0, 0.1f);
            }
            _screenManager.AudEngine.SetGlobalVariable("InWater", InWaterSound);

            // delayed events
            for (int i = 0; i < DelayedEvents.Count; i++)
            {
                if (DelayedEvents[i].Time < Time)
                {
                    // Taken off the list before it runs; the next one is looked at where it now
                    // stands.
                    DelayedEvent Due = DelayedEvents[i];
                    DelayedEvents.RemoveAt(i--);
                    // Count is re-read each pass, so events appended to the list while this loop
                    // runs are also checked in the same frame.
                    RunEvent(Due.Character, Due.Trigger, true);
                }
            }

            if (LocalDMMode)
            {
                // In local deathmatch, any dead character halves world speed and raises pitch to
                // 200. Otherwise speed and pitch (50) return to normal.
                bool anydead = false;
                foreach (var chr in CharacterList)
                {
                    if (chr.State == CharacterState.DEAD)
                    {
                        anydead = true;
                    }
                }

                if (anydead)
                {
                    World.SlowMo = 0.5f;
                    _screenManager.AudEngine.SetGlobalVariable("Pitch", 200);
                }
                else
                {
                    _screenManager.AudEngine.SetGlobalVariable("Pitch", 50);
                    World.SlowMo = 1f;
                }
            }
            else if (EndedGame)
            {
                // A client starts the end timer on its first ended frame. SlowMo = (1 - t / 4) / 5
                // starts at 0.2 and reaches the 0.001 floor after about 3.98 s. Pitch is not
                // changed in this branch.
                if (isClient && EndedGameTime == 0)
                    EndedGameTime = RealTime;

                double difftime = (RealTime - EndedGameTime)/4;
                World.SlowMo = (1 - (float)difftime)/5;
                if (World.SlowMo < 0.001f)
                {
                    World.SlowMo = 0.001f;
                }
            }
            else if (GodDeath != null && GodDeath.Class.EndGiant && GodDeath.DeathAnimationTime > Time)
            {
                // The remaining branches run in priority order, and only the first match sets
                // speed and pitch.
                World.SlowMo = 0.4f;
                _screenManager.AudEngine.SetGlobalVariable("Pitch", 200);
            }
            else if (SlowmoEventTime != 0 && SlowmoEventTime > Time)
            {
                World.SlowMo = 0.15f;
                _screenManager.AudEngine.SetGlobalVariable("Pitch", 100);
            }
            else if (Player != null && Player.DivineRise > 0)
            {
                World.SlowMo = 0.5f;
                _screenManager.AudEngine.SetGlobalVariable("Pitch", 200);
            }
            else if (Player != null && !isHost && !isClient && Player.State == CharacterState.DEAD)
            {
                World.SlowMo = 0.25f;
                _screenManager.AudEngine.SetGlobalVariable("Pitch", 100);
            }
            else if (((DebugView.Flags & DebugViewFlags.SuperSlowmo) == DebugViewFlags.SuperSlowmo))
            {
                World.SlowMo = 0.05f;
                _screenManager.AudEngine.SetGlobalVariable("Pitch", 200);
            }
            else if (((DebugView.Flags & DebugViewFlags.Slowmo) == DebugViewFlags.Slowmo))
            {
                World.SlowMo = 0.25f;
                _screenManager.AudEngine.SetGlobalVariable("Pitch", 100);
            }
            else if (Player != null && Difficulty != Difficulty.Hard && (Player.Health + Player.Armor) < 5 && Player.Class.Type != CharacterType.GIANT && !LocalDMMode && QuasatiaNetworkMode != QuasatiaType.ONLINE)
            {
                // Near death (health plus armor below 5, for example 2 + 2) in offline non-Hard
                // play records when the escape window began. EscapeDeathStarted is cleared only in
                // the final default branch.
                if (EscapeDeathStarted == 0)
                {
                    EscapeDeathStarted = RealTime;
                }

                World.SlowMo = 0.65f;
                _screenManager.AudEngine.SetGlobalVariable("Pitch", 75);
            }
            else if (_screenManager.Slowmo != 1f)
            {
                World.SlowMo = _screenManager.Slowmo;
                // Pitch is 50 / Slowmo capped at 100, so 0.5 gives 100 and 0.8 gives 62.5. A
                // Slowmo above 1 gives a pitch below 50.
                float pitch = 50 * (1f / _screenManager.Slowmo);
                if (pitch > 100)
                    pitch = 100;
                _screenManager.AudEngine.SetGlobalVariable("Pitch", pitch);
            }
            else
            {
                // The default branch clears the near-death start time and restores normal pitch
                // and speed.
                EscapeDeathStarted = 0;
                _screenManager.AudEngine.SetGlobalVariable("Pitch", 50);
                World.SlowMo = 1.0f;
            }

            // END

            // hide hud

            if (Player == null || !Player.Controls.MainSwitching)
                HudAlpha -= 0.02f;
            // These alphas fall every frame the matching switch is inactive, with no lower bound
            // applied here.
            if (Player == null || !Player.Controls.OffHandSwitching)
                HudOffHandAlpha -= 0.02f;
            if (Player == null || !Player.Controls.ArmorSwitching)
                HudArmorAlpha -= 0.05f;

            // The coin alpha is set to 5 while a coin-showing dialog or item selection is open. At
            // 0.02 per frame it then takes 250 frames to fall back to 0.
            HudCoinAlpha -= 0.02f;
            if (Player != null && Player.InDialog && Player.DialogChar != null)
            {
                if (Player.DialogChar.AI_DialogType.ShowCoins || ItemSelect != null)
                {
                    HudCoinAlpha = 5f;
                }
            }

            // These rise by 0.05 until at least 1 and can overshoot slightly, for example 0.98
            // becomes 1.03.
            if (HealthAlpha < 1f)
                HealthAlpha += 0.05f;
            if (ArmorAlpha < 1f)
                ArmorAlpha += 0.05f;

            if (LastPurchaseItemAlpha > 0)
            {
                LastPurchaseItemAlpha -= 0.05f;
            }

            // Map mode forces the minimap on every frame and clears MinimapForced.
            if (MapMode)
            {
                this.Minimap.MinimapMode = true;
                this.Minimap.MinimapForced = false;
            }
            // END

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // Everything after base.Update is skipped once the screen is exiting.
            if (IsExiting)
            {
                return;
            }
            // The cursor's offset from the player in display units, as DrawCursor places it.
            if (Player != null && input != null)
                NewMousePosition = ConvertUnits.ToDisplayUnits(Camera.ConvertScreenToWorld(input.Cursor) - Player.Body.Position);

            // item buy

            if (ItemSelect != null)
            {
                UpdateItemBuy();
            }
            // END

            // dialog config

            if (Player != null && Player.InDialog && Player.DialogEntity != null && Player.DialogEntity.Type == EntityType.OBJECT)
            {
                // A stopped dialog with an object ends the dialog and clears the entity. The
                // dialogue player still gets input and an update this frame, which is why the
                // lockbox check below tests DialogEntity for null again.
                if (Player.dialogueplayer.currentState == DialogueSystem.DialoguePlayer.DialogueState.Stopped)
                {
                    Player.InDialog = false;
                    Player.DialogEntity = null;
                }

                Player.dialogueplayer.HudOffset = _screenManager.GameConfig.HudOffset;

                Player.dialogueInput.Update();
                Player.dialogueplayer.HandleInput(Player.dialogueInput);
                Player.dialogueplayer.Update(GameTime);
                Player.dialogueplayer.hubPlayer.dialogueWheel.Background = true;

                if (Player.DialogEntity != null && ((GameObject)Player.DialogEntity).Class.Type == GameObjectType.LOCKBOX)
                {
                    // The lockbox wheel moves down 110 plus 25 per listed item, so three items
                    // place it 185 below the screen centre.
                    Player.dialogueplayer.hubPlayer.dialogueWheel.Center.Y =
                        ScreenManager.ScreenCenter.Y + 110 +
                        25 * ItemSelectItems.Count;
                }
            }
            // END
            if (Player != null)
            {
                // Attackers are gathered for the main player and for each local co-op player.
                GetAttackers(Player);
            }
            foreach (var lpl in LocalPlayers)
            {
                GetAttackers(lpl);
            }

            // local coop player assignment

            if (this.ScreenManager.GameConfig.AllowCoop)
            {
                if (Player != null && PossiblePlayers.Count > 0 && input != null)
                {
                    // rely on Player Input UI
                    int PlayerInt = -1;
                    // Pad 0 can join only while the main input is not in gamepad mode. The else-if
                    // chain admits at most one join per frame.
                    if (input.IsNewButtonPress(Buttons.A, 0) 
                        && !input.GamepadMode)
                        PlayerInt = 0;
                    else if (input.IsNewButtonPress(Buttons.A, 1))
                        PlayerInt = 1;
                    else if (input.IsNewButtonPress(Buttons.A, 2))
                        PlayerInt = 2;
                    else if (input.IsNewButtonPress(Buttons.A, 3))
                        PlayerInt = 3;

                    // A pad joins only when no local player already uses it, and it takes the
                    // first entry in PossiblePlayers.
                    if (PlayerInt != -1)
                    {
                        bool found = false;
                        for (int i = 0; i < LocalPlayers.Count; i++)
                        {
                            if (LocalPlayers[i].GamepadPlayer == PlayerInt)
                                found = true;
                        }
                        if (!found)
                        {
                            CFunc.SetLocalPlayer(PossiblePlayers[0], PlayerInt);
                            AddConsoleText("New Player joined - Gamepad " + (PlayerInt + 1));
                        }
                    }
                }
            }

            if (LocalDMMode)
            {
                // In local deathmatch every player's health display stays fully visible.
                if (Player != null)
                    Player.ShowHealthAlpha = 1.0f;
                for (int i = 0; i < LocalPlayers.Count; i++)
                {
                    LocalPlayers[i].ShowHealthAlpha = 1.0f;
                }
            }
            else if (LocalPlayers.Count > 0 && input != null)
            {
                for (int i = 0; i < LocalPlayers.Count; i++)
                {
                    var chr = LocalPlayers[i];
                    chr.InDialog = Player.InDialog;
                    chr.ShowHealthAlpha = 1.0f;

                    // A living partner who leaves the screen is moved onto the player with its
                    // velocity zeroed.
                    if (chr.OffScreen && chr.State != CharacterState.DEAD)
                    {
                        chr.Body.Position = Player.Body.Position;
                        chr.Body.LinearVelocity = Vector2.Zero;
                    }

                    // A disconnected pad, or Back pressed, hands the character to AI. The Control
                    // delegate is replaced, and the AI handlers are attached. The character then
                    // moves to PossiblePlayers so A can bring it back. The i-- keeps the loop from
                    // skipping the next entry after Remove.
                    if (!input.CurrentGamePadStates[chr.GamepadPlayer].IsConnected || input.IsNewButtonPress(Buttons.Back, chr.GamepadPlayer))
                    {
                        if (input.IsNewButtonPress(Buttons.Back, chr.GamepadPlayer))
                        {
                            AddConsoleText("Gamepad " + (chr.GamepadPlayer + 1) + " exited. Press A to rejoin.");
                        }
                        else
                        {
                            AddConsoleText("Gamepad " + (chr.GamepadPlayer + 1) + " disconnected. Press A to rejoin.");
                        }

                        chr.Control = null;
                        chr.Player = false;
                        chr.Control += AI.Think;
                        chr.Interact += AI.Interact;
                        chr.HearSound += AI.Hear;
                        chr.GamepadPlayer = -1;
                        LocalPlayers.Remove(chr);
                        i--;
                        PossiblePlayers.Add(chr);
                    }
                }
            }

            // END

            if (Player != null)
            {
                // Zone flags are cleared each frame and then set if the player lies inside any
                // object of the matching zone type.
                Player.InThreatenZone = false;
                Player.InHostileZone = false;

                bool darknesszone = false;

                for (int i = 0; i < GameObjectsList.Count; i++)
                {
                    GameObject go = GameObjectsList[i];

                    if (go.Class.Type == GameObjectType.HOSTILEZONE && ObjectZoneCheckContains(go, Player.Position))
                    {
                        Player.InHostileZone = true;
                    }

                    if (go.Class.Type == GameObjectType.THREATENZONE && ObjectZoneCheckContains(go, Player.Position))
                    {
                        Player.InThreatenZone = true;
                    }

                    if (go.Class.Type == GameObjectType.DARKNESSZONE && ObjectZoneCheckContains(go, Player.Position))
                    {
                        darknesszone = true;
                    }
                }

                // The Apollo upper palace counts as dark between the ApolloStart and Apollo-Dead
                // triggers.
                if (Levelname == "Apollo-upperpalace" && IsTriggered("ApolloStart") && !IsTriggered("Apollo-Dead"))
                {
                    darknesszone = true;
                }

                // In darkness with no light on in either hand and no sunlight potion, the torch
                // hint first shows 4 s after entering and then every 7 s. Any frame outside this
                // case pushes the next hint 4 s ahead.
                if (darknesszone
                    && (Player.MainInventory.LightInfo == null || !Player.MainInventory.LightInfo.IsOn)
                    && (Player.OffhandInventory.LightInfo == null || !Player.OffhandInventory.LightInfo.IsOn)
                    && (Player.CurrentPotions & PotionType.SUNLIGHT) != PotionType.SUNLIGHT)
                {
                    if (NextTorchReminder < Time)
                    {
                        string keytxt = "";
                        var bind = this.ScreenManager.KeysBinds["Switch Offhand"];
                        if (this.ScreenManager.GameConfig.GamepadMode)
                        {
                            // The hint names the bound gamepad button in gamepad mode and the
                            // bound key otherwise.
                            keytxt = bind.Button.ToString();
                        }
                        else
                        {
                            keytxt = MiscFunc.KeyToString(bind);
                        }
                        AddConsoleText("Switch offhand with " + keytxt + " to use torch");
                        NextTorchReminder += 7;
                    }
                }
                else
                {
                    NextTorchReminder = Time + 4f;
                }

                // Keep players in Thera's area
                if (CurrentWorldmapSection != null && CurrentWorldmapSection.Name == "Sea")
                {
                    // In the Sea section a spring force of 100 per unit pushes back anyone within
                    // 30 units of either edge. For example, X = 25 gets a push of 500 to the
                    // right.
                    if (Player.Body.Position.X < 30f)
                    {
                        Player.Body.ApplyForce(
                            new Vector2(
                                (30f - Player.Body.Position.X) * 100f,
                                0f)
                            );
                    }
                    if (Player.Body.Position.X > LevelSection.Width - 30f)
                    {
                        Player.Body.ApplyForce(
                            new Vector2(
                                -(Player.Body.Position.X - (LevelSection.Width - 30f)) * 100f,
                                0f)
                            );
                    }
                }

                // END
            }

            // Both counts reset to 0 and then take the item count of the matching inventory slot,
            // if that slot exists.
            HealthNectarAmount = 0;
            if (Player != null && Player.MainInventory.InventorySlotsDictionary.ContainsKey("Consumables\\PotionHealth"))
                HealthNectarAmount = Player.MainInventory.InventorySlotsDictionary["Consumables\\PotionHealth"].Items.Count;

            ArmorRepairAmount = 0;
            if (Player != null && Player.MainInventory.InventorySlotsDictionary.ContainsKey("Consumables\\repair-hammer"))
                ArmorRepairAmount = Player.MainInventory.InventorySlotsDictionary["Consumables\\repair-hammer"].Items.Count;

            // Eight real seconds after a local deathmatch ends, the in-game menu opens once.
            if (LocalDMMode && !DeadMenuShown && EndedGame && EndedGameTime < (RealTime - 8))
            {
                IngameMenu();
                DeadMenuShown = true;
            }
        }
    }
}
