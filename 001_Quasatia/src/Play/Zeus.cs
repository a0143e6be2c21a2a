/*
 * Level script for the "Zeus" section, which serves several maps told apart by Engine.Levelname in
 * Update: "Zeus-palace", "Zeus-hub" and "Zeus-hera". LoadContent builds a dialogue player and
 * loads the zeus-level conversation. Trigger then starts numbered dialogue entries, and DrawHud
 * fades subtitles in and out while a branch plays. SetupFunctions hooks ZeusUpdate and ZeusAI onto
 * characters whose class has ZeusPowers, and HeraAI onto classes named with "hera". The NextPower
 * cooldown is shared by ZeusUpdate and Trigger. Fields marked NonSerialized/XmlIgnore hold
 * runtime-only state, and the code recreates it when it is missing: RainBrushes lazily in Update,
 * the dialogue objects in LoadContent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
using System.Xml.Serialization;
using DialogueSystem;

namespace Quasatia.Play
{
    [Serializable]

    public class Zeus : LevelScript
    {

        /// <summary>
        /// Brushes whose texture name contains "rain01". The list is built on the first palace
        /// fight frame and faded out after Zeus dies.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public List<Brush> RainBrushes;
        [NonSerialized]
        [XmlIgnore]
        public DialoguePlayer dialogplayer;
        /// <summary>
        /// Concatenated subtitles of the lines currently playing. It is kept between frames so the
        /// text stays visible while DialogAlpha fades out.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public string LastDialog;
        [NonSerialized]
        [XmlIgnore]
        public float DialogAlpha;
        /// <summary>
        /// Count of characters revealed across all lines, passed to the text drawer for the typing
        /// effect.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public float DialogAmount;
        // Not-gameplay related:
        public Vector2 LastOngroundWaypointPosition;
        [NonSerialized]
        [XmlIgnore]
        private DialoguePipeline.Dialogue ZeusLevelDialog;
        /// <summary>
        /// Engine time before which Zeus's powers stay suppressed after his shield is beaten. A
        /// value of 0, or any past time, lets ZeusUpdate grant powers.
        /// </summary>
        double NextPower;

        /// <summary>
        /// Same one-shot camera pattern as the gate sweep: the end time is set on first use, and
        /// the disabled flag stops it for good.
        /// </summary>
        public bool HeraDoors_Disabled;
        public double HeraDoors_EnabledTime;
        /// <summary>
        /// Set by the ZeusTalk triggers. In "Zeus-hub" it holds a cutscene at SlowCamSpeed until
        /// the camera reaches the player.
        /// </summary>
        public bool SlowCam;
        public float SlowCamSpeed;

        public Zeus()
        {
            Section = "Zeus";
        }

        public override void LoadContent(Engine Engine)
        {
            // The player is created first, and only then are its sound cue list and the dialogue
            // wave and sound banks attached.
            this.dialogplayer = new DialoguePlayer(Engine.instance.ScreenManager.Game, Engine.instance.ScreenManager.dialogContent);
            this.dialogplayer.DialogSoundCueList = Engine.instance.ScreenManager.DialogSoundCueList;
            this.dialogplayer.branchPlayer.WaveBank = Engine.instance.ScreenManager.WaveBank_dialog;
            this.dialogplayer.branchPlayer.SoundBank = Engine.instance.ScreenManager.SoundBank_dialog;

            ZeusLevelDialog = Engine.instance.ScreenManager.dialogContent.Load<DialoguePipeline.Dialogue>("conversations//zeus//zeus-level");
            dialogplayer.Filename = "zeus-level";

            // The end-of-fight guard class is loaded only in the palace and only if it is not
            // already cached, because Update spawns guards by that class name.
            if (Engine.Levelname == "Zeus-palace")
            {
                if (!Classes.CharacterClasses.ContainsKey(@"zeus\guard-flying-end"))
                {
                    Engine.ScreenManager.LoadClasses.LoadCharacterFile(@"zeus\guard-flying-end");
                }
            }

            base.LoadContent(Engine);
        }

        public override void SetupFunctions(Entity Ent)
        {
            if (Ent.Type == EntityType.CHARACTER)
            {
                Character C = Ent as Character;
                // Zeus gets his potions from code (CodeSetPotions), so ZeusUpdate decides each
                // frame which powers he holds.
                if (C.Class.ZeusPowers)
                {
                    C.PreUpdate += new UpdateFunc(ZeusUpdate);
                    C.ControlLogic += new ControlLogicFunc(ZeusAI);
                    C.Class.CodeSetPotions = true;
                }
                if (C.Classname.Contains("hera"))
                {
                    C.ControlLogic += new ControlLogicFunc(HeraAI);
                }
            }
        }

        public void HeraAI(Entity Ent)
        {
            Character hera = Ent as Character;
            // Hera acts only while the fight is on, before Zeus dies, and after the game has
            // started.
            if (!Ent.Engine.IsTriggered("ZeusFight") || Ent.Engine.IsTriggered("ZeusDead")) return; // shouldn't appear if Zeus is not present.
            if (!Ent.Engine.StartedGame) return;
            // Example: with StartPosition.X 50 and a positive FocusCharacterDistance.X, she
            // presses left until X is at most 47 and faces 10 units left. A non-positive value
            // mirrors this to the right, stopping at 53.
            if (hera.FocusCharacterDistance.X > 0)
            {
                if (hera.Position.X > hera.StartPosition.X - 3)
                {
                    hera.Controls.left = true;
                }
                hera.SetFocus = hera.Position + new Vector2(-10, 0);
            }
            else
            {
                if (hera.Position.X < hera.StartPosition.X + 3)
                {
                    hera.Controls.right = true;
                }
                hera.SetFocus = hera.Position + new Vector2(10, 0);
            }
        }

        public void ZeusAI(Entity Ent)
        {
            Character zeus = Ent as Character;
            // While Zeus is flying and throwing in combat at a focus character, he presses up
            // whenever his Y is more than the target's Y minus 10; down is cleared so the two
            // inputs do not conflict.
            if (zeus.AIState == AIState.COMBAT && zeus.CombatState == CombatState.THROWING && zeus.FocusCharacter != null && zeus.State == CharacterState.FLYING && zeus.Position.Y > zeus.FocusCharacter.Position.Y - 10)
            {
                zeus.Controls.up = true;
                zeus.Controls.down = false;
            }
        }

        public void ZeusUpdate(Entity Ent)
        {
            Character zeus = Ent as Character;
            // During the death animation, once 0.75 s have passed since DieTime, the death
            // particles fire at the torso bone every frame.
            if (zeus.DeathAnimationTime > Ent.Engine.Time && zeus.DieTime < zeus.Engine.Time - 0.75)
            {
                Particles.goddeath_zeus.Trigger(CFunc.GetBonePosition(zeus, "torso", false));
            }

            // Cleared each frame, so a power holds only on frames where one of the branches below
            // sets it again.
            zeus.CurrentCodeSetPotions = PotionType.NONE;
            if (zeus.State != CharacterState.DEAD && Ent.Engine.IsTriggered("ZeusFight"))
            {
                if (NextPower < Ent.Engine.Time)
                {
                    if (Ent.Engine.IsTriggered("ZeusStage2"))
                    {
                        zeus.CurrentCodeSetPotions = PotionType.COUNTERLIGHTNING | PotionType.WIND | PotionType.FULLSHIELD;
                    }
                    else
                    {
                        // When Zeus is in waypoint combat and not flying, his waypoint search
                        // timer is reset; in this state he always gets full powers.
                        if (zeus.CombatState == CombatState.WAYPOINTS)
                        {
                            if (zeus.State != CharacterState.FLYING)
                            {
                                zeus.NextWaypointSearch = 0;
                            }
                            zeus.CurrentCodeSetPotions = PotionType.COUNTERLIGHTNING | PotionType.WIND | PotionType.FULLSHIELD;
                        }
                        else
                        {
                            // A waypoint counts when its Y is strictly between Zeus's Y and Y+10
                            // and it lies within 5 units horizontally. While flying next to such a
                            // waypoint he keeps only the full shield, without counter-lightning or
                            // wind.
                            bool NearCeiling = false;
                            foreach (GameObject G in Ent.Engine.WaypointList)
                            {
                                if (G.Position.Y > zeus.Position.Y && G.Position.Y < zeus.Position.Y + 10 && Math.Abs(G.Position.X - zeus.Position.X) < 5)
                                {
                                    NearCeiling = true;
                                }
                            }
                            if (zeus.State == CharacterState.FLYING)
                            {
                                if (NearCeiling)
                                {
                                    zeus.CurrentCodeSetPotions = PotionType.FULLSHIELD;
                                }
                                else
                                {
                                    zeus.CurrentCodeSetPotions = PotionType.COUNTERLIGHTNING | PotionType.WIND | PotionType.FULLSHIELD;
                                }
                            }
                            else
                            {
                                zeus.CurrentCodeSetPotions = PotionType.FULLSHIELD;
                            }
                        }
                    }
                    // Resetting to 0 keeps powers granted on later frames and arms the
                    // shield-break check below.
                    NextPower = 0;
                }
                else
                {
                    zeus.CurrentCodeSetPotions = PotionType.NONE;
                }

                // This only fires on frames where powers were just granted, after a weapon whose
                // IgnorePotions equals FULLSHIELD last hit him. Example: at Time 50, NextPower
                // becomes 60, his charge is cleared and he is knocked prone (flying becomes UP).
                // He has no powers until Time passes 60. LastAttackerWeapon is nulled so the same
                // hit cannot rearm the cooldown.
                if (NextPower == 0 && zeus.LastAttackerWeapon != null && zeus.LastAttackerWeapon.IgnorePotions == PotionType.FULLSHIELD)
                {
                    NextPower = Ent.Engine.Time + 10;
                    zeus.ChargeTime = 0;
                    zeus.CurrentCharge = 0;
                    zeus.Prone = true;
                    zeus.LastAttackerWeapon = null;
                    zeus.CurrentCodeSetPotions = PotionType.NONE;
                    if (zeus.State == CharacterState.FLYING)
                    {
                        zeus.State = CharacterState.UP;
                    }
                }
            }
        }


        public override void DrawHud(Engine Engine)
        {
            if (dialogplayer == null) return;
            // While a branch plays, the subtitle text is rebuilt every frame from all speech
            // lines. Each line adds its Amount while it is still typing, or its full length plus 1
            // for the newline once done. Example: "Hi" finished and "There" at 3 give
            // "Hi\nThere\n" and an amount of 3+3=6.
            if (dialogplayer.currentState == DialoguePlayer.DialogueState.PlayingBranch)
            {
                Engine.HudFadeIn = 1f;
                LastDialog = "";
                DialogAmount = 0;
                foreach (DialoguePipeline.SpeechLine Line in dialogplayer.branchPlayer.speechLines)
                {
                    LastDialog += Line.Subtitle + "\n";
                    float amount = Line.Amount;
                    if (amount < Line.Subtitle.Length)
                    {
                        DialogAmount += amount;
                    }
                    else
                    {
                        DialogAmount += Line.Subtitle.Length + 1;
                    }
                }
                // Alpha changes by 0.075 per frame, so a full fade in or out takes about 14
                // frames.
                if (DialogAlpha < 1)
                {
                    DialogAlpha += 0.075f;
                }
            }
            else
            {
                if (DialogAlpha > 0)
                {
                    DialogAlpha -= 0.075f;
                }
            }
            if (DialogAlpha > 0)
            {
                // Text is drawn centred horizontally, 200 pixels above the bottom of the screen.
                Engine.DrawBorderedGameText(LastDialog, new Vector2(Engine.ScreenManager.ScreenSize.X / 2, Engine.ScreenManager.ScreenSize.Y - 200), true, "", 0, DialogAlpha, DialogAmount, false, false, false);
            }
        }

        public override void Trigger(Engine Engine, string Trigger)
        {
            if (Trigger == "HeraSpeech")
            {
                Engine.Cutscene = true;
            }
            if (Trigger == "HeraSpeechDone")
            {
                CFunc.SetCustomAnimation(Engine.Player, "gesture-weaponfidgit");
            }
            if (Trigger == "ExitZeus")
            {
                Engine.Cutscene = false;
            }
            if (Trigger == "ZeusStage2")
            {
                // Setting NextPower to the current time ends any running cooldown, so stage 2
                // powers return on the next frame that time advances.
                NextPower = Engine.Time;
            }
            // Each numbered talk sets a camera speed for the slow pan, autosaves and starts
            // dialogue entry N. The IsTriggered check skips it when that trigger is already set.
            if (Trigger == "ZeusTalk6" && !Engine.IsTriggered("ZeusTalk6"))
            {
                SlowCam = true;
                SlowCamSpeed = 15;
                Engine.AutoSave();
                dialogplayer.Start(ZeusLevelDialog, "zeus-level", "6", false, 0, Engine.Time);
            }
            if (Trigger == "ZeusTalk5" && !Engine.IsTriggered("ZeusTalk5"))
            {
                SlowCam = true;
                SlowCamSpeed = 13;
                Engine.AutoSave();
                dialogplayer.Start(ZeusLevelDialog, "zeus-level", "5", false, 0, Engine.Time);
            }
            if (Trigger == "ZeusTalk4" && !Engine.IsTriggered("ZeusTalk4"))
            {
                SlowCam = true;
                SlowCamSpeed = 21;
                Engine.AutoSave();
                dialogplayer.Start(ZeusLevelDialog, "zeus-level", "4", false, 0, Engine.Time);
            }
            if (Trigger == "ZeusTalk3" && !Engine.IsTriggered("ZeusTalk3"))
            {
                SlowCam = true;
                SlowCamSpeed = 18;
                Engine.AutoSave();
                dialogplayer.Start(ZeusLevelDialog, "zeus-level", "3", false, 0, Engine.Time);
            }
            if (Trigger == "ZeusTalk2" && !Engine.IsTriggered("ZeusTalk2"))
            {
                SlowCam = true;
                SlowCamSpeed = 15;
                Engine.AutoSave();
                dialogplayer.Start(ZeusLevelDialog, "zeus-level", "2", false, 0, Engine.Time);
            }
            if (Trigger == "ZeusTalk1" && !Engine.IsTriggered("ZeusTalk1"))
            {
                SlowCam = true;
                SlowCamSpeed = 15;
                Engine.AutoSave();
                dialogplayer.Start(ZeusLevelDialog, "zeus-level", "1", false, 0, Engine.Time);
            }
        }

        public override void Update(Engine Engine)
        {
            // The dialogue player is null until LoadContent has run.
            if (dialogplayer != null)
            {
                dialogplayer.Update(Engine.GameTime);
            }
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

            if (Engine.Levelname == "Zeus-palace")
            {
                // Palace objects are kept off outside the fight. When one switches on, Secret is
                // cleared and NextTrigger is set 4 to 10 seconds ahead; this happens only on the
                // off-to-on change, so the timer is not reset every frame.
                foreach (GameObject G in Engine.GameObjectsList)
                {
                    if (!Engine.IsTriggered("ZeusFight") || Engine.IsTriggered("ZeusDead"))
                    {
                        G.On = false;
                    }
                    else
                    {
                        if (!G.On)
                        {
                            G.Secret = false;
                            G.NextTrigger = Engine.Time + MiscFunc.RandomBetween(4, 10);
                        }
                        G.On = true;
                    }
                }
                if (!Engine.IsTriggered("ZeusFight"))
                {
                    return;
                }

                // Built once; null also after deserialization, since the field is not serialized.
                if (RainBrushes == null)
                {
                    RainBrushes = new List<Brush>();
                    foreach (Entity E in Engine.Entities)
                    {
                        if (E.Type == EntityType.BRUSH)
                        {
                            if ((E as Brush).TextureName.Contains("rain01"))
                            {
                                RainBrushes.Add(E as Brush);
                            }
                        }
                    }
                }
                // The objective list is rebuilt from scratch each frame by the shield logic below.
                Engine.LevelScriptObjectiveEntities.Clear();
                Character oZeus = null; Character hera = null;
                // If several characters match, the last one in the list wins.
                foreach (Character C in Engine.CharacterList)
                {
                    if (C.Class.ZeusPowers)
                    {
                        oZeus = C;
                    }
                    else if (C.Classname.Contains("hera"))
                    {
                        hera = C;
                    }
                }

                if (Engine.IsTriggered("HeraLookUp") && !Engine.IsTriggered("StopHeraLookUp"))
                {
                    hera.ScriptFocus = hera.Position + new Vector2(10, -20);
                    hera.ScriptControlled = true;
                }
                // Once Zeus is missing or dead, each living flying guard is killed. Rain brush
                // alpha drops by 1 per frame (up to 255 frames from opaque) and then the brush is
                // hidden, and each sound entity's volume falls by 0.01 per frame.
                if (oZeus == null || oZeus.State == CharacterState.DEAD) // Zeus is dead? remove all the familiars.
                {
                    foreach (Character C in Engine.CharacterList)
                    {
                        if (C.Classname.Contains("guard-flying") && C.State != CharacterState.DEAD)
                        {
                            C.Die(C);
                        }
                    }
                    foreach (Brush B in RainBrushes)
                    {
                        if (B.Color.A > 0)
                        {
                            B.Color.A -= 1;
                        }
                        else
                        {
                            B.NonVisible = true;
                        }
                    }
                    foreach (SoundEffectEnt S in Engine.SoundEffectEntities)
                    {
                        if (S.IngameVolume > 0)
                        {
                            S.IngameVolume -= 0.01f;
                        }
                    }
                }
                // While Zeus holds the full shield, the required item is the thunderbolt pickup,
                // or the mirror shield in stage 2. If the player carries it in neither hand,
                // living end guards and loose non-projectile copies of the item become objectives.
                // If none exist, one guard is spawned at a random "z"-tagged entity.
                if (oZeus != null && oZeus.State != CharacterState.DEAD && (oZeus.CurrentPotions & PotionType.FULLSHIELD) == PotionType.FULLSHIELD)
                {
                    string cl = @"Weapons\thunderbolt-pickup";
                    if (Engine.IsTriggered("ZeusStage2"))
                    {
                        cl = @"Shields\rare-MirrorShield";
                    }
                    if ((Engine.Player.MainInventory.CurrentItem == null || Engine.Player.MainInventory.CurrentItem.Classfile != cl) && (Engine.Player.OffhandInventory.CurrentItem == null || Engine.Player.OffhandInventory.CurrentItem.Classfile != cl))
                    {
                        int Objects = 0;
                        foreach (Character C in Engine.CharacterList)
                        {
                            if (C.Classname.Contains("guard-flying-end") && C.State != CharacterState.DEAD)
                            {
                                Objects++;
                                Engine.LevelScriptObjectiveEntities.Add(C);
                            }
                        }
                        foreach (GameObject G in Engine.GameObjectsList)
                        {
                            if (!G.Projectile && G.Classfile == cl)
                            {
                                Objects++;
                                Engine.LevelScriptObjectiveEntities.Add(G);
                            }
                        }
                        if (Objects == 0)
                        {
                            Entity E = MiscFunc.RandomElement(Engine.EntityTagDict["z"]);
                            Character G = new Character();
                            G.Position = E.Position;
                            G.Classname = @"zeus\guard-flying-end";
                            Engine.AddEntity(G);
                        }
                    }
                }
            }
            else if (Engine.Levelname == "Zeus-hub")
            {
                // The slow pan keeps the cutscene and dialog flags on until the camera is within
                // 10 units of the player's body, then releases both and clears SlowCam.
                if (SlowCam)
                {
                    Engine.Cutscene = true;
                    Engine.Camera.Speed = SlowCamSpeed;
                    Engine.Player.InDialog = true;
                    if (Vector2.Distance(Engine.Camera._currentPosition, Engine.Player.Body.Position) < 10)
                    {
                        Engine.Cutscene = false;
                        SlowCam = false;
                        Engine.Player.InDialog = false;
                    }
                }
                // After "obj-zeus", the last character whose class name contains "oracle" starts
                // "divine_rise" once. When its custom animation time has passed, gate-open
                // particles fire at its body, and Disabled stops the sequence from repeating.
                if (Engine.IsTriggered("obj-zeus"))
                {
                    Character hera = null;
                    foreach (Character c in Engine.CharacterList)
                    {
                        if (c.Classname.Contains("oracle"))
                        {
                            hera = c;
                        }
                    }
                    if (!hera.Disabled)
                    {
                        if (hera.CustomAnimationTime == 0)
                        {
                            CFunc.SetCustomAnimation(hera, "divine_rise");
                        }
                        else if (hera.CustomAnimationTime < Engine.Time)
                        {
                            Particles.divine_gateopen.Trigger(hera.Body.Position, hera.ID);
                            hera.Disabled = true;
                        }
                    }
                }
            }
            else if (Engine.Levelname == "Zeus-hera")
            {
                if (HeraDoors_Disabled)
                {
                    return;
                }
                if (!Engine.StartedGame)
                {
                    return;
                }
                // On the first started frame in "Zeus-hera" the pan end is set 6 seconds ahead.
                // Until then the camera holds on "door03" at screen-scale zoom, after which the
                // cutscene is released and the pan is disabled.
                if (HeraDoors_EnabledTime == 0)
                {
                    HeraDoors_EnabledTime = Engine.Time + 6;
                }
                if (HeraDoors_EnabledTime > Engine.Time)
                {
                    Engine.Camera.Speed = 12;
                    Engine.Camera.TargetZoom = Engine.ScreenManager.ScreenScale;
                    Engine.Camera.TrackingPosition = Engine.EntityByTagOrID("door03").Position;
                    Engine.Cutscene = true;
                }
                else
                {
                    Engine.Cutscene = false;
                    HeraDoors_Disabled = true;
                }
            }
        }

    }
}
