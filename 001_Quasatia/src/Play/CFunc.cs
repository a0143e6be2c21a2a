/*
 * Static helpers for character animation, death handling and bone lookup. AnimSwitchTo and
 * GetAnimationTime build an animation name by adding suffixes only when the longer name exists in
 * the player's animation table. Die is the main death routine. It clears links to other entities,
 * updates scores, calls DieDropItems, switches the body to ragdoll or to a timed death animation,
 * and sets DieTime and RemoveTime. AnimalRagDollDeadUpdate later reads DieTime, and DeathFade
 * later reads RemoveTime. GetBonePosition and GetBoneRotation turn animation bone transforms into
 * world values, which DieDropItems uses to place dropped weapons and shields.
 */
namespace Quasatia.Play {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using ProjectMercury;
    using Quasatia.Physics.Dynamics;
    using Quasatia.Physics.Dynamics.Joints;

    internal partial class CFunc
    {
        /// <summary>
        /// Starts a transition to the most specific variant of the requested animation. Suffixes
        /// are tried in a fixed order: combat, cower, AI behaviour class, focus action class,
        /// character class, held item, then offhand item. Each check is made against the name built
        /// so far, so a suffix is kept only if that exact combined key exists. For example, in
        /// combat, "run" becomes "run"+COMBAT only if that key exists. A class suffix is then added
        /// only if "run"+COMBAT+SEP+class also exists.
        /// </summary>
        public static void AnimSwitchTo(Character C, Demina.AnimationPlayer animationPlayer, string animation, float time, bool backwards)
        {
            // Combat is tried first, so every later suffix is looked up on top of the combat name
            // whenever that name exists.
            if (C.CombatMode)
                if (animationPlayer.animations.ContainsKey(animation + COMBAT))
                    animation += COMBAT;
            if (C.AIState == AIState.SCARED || C.AIState == AIState.WANDER_SCARED)
                if (C.animationPlayer.animations.ContainsKey(animation + COWER))
                    animation += COWER;
            if (C.AI_StateBehavoir != null && !String.IsNullOrEmpty(C.AI_StateBehavoir.AnimationClass))
                if (C.animationPlayer.animations.ContainsKey(animation + SEP + C.AI_StateBehavoir.AnimationClass))
                    animation += SEP + C.AI_StateBehavoir.AnimationClass;
            if (C.FocusCharacterAction != null && !String.IsNullOrEmpty(C.FocusCharacterAction.AnimationClass))
                if (C.animationPlayer.animations.ContainsKey(animation + SEP + C.FocusCharacterAction.AnimationClass))
                    animation += SEP + C.FocusCharacterAction.AnimationClass;
            if (!String.IsNullOrEmpty(C.Class.AnimationClass))
                if (C.animationPlayer.animations.ContainsKey(animation + SEP + C.Class.AnimationClass))
                    animation += SEP + C.Class.AnimationClass;
            if (!String.IsNullOrEmpty(C.ItemAnimation))
                if (animationPlayer.animations.ContainsKey(animation + SEP + C.ItemAnimation))
                {
                    // If the current animation already contains the name built so far and is not a
                    // crouch, only the item variant changes. The transition time is forced to 0 so
                    // it switches at once instead of blending.
                    if (!animationPlayer.currentAnimation.Contains(CROUCH))
                        if (animationPlayer.CurrentAnimation.Contains(animation))
                            time = 0f;
                    animation += SEP + C.ItemAnimation;
                }
            if (C.OffhandInventory != null && !String.IsNullOrEmpty(C.OffhandInventory.CurrentItem.AnimationClass))
                if (animationPlayer.animations.ContainsKey(animation + SEP + C.OffhandInventory.CurrentItem.AnimationClass))
                    animation += SEP + C.OffhandInventory.CurrentItem.AnimationClass;
            // Skips the call when the target is already playing or already being transitioned to,
            // so calling this every frame does not keep restarting the transition.
            if (animationPlayer.CurrentAnimation != animation && animationPlayer.transitionAnimation != animation)
                animationPlayer.TransitionToAnimation(animation, time, backwards);
        }

        /// <summary>
        /// Keeps the blend animation player in step with the main player. The full playback state
        /// is copied only while the main player has no blended animation; once blending, the blend
        /// player keeps its own timeline. The five rotation overrides are copied in every case.
        /// </summary>
        public static void SetBlended(Character C)
        {
            Demina.AnimationPlayer animation = C.animationPlayer;
            Demina.AnimationPlayer blend = C.animationPlayerBlend;
            // A null BlendedAnimation means no separate blend is running, so the blend player
            // mirrors the main one frame for frame.
            if (animation.BlendedAnimation == null)
            {
                blend.currentAnimation = animation.currentAnimation;
                blend.currentAnimationTime = animation.currentAnimationTime;
                blend.currentKeyframeIndex = animation.currentKeyframeIndex;
                blend.transitionAnimation = animation.transitionAnimation;
                blend.transitioning = animation.transitioning;
                blend.transitionTime = animation.transitionTime;
                blend.transitionTotalTime = animation.transitionTotalTime;
            }
            blend.HeadRotation = animation.HeadRotation;
            blend.TorsoRotation = animation.TorsoRotation;
            blend.HipRotation = animation.HipRotation;
            blend.BicepRotation = animation.BicepRotation;
            blend.Bicep2Rotation = animation.Bicep2Rotation;
        }

        /// <summary>
        /// Decides whether a hit from C on Char counts as friendly fire. Online, only
        /// Team_Deathmatch and Elimination count, and there the check compares character colour
        /// names, not teams. Every other online mode always returns false. Offline, the same Team
        /// counts as friendly unless C's focus action sets AllowFriendlyFire.
        /// </summary>
        public static Boolean isFriendlyFire(Character C, Character Char)
        {
            if (C.Engine.QuasatiaNetworkMode == QuasatiaType.ONLINE)
            {
                if (C.Engine.Gamemode == GamemodeOnline.Team_Deathmatch || C.Engine.Gamemode == GamemodeOnline.Elimination)
                    if (C.CharacterColorName == Char.CharacterColorName)
                        return true;
                return false;
            }
            if (C.Team == Char.Team)
                if (C.FocusCharacterAction == null || !C.FocusCharacterAction.AllowFriendlyFire)
                    return true;
            return false;
        }

        /// <summary>
        /// Returns the length of an animation as the FrameTime of its last keyframe. For example,
        /// keyframes at 0, 0.4 and 1.1 give 1.1. MeleeSwitch replaces the "meleethrust" part of the
        /// name, and the item suffix is added when that variant exists. An unknown name is logged
        /// to the dev console and returns 0.
        /// </summary>
        public static Double GetAnimationTime(Character C, Demina.AnimationPlayer animationPlayer, String animation)
        {
            if (C.MeleeSwitch != "" && C.MeleeSwitch != null)
                animation = animation.Replace("meleethrust", C.MeleeSwitch);
            // The held item is only null-checked here. The suffix itself comes from ItemAnimation
            // and is joined with a literal "-".
            if (C.MainInventory.CurrentItem != null)
                if (animationPlayer.animations.ContainsKey(animation + "-" + C.ItemAnimation))
                    animation = animation + "-" + C.ItemAnimation;
            if (animationPlayer.animations.ContainsKey(animation))
                return animationPlayer.animations[animation].Keyframes[animationPlayer.animations[animation].Keyframes.Length - 1].FrameTime;
            C.Engine.AddDevConsoleText("No animation found: " + animation + " - " + C.Classname);
            return 0d;
        }

        /// <summary>
        /// Returns the time from keyframe StartFrame to the last keyframe. For example, a start
        /// frame at 0.3 and a last frame at 1.2 give 0.9. Unlike the other overload, it does not
        /// apply MeleeSwitch or item suffixes, so the caller must pass the final animation name.
        /// </summary>
        public static Double GetAnimationTime(Character C, Demina.AnimationPlayer animationPlayer, String animation, Int32 StartFrame)
        {
            if (animationPlayer.animations.ContainsKey(animation))
            {
                Single final = animationPlayer.animations[animation].Keyframes[animationPlayer.animations[animation].Keyframes.Length - 1].FrameTime;
                Single start = animationPlayer.animations[animation].Keyframes[StartFrame].FrameTime;
                return final - start;
            }
            C.Engine.AddDevConsoleText("No animation found: " + animation + " - " + C.Classname);
            return 0d;
        }

        /// <summary>
        /// Runs on a dead ragdolled creature and sprays blood from every broken (disabled) bone
        /// joint. The amount fades with time since death.
        /// </summary>
        public static void AnimalRagDollDeadUpdate(Entity Ent)
        {
            Character C = Ent as Character;
            // With no death animation, the main body is frozen so that only the bone bodies move.
            if (String.IsNullOrEmpty(C.Class.DeathAnimation))
                C.Body.IsStatic = true;
            // Intensity is the inverse of the seconds since death. It is 0.5 at 2 s and 0.1 at 10
            // s, so the test below stops the blood after about ten seconds.
            float Intensity = 1f / (float)(C.Engine.Time - C.DieTime);
            if (Intensity > .1f)
                foreach (KeyValuePair<String, Body> KVP in C.BoneBodies)
                    if (KVP.Value.UserData_joint != null)
                    {
                        Joint joint = KVP.Value.UserData_joint;
                        if (!joint.Enabled)
                        {
                            // Both ends of a broken joint share the one "blood" emitter.
                            // ReleaseImpulse is therefore set again before each Trigger. Each end
                            // sprays outward from its own body's centre, with strength
                            // Intensity*200; at 2 s after death that is 100.
                            ProjectMercury.Emitters.Emitter e = Particles.bleed["blood"];
                            e.ReleaseImpulse = Vector2.Normalize(joint.WorldAnchorA - joint.BodyA.Position) * (Intensity * 200);
                            Particles.bleed.Trigger(joint.WorldAnchorA, C.ID);
                            ProjectMercury.Emitters.Emitter em = Particles.bleed["blood"];
                            em.ReleaseImpulse = Vector2.Normalize(joint.WorldAnchorB - joint.BodyB.Position) * (Intensity * 200);
                            Particles.bleed.Trigger(joint.WorldAnchorB, C.ID);
                        }
                    }
        }

        /// <summary>
        /// Handles what a dying character leaves behind. It covers special loot for one guard
        /// class, dropping the held weapon and offhand item as physics objects, loot from a player
        /// kill, and the class's fixed item drops. EndGiant classes return before any of this.
        /// </summary>
        public static void DieDropItems(Character C)
        {
            if (C.Class.EndGiant) { return; }
            if (C.Classname.Contains("guard-flying-end"))
            {
                C.animationPlayer.NoShield = true;
                // RandomBetween(0,5) < 2 gives the health potion about two times in five, assuming
                // an even spread.
                if (MiscFunc.RandomBetween(0f, 5f) < 2f)
                    C.Engine.SpawnObject("Consumables\\PotionHealth", C.Position, true);
                // The reward depends on whether the "ZeusStage2" trigger has fired: the shield
                // after it, the thunderbolt pickup before it.
                if (C.Engine.IsTriggered("ZeusStage2"))
                    C.Engine.SpawnObject("Shields\\rare-MirrorShield", C.Position, true);
                else
                    C.Engine.SpawnObject("Weapons\\thunderbolt-pickup", C.Position, true);
            }
            else if (C.MainInventory.CurrentItem != null && !C.MainInventory.CurrentItem.NoWeapon)
                if (C.Class.WeaponDrop || C.MainInventory.CurrentItem.AlwaysDropOnDeath)
                    if (!C.Class.NoDropUnlessPlayerKill || C.LastAttacker == C.Engine.Player)
                        if (C.Class.Type != CharacterType.SENTRY && C.Class.Type != CharacterType.UNGULATE)
                        {
                            // Both animation players are flagged NoWeapon and NoShield before any
                            // item object is spawned. These flags are set even on clients, where
                            // no object is spawned.
                            if (C.animationPlayerBlend != null)
                            {
                                C.animationPlayerBlend.NoWeapon = true;
                                C.animationPlayerBlend.NoShield = true;
                            }
                            C.animationPlayer.NoWeapon = true;
                            C.animationPlayer.NoShield = true;
                            // Only a non-client spawns the dropped weapon object. The held item
                            // must sit on the "weapon" bone and must not be marked NoItemDrop.
                            if (!C.Engine.isClient && !C.Class.NoWeaponDrop && C.MainInventory.CurrentItem.BoneName == "weapon" && !C.MainInventory.CurrentItem.NoItemDrop)
                            {
                                GameObject i = new GameObject();
                                // DropItemClass lets an item drop as a different class file than
                                // the one held. Otherwise the held item's own class file is used.
                                if (!String.IsNullOrEmpty(C.MainInventory.CurrentItem.DropItemClass))
                                    i.Classfile = C.MainInventory.CurrentItem.DropItemClass;
                                else
                                    i.Classfile = C.MainInventory.CurrentItem.Classfile;
                                // The pickup starts at the world position and rotation of the
                                // weapon bone, so it appears where the weapon was drawn.
                                i.Position = GetBonePosition(C, "weapon", false);
                                i.Rotation = GetBoneRotation(C, "weapon");
                                i.Owner = C;
                                i.OffScreenRemove = true;
                                if (C.MainInventory.CurrentInvItem != null)
                                    i.SelectedRandomTexture = C.MainInventory.CurrentInvItem.SelectedRandomTexture;
                                // Online drops get a RemoveTime of 10; offline drops rely only on
                                // OffScreenRemove.
                                if (C.Engine.QuasatiaNetworkMode == QuasatiaType.ONLINE)
                                    i.RemoveTime = 10;
                                C.Engine.AddEntity(i);
                                C.Engine.SetCollision(i.Body);
                                // Strength is taken from the inventory instance when there is one.
                                // Otherwise it falls back to the item class default.
                                if (C.MainInventory.CurrentInvItem != null)
                                    i.Strength = C.MainInventory.CurrentInvItem.Strength;
                                else
                                    i.Strength = i.Class.Strength;
                            }
                            // The offhand drop is skipped in local deathmatch and on clients. It
                            // needs either the class OffhandDrop flag or the item's
                            // AlwaysDropOnDeath.
                            if (!C.Engine.LocalDMMode && !C.Engine.isClient && !C.Class.NoOffhandDrop && C.OffhandInventory.CurrentItem != null)
                                if (C.Class.OffhandDrop || C.OffhandInventory.CurrentItem.AlwaysDropOnDeath)
                                {
                                    // A lamp is kept, not dropped, when the local player has no
                                    // "Items\\torch" in their offhand inventory.
                                    Boolean KeepLamp = false;
                                    if (C.OffhandInventory.CurrentItem.Classname == "lamp")
                                        if (C.Engine.Player != null)
                                            if (!C.Engine.Player.OffhandInventory.InventorySlotsDictionary.ContainsKey("Items\\torch"))
                                                KeepLamp = true;
                                    // Items flagged Hands are never dropped from the offhand.
                                    if (!KeepLamp && !C.OffhandInventory.CurrentItem.Hands && !C.OffhandInventory.CurrentItem.NoItemDrop)
                                    {
                                        GameObject g = new GameObject();
                                        if (!String.IsNullOrEmpty(C.OffhandInventory.CurrentItem.DropItemClass))
                                            g.Classfile = C.OffhandInventory.CurrentItem.DropItemClass;
                                        else
                                            g.Classfile = C.OffhandInventory.CurrentItem.Classfile;
                                        g.Position = GetBonePosition(C, "shield", false);
                                        g.Rotation = GetBoneRotation(C, "shield");
                                        g.Owner = C;
                                        if (C.OffhandInventory.CurrentInvItem != null)
                                            g.SelectedRandomTexture = C.OffhandInventory.CurrentInvItem.SelectedRandomTexture;
                                        g.OffScreenRemove = true;
                                        if (C.Engine.QuasatiaNetworkMode == QuasatiaType.ONLINE)
                                            g.RemoveTime = 10;
                                        C.Engine.AddEntity(g);
                                        C.Engine.SetCollision(g.Body);
                                        if (C.OffhandInventory.CurrentInvItem != null)
                                            g.Strength = C.OffhandInventory.CurrentInvItem.Strength;
                                        else
                                            g.Strength = g.Class.Strength;
                                    }
                                }
                        }
            // Kill-based loot applies only to a character with RespawnCount below 1 whose last
            // attacker is a player. The first matching branch wins: Midas sword (not on BOSS spawn
            // types), then forge club, then the class drop chance.
            if (C.RespawnCount < 1 && C.LastAttacker != null && C.LastAttacker.Player)
            {
                if (C.LastAttackerWeapon != null && C.Class.ItemSpawnType != "BOSS" && C.LastAttackerWeapon.MidasSword)
                {
                    OFunc.ItemDrop(C, "Midas", true);
                    Particles.item_midascoins.Trigger(C.Position);
                    C.Engine.PlaySound("Combat_MidasSword", C);
                }
                else if (C.LastAttackerWeapon != null && C.LastAttackerWeapon.ForgeClub)
                {
                    OFunc.ItemDrop(C, "Forge", true);
                    Particles.item_forgehammer.Trigger(C.Position);
                }
                else if (!String.IsNullOrEmpty(C.Class.ItemSpawnType) && MiscFunc.RandomBetween(0f, 1f) < C.Class.ItemSpawnTypeDropRate)
                {
                    OFunc.ItemDrop(C, C.Class.ItemSpawnType, true);
                }
            }
            // The single ItemDrop is raised above the centre for tall classes: half the height for
            // the "poseidon" tag, a quarter for giants. The spawned object is owned by the dead
            // character.
            if (!String.IsNullOrEmpty(C.Class.ItemDrop))
            {
                Vector2 pos = C.Position;
                if (C.Class.ClassTag == "poseidon")
                    pos.Y += C.Height * .5f;
                else
                    if (C.Class.Type == CharacterType.GIANT)
                        pos.Y += C.Height * .25f;
                GameObject g = C.Engine.SpawnObject(C.Class.ItemDrop, pos, false);
                g.Owner = C;
            }
            // Every entry in ItemDrops is spawned at the character position on every death, with
            // no chance roll.
            foreach (String s in C.Class.ItemDrops)
                C.Engine.SpawnObject(s, C.Position, false);
        }

        /// <summary>
        /// The central death routine. It returns early for deathless classes, for a rider still
        /// mounted when NoDeathWithRider is set, for an unmet trigger, and for an already dead
        /// character. It then sets the DEAD state and undoes the character's ties to dialogue,
        /// grabs, mounts, ropes, summons, welded objects and attached objects. It updates scores,
        /// drops items, plays sounds, runs death events, and finally picks the ragdoll or death
        /// animation path and the RemoveTime.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Reviewed.")]
        public static void Die(Entity Ent)
        {
            Character C = Ent as Character;
            QuasatiaGame Game = Ent.Engine as QuasatiaGame;
            if (C.Class.NoDeath)
                return;
            if (C.Class.NoDeathWithRider && C.Rider != null)
                return;
            if (!String.IsNullOrEmpty(C.Class.NoDeathUnlessTriggered) && !Ent.Engine.IsTriggered(C.Class.NoDeathUnlessTriggered, C))
                return;
            #region // Check for existing death
            if (C.State == CharacterState.DEAD)
                return;
            #endregion
            #region // Check if death on physics thread
            // Death is refused on the physics thread. It only logs and sets Health to -1, changing
            // no state, because the steps below remove joints and change bodies.
            if (Thread.CurrentThread == C.Engine.physicsThread)
            {
                C.Engine.AddDevConsoleText("Tried to die on physics thread: " + C.Classname);
                C.Health = -1;
                return;
            }
            #endregion
            #region // General Branch
            // The state is set early so that a re-entrant call returns at the DEAD check above.
            C.State = CharacterState.DEAD;
            if (C.dialogueplayer != null)
                if (C.dialogueplayer.branchPlayer.State == DialogueSystem.BranchPlayer.BranchPlayerState.Playing)
                    C.dialogueplayer.branchPlayer.Stop();
            #region /// Grabbing
            if (C.Grabbing != null)
            {
                C.Grabbing.Body.Position = C.Body.Position;
                C.Grabbing.GrabbedBy = null;
                C.Grabbing = null;
            }
            #endregion
            #region /// Inventory Audio
            if (C.MainInventory != null)
            {
                C.MainInventory.StopAudio();
                C.OffhandInventory.StopAudio();
            }
            #endregion
            #region /// Reform Time
            // Reform state is reset for classes that reform and for local players outside local
            // deathmatch. Summons whose owner is already dead skip this.
            if (C.Class.Reform || (!C.Engine.LocalDMMode && C.Engine.LocalPlayers.Contains(C)))
            {
                Boolean ReformCheck = false;
                #region // Player summon
                if (C.Owner != null)
                    if (C.Owner.State == CharacterState.DEAD)
                        ReformCheck = true;
                #endregion
                if (!ReformCheck)
                {
                    C.ReformTime = 0d;
                    C.ReformStarted = false;
                    #region ++++ Set Bone Positions ++++
                    // The bones are placed at the current animation pose and that pose is stored
                    // as Death_Position/Death_Rotation, so the death pose is kept on each bone
                    // body.
                    BonePhyiscsFunc.PositionBonesToAnimation(C, false);
                    foreach (Body bone in C.BoneBodies.Values)
                    {
                        bone.Death_Position = bone.Position;
                        bone.Death_Rotation = bone.Rotation;
                    }
                    if (C.Class.NoJoints)
                        C.Engine.PlaySound("Creature_Skeleton_BreakApart", C);
                    #endregion
                }
            }
            #endregion
            #region /// Online Count Death
            // Online scoring is done only by a non-client. The victim always gains a death. A
            // different attacker gains a point, and in Team_Deathmatch a "Red" attacker raises
            // RedScore while any other colour raises BlueScore. With no attacker or self-kill, a
            // suicide message is logged.
            if (!C.Engine.isClient && Game.QuasatiaNetworkMode == QuasatiaType.ONLINE)
            {
                C.Deaths++;
                if (C.LastAttacker != null && C.LastAttacker != C)
                {
                    C.LastAttacker.Score++;
                    if (Game.Gamemode == GamemodeOnline.Team_Deathmatch)
                    {
                        if (C.LastAttacker.CharacterColorName == "Red")
                            C.Engine.RedScore++;
                        else
                            C.Engine.BlueScore++;
                    }
                    Game.AddNetworkConsoleText(C.LastAttacker.Name + " killed " + C.Name);
                }
                else
                    Game.AddNetworkConsoleText(C.Name + " commited suicide");
            }
            #endregion
            #region /// Set Physics Body
            // Velocity, facing and position are stored before SetCollision changes the body, so
            // later code can use the moment-of-death values.
            C.DeadVelocity = C.Body.LinearVelocity;
            C.DeadFacing = C.FacingLeft;

            C.DeadPosition = C.Body.Position;
            Game.SetCollision(C.Body);
            #endregion
            #region /// Streak End
            // The combat soundtrack timer is reset only when this character is the player's last
            // remaining attacker. With other attackers left, it stays in the list.
            if (Ent.Engine.Player != null) if (Ent.Engine.Player.CombatAttackers.Contains(C))
                    if (Ent.Engine.Player.CombatAttackers.Count == 1)
                    {
                        Ent.Engine.ScreenManager.Soundtrack.CombatTime = 0;
                        Ent.Engine.Player.CombatAttackers.Remove(C);
                    }
            #endregion
            #region /// Audio
            if (C.PotionCue != null)
                if (C.PotionCue.IsPlaying)
                    C.PotionCue.Stop(AudioStopOptions.Immediate);
            #endregion
            #region /// Riding Remove
            // A mounted rider is set back to UP and unlinked. Either direction of the mount link
            // is cleared, but not both, because of the else.
            if (C.Rider != null)
            {
                C.Rider.StateNew = CharacterState.UP;
                C.Rider.Riding = null;
                C.Rider = null;
            }
            else if (C.Riding != null)
            {
                C.Riding.Rider = null;
                C.Riding = null;
            }
            // Characters owned by this one get Health 0. The owner is already DEAD, which is what
            // the reform check above uses for them.
            foreach (Character c in C.Engine.CharacterList)
                if (c.Owner == C)
                    c.Health = 0f;
            #endregion
            #region /// Ropes Remove
            // A Breakpoint of 0 on each rope's first joint lets that joint break.
            if (C.Ropes != null && C.Ropes.Count > 0)
                foreach (Rope r in C.Ropes)
                    r.RopeJoints[0].Breakpoint = 0;
            #endregion
            #region /// Dialog Finish
            if (C.DialogChar != null)
            {
                C.DialogChar.InDialog = false;
                C.DialogChar.DialogEntity = null;
                C.DialogChar.DialogChar = null;
                C.DialogChar = null;
            }
            #endregion
            #region /// Health Save
            // When the player kills the enemy that last hit them, offline and outside local
            // deathmatch, player health is raised to at least 5. Health 2 becomes 5; health 8 is
            // left alone.
            if (C.LastAttacker != null)
                if (C.LastAttacker == Ent.Engine.Player)
                    if (Game.Player.LastAttacker == C)
                        if (!Ent.Engine.LocalDMMode && Ent.Engine.QuasatiaNetworkMode != QuasatiaType.ONLINE)
                            if (Game.Player.Health < 5)
                                Game.Player.Health = 5;
            #endregion
            #endregion
            #region /// Drop Items
            // Humanoids with a death animation skip dropping items here. All other characters drop
            // now.
            if (String.IsNullOrEmpty(C.Class.DeathAnimation) || C.Class.Type != CharacterType.HUMANOID)
                DieDropItems(C);
            #endregion
            #region /// Audio
            // The sound is chosen by character type, with hawk before other birds and a name check
            // inside the DOG branch. Any other type uses the class's own "Death" character sound.
            if (C.Class.Type == CharacterType.SENTRY)
                C.Engine.PlaySound("FX_Sentry_Break", C);
            else if (C.Class.Type == CharacterType.VERMIN)
                C.Engine.PlaySound("Creature_Critter_DeathSqueak", C, 0, false, false, false, C.CharacterSound, true, out C.CharacterSound);
            else if (C.Class.Type == CharacterType.BIRD && C.Class.AIType == AIType.HAWK)
                C.Engine.PlaySound("Creature_Hawk_Death", C, 0, false, false, false, C.CharacterSound, true, out C.CharacterSound);
            else if (C.Class.Type == CharacterType.BIRD)
                C.Engine.PlaySound("Creature_Bird_DeathChirp", C, 0, false, false, false, C.CharacterSound, true, out C.CharacterSound);
            else if (C.Class.Type == CharacterType.DOG)
            {
                if (C.Classname.Contains("lion"))
                    C.Engine.PlaySound("Creature_Lion_Death", C, 0, true, false, false, C.CharacterSound, true, out C.CharacterSound);
                else if (C.Classname.Contains("chimera"))
                    C.Engine.PlaySound("Creature_Chimera_Death", C, 0, true, false, false, C.CharacterSound, true, out C.CharacterSound);
                else
                    C.Engine.PlaySound("Creature_Wolf_Death", C, 0, false, false, false, C.CharacterSound, true, out C.CharacterSound);
            }
            else
                C.Engine.PlayCharacterSound("Death", C, 70f, C.Class);
            #endregion
            #region /// Objects Finish
            // The object count is read once before the loop, so objects added during the loop are
            // not visited.
            for (Int32 i = C.Engine.GameObjectsList.Count, j = 0; j < i; j++)
            {
                GameObject o = C.Engine.GameObjectsList[j];
                #region // Weld Joint
                // A weld to the dead body is removed and the object's original mass is restored.
                if (o.WeldJoint != null)
                    if (o.WeldJoint.BodyB == C.Body || o.WeldJoint.BodyA == C.Body)
                    {
                        o.Engine.World.RemoveJoint(o.WeldJoint);
                        o.WeldJoint = null;
                        o.Body.Mass = o.OriginalMass;
                    }
                #endregion
                #region // Attraction
                // Objects pulled toward this owner by MoveToTargetForce lose their owner, so they
                // stop homing on the corpse.
                if (o.Owner == C)
                    if (o.Class.MoveToTargetForce > 0)
                        o.Owner = null;
                #endregion
            }
            #endregion
            #region /// Lights Finish
            if (C.MainInventory.LightInfo != null)
                C.MainInventory.LightInfo.IsOn = false;
            if (C.OffhandInventory.LightInfo != null)
                C.OffhandInventory.LightInfo.IsOn = false;
            #endregion
            #region /// Bones Finish
            // If the bones are not active, they are first moved to the animation pose so the
            // ragdoll starts from it. DEAD is then set again.
            if (!C.BonesOn)
                BonePhyiscsFunc.PositionBonesToAnimation(C, false);
            C.State = CharacterState.DEAD;
            // No death animation means the ragdoll path: bones are turned on and the animation
            // follows them. On clients, the last hit force pushes the bone that was struck.
            if (String.IsNullOrEmpty(C.Class.DeathAnimation))
            {
                if (C.BoneBodies != null)
                {
                    BonePhyiscsFunc.ToggleBones(C, true);
                    BonePhyiscsFunc.PositionAnimationToBones(C);
                    if (C.Engine.isClient)
                        if (!String.IsNullOrEmpty(C.LastHitBone))
                            if (C.BoneBodies.ContainsKey(C.LastHitBone))
                                C.BoneBodies[C.LastHitBone].ApplyForce(C.LastHitForce * C.LastHitNormal);
                }
            }
            else
            {
                // With a death animation, non-dog bodies become static sensors. DeathAnimationTime
                // is the animation length plus 0.1 s from now; for example, a 1.5 s animation at
                // time 100 gives 101.6.
                if (C.Class.Type != CharacterType.DOG)
                {
                    C.Body.IsStatic = true;
                    C.Body.IsSensor = true;
                }
                C.DeathAnimationTime = C.Engine.Time + GetAnimationTime(C, C.animationPlayer, C.Class.DeathAnimation) + .1f;
            }
            // A gesture sound still playing is cut off unless its name contains "Death".
            if (C.LastGesture != null)
                if (C.LastGesture.IsPlaying)
                    if (!C.LastGesture.Name.Contains("Death"))
                        C.LastGesture.Stop(AudioStopOptions.Immediate);
            #endregion
            #region /// Health Finish
            // Only positive health is clamped to 0. Negative values, such as the -1 set above, are
            // left as they are.
            if (C.Health > 0)
                C.Health = 0;
            #endregion
            #region /// Events
            if (C.Class.EventOnSelfDeath != null)
                Game.RunEvent(C, C.Class.EventOnSelfDeath);
            // EventOnDeath runs only when no other character of the same class name is alive. This
            // character is already DEAD, so it does not count itself.
            if (C.Class.EventOnDeath != null)
            {
                Boolean OtherAlive = false;
                foreach (Character c in C.Engine.CharacterList)
                    if (C.Classname == c.Classname)
                        if (c.State != CharacterState.DEAD)
                            OtherAlive = true;
                if (!OtherAlive)
                    Game.RunEvent(C, C.Class.EventOnDeath);
            }
            #endregion
            #region /// Extra
            // Attached objects are removed if they stick on touch. The rest become dynamic, solid
            // and detached, but only if they still have fixtures. The list is then cleared.
            if (C.AttachedTo != null)
            {
                foreach (GameObject g in C.AttachedTo)
                    if (g.Class.CharacterStickOnTouch)
                        C.Engine.RemoveEntity(g);
                    else if (g.Body.FixtureList != null)
                    {
                        g.Body.BodyType = BodyType.Dynamic;
                        g.Body.IsSensor = false;
                        g.AttachedTo = null;
                    }
                C.AttachedTo.Clear();
            }
            // DieTime is the time base for the ragdoll blood fade in AnimalRagDollDeadUpdate.
            C.DieTime = C.Engine.Time;
            if (C.Engine.isHost)
                C.AllowRespawn = false;
            // In local deathmatch the first attacker to reach the frag limit ends the game, timed
            // by real time.
            if (C.Engine.LocalDMMode && C.LastAttacker != null)
            {
                C.LastAttacker.Score++;
                if (C.LastAttacker.Score >= C.Engine.FragLimit)
                {
                    C.Engine.EndedGame = true;
                    C.Engine.EndedGameTime = C.Engine.RealTime;
                }
            }
            #endregion
            #region /// Body Remove
            // RemoveTime is chosen by the first matching class flag, then network mode. Statues
            // get 5 s. NoBones, ShadeDie and NymphDie are removed at once with particles. EndGiant
            // gets 5 s and GodDeath 10 s, both recorded as GodDeath. Online gets 5 s, and other
            // non-players get BodyRemoveTime. The offline player gets no RemoveTime here.
            if (C.Class.StatueBackgroundLayer)
            {
                Particles.impact_collision.Trigger(C.Position, Ent.ID);
                Ent.Engine.PlaySound("FX_Statue_Break", C, 20, false, true);
                C.RemoveTime = C.Engine.Time + 5;
            }
            else if (C.Class.NoBones)
            {
                C.RemoveTime = C.Engine.Time;
                if (C.Class.Type == CharacterType.BIRD)
                    Particles.bleed_explosion_feathers.Trigger(C.Position, C.ID);
                else
                    Particles.bleed_explosion_chunks.Trigger(C.Position, C.ID);
            }
            else if (C.Class.ShadeDie)
            {
                C.RemoveTime = C.Engine.Time;
                Particles.dust_spawn.Trigger(C.Position, C.ID);
                C.Engine.PlaySound("FX_StrikePoof", C);
            }
            else if (C.Class.NymphDie)
            {
                C.RemoveTime = C.Engine.Time;
                Particles.flora_explosion.Trigger(C.Position, C.ID);
                C.Engine.PlaySound("FX_StrikePoof", C);
                C.Engine.PlaySound("nymph_laugh", C, C.Position);
            }
            else if (C.Class.EndGiant)
            {
                C.Engine.GodDeath = C;
                C.RemoveTime = C.Engine.Time + 5d;
            }
            else if (C.Class.GodDeath)
            {
                C.Engine.GodDeath = C;
                C.RemoveTime = C.Engine.Time + 10d;
            }
            else if (Game.QuasatiaNetworkMode == QuasatiaType.ONLINE)
                C.RemoveTime = C.Engine.Time + 5;
            else if (C != Game.Player)
                C.RemoveTime = C.Engine.Time + C.Class.BodyRemoveTime;
            #endregion
        }

        /// <summary>
        /// Fades a corpse as RemoveTime approaches. The colour channels equal the seconds left
        /// divided by 2.5, so 1.25 s left gives 0.5 grey and 0.5 alpha. The fade runs for any
        /// state; the particles and sound need DEAD.
        /// </summary>
        public static void DeathFade(Character C)
        {
            Single FadeAmount = (Single)((C.RemoveTime - C.Engine.Time) / 2.5);
            C.Color = new Color(FadeAmount, FadeAmount, FadeAmount, FadeAmount);
            // Particles appear only while the fade is between 0 and 0.7, which is the last 1.75 s.
            // They are skipped for NoFade classes and sentries.
            if (C.State == CharacterState.DEAD && !C.Class.NoFade && C.Class.Type != CharacterType.SENTRY && FadeAmount < .7F && FadeAmount > 0)
            {
                Int32 ParticleCount = 1;
                // Giants scaled above 2 release ten particles per call from different bones
                // instead of one.
                if (C.Class.Type == CharacterType.GIANT && C.AnimationScale > 2)
                    ParticleCount = 10;
                for (Int32 i = 0; i < ParticleCount; i++)
                {
                    Body bone = MiscFunc.RandomElement(C.BoneBodyList, i);
                    Particles.corpse_dissipate.Trigger(bone.Position, C.ID + i);
                }
                // Death_Fade makes the evaporate sound play once per corpse, even though this runs
                // on every call.
                if (!C.Death_Fade)
                {
                    C.Death_Fade = true;
                    C.Engine.PlaySound("Magic_BodyEvaporate", C);
                }
            }
        }

        /// <summary>
        /// Shortcut for the top or centre of a bone, with no side offset.
        /// </summary>
        public static Vector2 GetBonePosition(Character C, String BoneName, Boolean top)
        {
            return GetBonePosition(C, BoneName, top, false, 0);
        }

        /// <summary>
        /// Returns a bone's world position. A dead ragdoll bone returns its physics body position
        /// directly. Otherwise the animated bone position is taken, optionally moved to the
        /// texture's top edge, side edge or corner, mirrored for facing, scaled, converted to sim
        /// units, rotated by the body and added to the body position. An empty name or unknown bone
        /// returns Vector2.Zero.
        /// </summary>
        public static Vector2 GetBonePosition(Character C, String BoneName, Boolean top, Boolean side, Single Offset)
        {
            Demina.AnimationPlayer animationPlayer = C.animationPlayer;
            if (String.IsNullOrEmpty(BoneName))
                return Vector2.Zero;
            if (C.State == CharacterState.DEAD && C.BoneBodies != null)
                if (C.BoneBodies.ContainsKey(BoneName))
                    return C.BoneBodies[BoneName].Position;
            // The blend player is used while the main player has a blended animation, so positions
            // follow the pose being drawn.
            if (C.animationPlayer.BlendedAnimation != null)
                animationPlayer = C.animationPlayerBlend;
            else
                animationPlayer = C.animationPlayer;
            Int32 index = animationPlayer.GetBoneTransformIndex(BoneName);
            if (index == -1)
            {
                // The missing-bone message is logged only when GestureAnimation is earlier than
                // the current time.
                if (C.GestureAnimation < C.Engine.Time)
                    C.Engine.AddDevConsoleText("No bone found: " + BoneName);
                return Vector2.Zero;
            }
            Vector2 pos = animationPlayer.BoneTransformations[index].Position;
            if (top || side)
            {
                // The texture drawn for the bone in the current keyframe gives its size. A skin
                // replacement with the same name takes priority.
                List<Demina.TextureEntry> tex = animationPlayer.currentAnim.Textures;
                Int32 textureIndex = animationPlayer.currentAnim.Keyframes[animationPlayer.currentKeyframeIndex].Bones[index].TextureIndex;
                Demina.TextureEntry te = tex[textureIndex];
                if (animationPlayer.SkinReplacements.ContainsKey(tex[textureIndex].Name))
                    te = animationPlayer.SkinReplacements[tex[textureIndex].Name];
                // Half the texture size, minus Offset, is rotated by the bone's rotation and
                // subtracted. For example, with top only, a 40 px tall texture and Offset 0, the
                // point moves by (0,20) rotated.
                if (top)
                    if (side)
                        pos -= Util.RotateZ(new Vector2(-(te.TextureBounds.Original.X / 2F) - Offset, (te.TextureBounds.Original.Y / 2F) - Offset), animationPlayer.BoneTransformations[index].Rotation);
                    else
                        pos -= Util.RotateZ(new Vector2(0, (te.TextureBounds.Original.Y / 2F) - Offset), animationPlayer.BoneTransformations[index].Rotation);
                else
                    pos -= Util.RotateZ(new Vector2(-(te.TextureBounds.Original.X / 2F) - Offset, 0), animationPlayer.BoneTransformations[index].Rotation);
            }
            // Mirroring happens after the edge offset, so the offset flips with the character.
            if (C.FacingLeft)
                pos.X = -pos.X;
            return C.Body.Position + Util.RotateZ(ConvertUnits.ToSimUnits(pos * C.AnimationScale), C.Rotation);
        }

        /// <summary>
        /// Returns a bone's animation-space rotation, with no facing or body rotation applied.
        /// Unlike GetBonePosition, it uses the blend player whenever one exists, not only while
        /// blending. An empty or unknown bone name returns 0.
        /// </summary>
        public static Single GetBoneRotation(Character C, String BoneName)
        {
            if (String.IsNullOrEmpty(BoneName))
                return 0;
            if (C.animationPlayerBlend != null)
            {
                Int32 blendIndex = C.animationPlayerBlend.GetBoneTransformIndex(BoneName);
                if (blendIndex == -1)
                {
                    C.Engine.AddDevConsoleText("No bone found:" + BoneName);
                    return 0;
                }
                else
                    return C.animationPlayerBlend.BoneTransformations[blendIndex].Rotation;
            }
            else
            {
                Int32 index = C.animationPlayer.GetBoneTransformIndex(BoneName);
                if (index == -1)
                {
                    C.Engine.AddDevConsoleText("No bone found:" + BoneName);
                    return 0;
                }
                else
                    return C.animationPlayer.BoneTransformations[index].Rotation;
            }
        }
    }
}
