using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Quasatia.Physics.Dynamics;
using Quasatia.Play;
using Path = System.IO.Path;

namespace Quasatia
{
    /// <summary>
    /// The running level: each frame's update, saving and loading, level switches and sounds.
    /// </summary>
    public partial class Engine
    {
        public bool GameScreenFade;
        public float GameScreenFadeTransition = 1f;
        public bool SavePlayerOnClear;
        public bool AutoSaved;
        public List<ConsoleText> ConsoleTexts = new List<ConsoleText>();
        /// <summary>
        /// A character with nothing else to go by walks at this speed, in physics units a second.
        /// </summary>
        public const float WalkSpeed = 10f;

        /// <summary>
        /// Runs the physics stand-in's step, each entity's PreUpdate delegates and its own update,
        /// and the level script's Update.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // Single-player play is frozen while another screen has focus: only the screen moves on.
            if (!isHost && !isClient && otherScreenHasFocus)
                return;
            GameTime = gameTime;
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            RealTime += elapsed;
            Network.Update();
            if (!StartedGame || IsExiting)
                return;

            lock (physicsSimLock)
            {
                Time += elapsed * World.SlowMo;
                MapTime += elapsed * World.SlowMo;
                TotalGameTime += elapsed;
                // The host ends an online match once its time limit (in minutes) is up.
                if (isHost && TimeLimit != 0 && !EndedGame && MapTime >= TimeLimit * 60)
                {
                    EndedGame = true;
                    EndedGameTime = RealTime;
                }
                World.Step(elapsed);
                if (Player != null && input != null && !otherScreenHasFocus)
                {
                    bool throwHeld = Player.Controls.throwkey;
                    UpdatePlayerControls();
                    // The cursor's point in the world is the aim, which a client sends its host too.
                    Vector2 aim = Camera.ConvertScreenToWorld(input.Cursor);
                    Player.Controls.CursorX = aim.X;
                    Player.Controls.CursorY = aim.Y;
                    // A new press of Throw throws the weapon in hand toward the cursor; a client's
                    // host throws for it.
                    if (Player.Controls.throwkey && !throwHeld && !Player.InDialog && !isClient)
                        Throw(Player, aim);
                    UpdateFocus();
                    if (Player.Controls.interact_new && Player.FocusEntity != null && !Player.InDialog)
                        Interact();
                    foreach (Character local in LocalPlayers)
                        UpdateLocalPlayerControls(local);
                }

                foreach (Entity ent in Entities.ToArray())
                {
                    if (ent.Disabled || ent.Engine != this)
                        continue;
                    if (ent is Character)
                        UpdateCharacter((Character)ent);
                    else if (ent is GameObject && ((GameObject)ent).Projectile)
                    {
                        GameObject G = (GameObject)ent;
                        Projectiles.ProjectileUpdate(G);
                        ProjectileHit(G);
                        if (G.RemoveTime != 0 && G.RemoveTime < Time)
                            Projectiles.ProjectileDie(G);
                    }
                }
                // An object with a trigger name fires it, and its class's UseEvent, the first time
                // the player is inside its box.
                if (Player != null)
                    foreach (GameObject G in GameObjectsList.ToArray())
                        if (!string.IsNullOrEmpty(G.Trigger) && !IsTriggered(G.Trigger) && ObjectZoneCheckContains(G, Player.Position))
                        {
                            AddLevelTrigger(G.Trigger);
                            RunEvent(Player, G.Class.UseEvent);
                        }
                if (CurrentLevelScript != null)
                    CurrentLevelScript.Update(this);
                UpdateDialogs(gameTime);
            }
            if (Camera != null)
                Camera.Update(gameTime);
        }

        /// <summary>
        /// A character's update: whether it is off screen, its PreUpdate and Control delegates,
        /// death once its health is gone, and its Controls moving its body (walking; flying up and
        /// down too).
        /// </summary>
        public void UpdateCharacter(Character C)
        {
            // Off screen: outside what the camera shows.
            Vector2 onScreen = Camera.ConvertWorldToScreen(C.Position);
            C.OffScreen = onScreen.X < 0 || onScreen.Y < 0 || onScreen.X > ScreenManager.ScreenSize.X || onScreen.Y > ScreenManager.ScreenSize.Y;
            // With no bones, the hips and the shot are where the character is.
            C.HipsPosition = C.Position;
            C.ShotPosition = C.Position;
            if (C.PreUpdate != null)
                C.PreUpdate(C);
            if (C.Control != null)
                C.Control(C);
            if (C.ControlLogic != null)
                C.ControlLogic(C);
            if (C.State != CharacterState.DEAD && C.Health <= 0 && C.MaxHealth > 0)
                C.Die(C);
            if (C.State == CharacterState.DEAD)
            {
                // An animal's ragdoll bleeds from its broken joints.
                if (C.Class.Type == CharacterType.UNGULATE || C.Class.Type == CharacterType.VERMIN || C.Class.Type == CharacterType.BIRD
                    || C.Class.Type == CharacterType.DOG || C.Class.Type == CharacterType.FISH)
                    CFunc.AnimalRagDollDeadUpdate(C);
                // In a local match, and on a host, the dead come back after RespawnDelay.
                if ((LocalDMMode || isHost) && C.DieTime < Time - RespawnDelay)
                    Respawn(C);
                // A corpse fades out and goes at its RemoveTime; a player's body stays.
                else if (C.RemoveTime != 0 && C.RemoveTime <= Time && !C.Player)
                    RemoveEntity(C);
                else if (C.RemoveTime != 0)
                    CFunc.DeathFade(C);
                return;
            }
            // Its potions: those the level script sets, and those of the items in its hands.
            C.CurrentPotions = C.CurrentCodeSetPotions;
            if (C.MainInventory.CurrentItem != null)
                C.CurrentPotions |= C.MainInventory.CurrentItem.PotionType;
            if (C.OffhandInventory.CurrentItem != null)
                C.CurrentPotions |= C.OffhandInventory.CurrentItem.PotionType;
            // FLY makes it fly; without it a flier is back on the ground, and stops moving up or
            // down (walking keeps the vertical speed, and the stand-in has no gravity to end it).
            if ((C.CurrentPotions & PotionType.FLY) == PotionType.FLY)
                C.State = CharacterState.FLYING;
            else if (C.State == CharacterState.FLYING)
            {
                C.State = CharacterState.GROUND;
                if (C.Body != null)
                    C.Body.LinearVelocity = new Vector2(C.Body.LinearVelocity.X, 0);
            }
            // The physics stand-in has no ground contact: on the ground means not flying.
            C.LastOnground = C.State != CharacterState.FLYING;
            if (C.Body == null)
                return;

            Controls controls = C.Controls;
            float across = (controls.right ? 1 : 0) - (controls.left ? 1 : 0);
            float down = (controls.down ? 1 : 0) - (controls.up ? 1 : 0);
            if (across != 0)
                C.FacingLeft = across < 0;
            if (C.State == CharacterState.FLYING)
                C.Body.LinearVelocity = new Vector2(across, down) * C.Class.Maxspeed_Fly;
            else
                C.Body.LinearVelocity = new Vector2(across * WalkSpeed, C.Body.LinearVelocity.Y);
        }

        /// <summary>
        /// Seconds from a death to the respawn; an online corpse goes at 5.
        /// </summary>
        public const float RespawnDelay = 3f;

        /// <summary>
        /// A dead player of a match comes back at a spawnpoint of its colour with full health.
        /// </summary>
        public void Respawn(Character C)
        {
            C.State = CharacterState.GROUND;
            C.Health = C.MaxHealth;
            C.RemoveTime = 0;
            C.Color = Color.White;
            C.Position = SelectSpawnpoint(C.CharacterColorName);
            C.Body.LinearVelocity = Vector2.Zero;
            C.RespawnCount++;
        }

        /// <summary>
        /// How fast a thrown weapon flies, in physics units a second.
        /// </summary>
        public const float ThrowSpeed = 30f;

        /// <summary>
        /// The character throws the weapon in its hand toward Target: it leaves the inventory and
        /// flies, owned by the thrower, as a projectile of its class, gone RemoveAfterThrown
        /// seconds later when its class gives that. A class without a size has no body to fly
        /// with, and stays in hand.
        /// </summary>
        public void Throw(Character C, Vector2 Target)
        {
            GameObjectClass weapon = C.MainInventory.CurrentItem;
            if (weapon == null || weapon.NotThrowable || weapon.Height <= 0 || Target == C.Position)
                return;
            InventoryFunc.RemoveItem(C, weapon);
            GameObject G = SpawnObject(weapon.Classfile, C.Position, false);
            Launch(G, C, Vector2.Normalize(Target - C.Position) * ThrowSpeed);
            if (weapon.RemoveAfterThrown > 0)
                G.RemoveTime = Time + weapon.RemoveAfterThrown;
        }

        /// <summary>
        /// The object flies as Owner's projectile at Velocity: a throw, or on a client the host's.
        /// </summary>
        public void Launch(GameObject G, Character Owner, Vector2 Velocity)
        {
            G.Projectile = true;
            G.Owner = Owner;
            G.StartTime = Time;
            G.Body.BodyType = BodyType.Dynamic;
            G.Body.LinearVelocity = Velocity;
        }

        /// <summary>
        /// A projectile in flight that touches a living character other than its owner sticks in
        /// it by a weld joint (BodyA the projectile, BodyB the character, as WeldJoint_Broke reads
        /// them) and stops, and takes its class's MaxDamage from the character's health, once a
        /// character. Online in the team modes, it passes the owner's own colour.
        /// </summary>
        public void ProjectileHit(GameObject G)
        {
            if (G.WeldJoint != null || G.Body == null)
                return;
            foreach (Character C in CharacterList)
            {
                if (C == G.Owner || C.State == CharacterState.DEAD || C.Body == null)
                    continue;
                // A weapon hits a character once, though its joint breaks when the character moves.
                if (G.Projectile_HitList != null && G.Projectile_HitList.Contains(C))
                    continue;
                // Only online: offline, isFriendlyFire spares the owner's Team, which both local players share.
                if (QuasatiaNetworkMode == QuasatiaType.ONLINE && CFunc.isFriendlyFire(G.Owner, C))
                    continue;
                Vector2 apart = G.Body.Position - C.Body.Position;
                Vector2 reach = G.Body.FixtureList[0].HalfSize + C.Body.FixtureList[0].HalfSize;
                if (Math.Abs(apart.X) > reach.X || Math.Abs(apart.Y) > reach.Y)
                    continue;
                G.WeldJoint = new Physics.Dynamics.Joints.WeldJoint { BodyA = G.Body, BodyB = C.Body, WorldAnchorA = G.Body.Position, WorldAnchorB = G.Body.Position };
                World.AddJoint(G.WeldJoint);
                G.Body.LinearVelocity = Vector2.Zero;
                if (G.Projectile_HitList == null)
                    G.Projectile_HitList = new HashSet<Character>();
                G.Projectile_HitList.Add(C);
                // The host's clients stop their copy where it stuck.
                if (isHost)
                    Network.ServerObjectHit(G);
                // A client's health comes from its host.
                if (!isClient)
                    C.Health -= G.Class.MaxDamage;
                C.LastAttacker = G.Owner;
                C.LastAttackerWeapon = G.Class;
                C.LastHit = Time;
                return;
            }
        }

        /// <summary>
        /// The point where a line from From to To is first blocked (by a wall, a closed door, an
        /// unbroken object), or Vector2.Zero for a clear line. Self's and Target's own fixtures
        /// never block.
        /// </summary>
        public Vector2 Raycast(Vector2 From, Vector2 To, Body Self, Body Target)
        {
            SightRay ray = new SightRay();
            ray.self = Self;
            ray.target = Target;
            World.RayCast(ray.RayCallback, From, To);
            return ray.Blocked ? ray.Sight : Vector2.Zero;
        }

        /// <summary>
        /// Whether the position lies inside the zone object's box.
        /// </summary>
        public bool ObjectZoneCheckContains(GameObject Zone, Vector2 Position)
        {
            Vector2 half = new Vector2(Zone.Class.Width, Zone.Class.Height) / 2;
            Vector2 offset = Position - Zone.Position;
            return Math.Abs(offset.X) <= half.X && Math.Abs(offset.Y) <= half.Y;
        }

        /// <summary>
        /// Starts the fade to another level; the fade ends in QuasatiaGame.SwitchLevel, which
        /// keeps this level in the saved game and places the player at StartTag.
        /// </summary>
        public void Switchmap(string Level, string StartTag, bool Fade)
        {
            LevelSwitch = Level;
            StartpointTag = StartTag;
            SavePlayerOnClear = true;
            GameScreenFade = true;
            if (!Fade)
                GameScreenFadeTransition = 0;
        }

        /// <summary>
        /// Waits out a level switch on its own thread, until SwitchLevel is done.
        /// </summary>
        public void BackgroundLoaderWorkerThread()
        {
            backgroundThreadExit.WaitOne();
        }

        /// <summary>
        /// The level as it is now: its triggers and its entities, the player among them when
        /// WithPlayer is set.
        /// </summary>
        public SavedLevel SaveLevel(bool WithPlayer)
        {
            SavedLevel saved = new SavedLevel();
            saved.Levelname = Levelname;
            saved.Triggers.AddRange(LevelTriggers);
            foreach (Entity ent in Entities)
                if (WithPlayer || ent != Player)
                    saved.Entities.Add(ent);
            return saved;
        }

        public static string SavedGameFile(string Profile, string Name)
        {
            return Path.Combine(ScreenManager.ProfilesPath, Profile, Name + ScreenManager.SavedGameExtension);
        }

        /// <summary>
        /// Writes the saved game, with this level as it is now, to the current profile.
        /// </summary>
        public void AutoSave()
        {
            AutoSaved = true;
            SavedGame.Levels.RemoveAll(l => l.Levelname == Levelname);
            SavedGame.Levels.Add(SaveLevel(true));
            SavedGame.TotalGameTime = TotalGameTime;
            SavedGame.CurrentLevel = Levelname;
            string profile = ScreenManager.CurrentProfile ?? ScreenManager.NewProfile();
            Directory.CreateDirectory(Path.Combine(ScreenManager.ProfilesPath, profile));
            using (FileStream stream = File.Create(SavedGameFile(profile, Levelname)))
                SavedGameSerializer.Serialize(stream, SavedGame);
            ScreenManager.SavedGameListRefreshNeeded = true;
        }

        public static SavedGame ReadSavedGame(string Profile, string Name)
        {
            using (FileStream stream = File.OpenRead(SavedGameFile(Profile, Name)))
                return (SavedGame)SavedGameSerializer.Deserialize(stream);
        }

        /// <summary>
        /// Starts the level again from the profile's newest save, or from its start when there is
        /// none.
        /// </summary>
        public void QuickLoad()
        {
            ScreenManager.SavedGameListRefreshNeeded = true;
            ScreenManager.GetCurrentProfileSavedGames();
            QuasatiaGame game;
            if (ScreenManager.SavedGameList.Count > 0)
                game = QuasatiaGame.FromSave(ReadSavedGame(ScreenManager.CurrentProfile, ScreenManager.SavedGameList[0]));
            else
                game = new QuasatiaGame(Levelname, false) { StartpointTag = StartpointTag };
            ScreenManager.RemoveScreen(this);
            ScreenManager.AddScreen(game);
        }

        public void PlaySound(string Cue, Entity Ent)
        {
            ScreenManager.SoundBank.PlayCue(Cue);
        }

        public void PlaySound(string Cue, Entity Ent, Vector2 Position)
        {
            ScreenManager.SoundBank.PlayCue(Cue);
        }

        public void PlaySound(string Cue, Entity Ent, float Volume, bool b1, bool b2)
        {
            ScreenManager.SoundBank.PlayCue(Cue);
        }

        public void PlaySound(string Cue, Entity Ent, float Volume, bool b1, bool b2, bool b3, Cue Previous, bool b4, out Cue Result)
        {
            Result = ScreenManager.SoundBank.GetCue(Cue);
            Result.Play();
        }

        public void AddConsoleText(string Text)
        {
            AddConsoleText(Text, false, ConsoleTextType.Normal);
        }

        public void AddConsoleText(string Text, bool Flash, ConsoleTextType Type)
        {
            AddConsoleText(Text, Flash, false, Type, null, null);
        }

        public void AddConsoleText(string Text, bool Flash, bool b2, ConsoleTextType Type, string TriggerToRemove)
        {
            AddConsoleText(Text, Flash, b2, Type, TriggerToRemove, null);
        }

        /// <summary>
        /// A line the game screen shows for a while; an objective line stays until its trigger
        /// is set.
        /// </summary>
        public void AddConsoleText(string Text, bool Flash, bool b2, ConsoleTextType Type, string TriggerToRemove, Texture2D Button)
        {
            // An objective line already shown is not added again.
            if (Type == ConsoleTextType.ObjectiveText)
                foreach (ConsoleText shown in ConsoleTexts)
                    if (shown.ConsoleTextType == Type && shown.Text == Text)
                        return;
            ConsoleText line = new ConsoleText();
            line.Text = Text;
            line.time = RealTime + 5;
            line.flashalpha = Flash ? 1 : 0;
            line.ConsoleTextType = Type;
            line.TriggerToRemove = TriggerToRemove;
            line.Button = Button;
            ConsoleTexts.Add(line);
        }

        public void AddDevConsoleText(string Text)
        {
            if (ScreenManager.GameConfig.DeveloperMode)
                AddConsoleText(Text);
        }

        /// <summary>
        /// A console line of the match, which a host's clients see too.
        /// </summary>
        public void AddNetworkConsoleText(string Text)
        {
            AddConsoleText(Text);
            if (isHost)
                Network.ServerConsoleText(Text);
        }
    }
}
