using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Quasatia.Physics.Dynamics;
using Quasatia.Play;
using Path = System.IO.Path;

namespace Quasatia
{
    /// <summary>
    /// A level file: the entities placed in it.
    /// </summary>
    [Serializable]
    public class Level
    {
        public List<Entity> Entities = new List<Entity>();
    }

    /// <summary>
    /// Levels: loading, the entity lists, triggers and events, and the level scripts.
    /// </summary>
    public partial class Engine
    {
        /// <summary>
        /// Where level files are read from, by level name.
        /// </summary>
        public static string LevelsPath = Path.Combine(AppContext.BaseDirectory, "Content", "Levels");
        public static XmlSerializer LevelSerializer = new XmlSerializer(typeof(Level));
        public static XmlSerializer SavedGameSerializer = new XmlSerializer(typeof(SavedGame));

        public List<string> LevelTriggers = new List<string>();
        public List<LevelScript> LevelScripts = new List<LevelScript> { new Apollo(), new Athena(), new OlympusGates(), new Zeus() };
        private Level _loadedLevel;
        private List<string> _loadedTriggers;
        private bool _loadedFromSave;
        private int _lastID;
        public const float CharacterHeight = 3f;

        public Engine()
        {
            instance = this;
            physicsSimLock = new object();
            World = new World(Vector2.Zero);
            World.JointBroken += Projectiles.WeldJoint_Broke;
            Entities = new List<Entity>();
            CharacterList = new List<Character>();
            GameObjectsList = new List<GameObject>();
            WaypointList = new List<GameObject>();
            Spawnpoints = new List<GameObject>();
            SoundEffectEntities = new List<SoundEffectEnt>();
            LevelScriptObjectiveEntities = new List<Entity>();
            OffScreenRemoveEntities = new List<Entity>();
            EntityTagDict = new Dictionary<string, List<Entity>>();
            DelayedEvents = new List<DelayedEvent>();
            WeaponAlerts = new List<WeaponAlert>();
            LocalPlayers = new List<Character>();
            PossiblePlayers = new List<Character>();
            BotPlayers = new List<Character>();
            NetPlayers = new List<Character>();
            ItemSelectItems = new List<ItemBuy>();
            FoundRecipes = new List<string>();
            Minimap = new Minimap();
            DebugView = new DebugViewXNA();
            listener = new AudioListener();
            LevelSection = new LevelSection();
            SavedGame = new SavedGame();
            Network = new NetworkManager(this);
        }

        public ScreenManager _screenManager
        {
            get { return ScreenManager; }
        }

        /// <summary>
        /// The level named by Levelname is loaded and started; a client waits for its host.
        /// </summary>
        public override void LoadContent()
        {
            instance = this;
            input = ScreenManager.Input;
            Spritebatch = ScreenManager.SpriteBatch;
            Camera = new Camera2D(ScreenManager.GraphicsDevice, ScreenManager.ScreenSize);
            HudShader = ScreenManager.Content.Load<Effect>("HudShader");
            // The map's shop and switch icons, which the interact prompts show too.
            Minimap.map_store_item = ScreenManager.UIDict["map-store-item"];
            Minimap.map_store_weapon = ScreenManager.UIDict["map-store-weapon"];
            Minimap.map_store_potion = ScreenManager.UIDict["map-store-potion"];
            Minimap.map_store_armor = ScreenManager.UIDict["map-store-armor"];
            Minimap.map_store_blackmarket = ScreenManager.UIDict["map-store-blackmarket"];
            Minimap.map_store_trainer = ScreenManager.UIDict["map-store-trainer"];
            Minimap.map_switch = ScreenManager.UIDict["map-switch"];
            if (isClient)
                return;
            OpenLevel();
        }

        /// <summary>
        /// The game screen goes: a host stops listening and its connections, or a client's, close.
        /// </summary>
        public override void UnloadContent()
        {
            Network.Stop();
        }

        /// <summary>
        /// Opens the level Levelname names: read, the last one cleared, processed and started.
        /// </summary>
        public void OpenLevel()
        {
            LoadLevel(Levelname);
            ClearLevel();
            ProcessLevel();
            StartLevel();
        }

        /// <summary>
        /// Reads the level: as the saved game left it, else its level file.
        /// </summary>
        public void LoadLevel(string Levelname)
        {
            SavedLevel saved = SavedGame.Levels.Find(l => l.Levelname == Levelname);
            _loadedFromSave = saved != null;
            if (saved != null)
            {
                _loadedLevel = new Level { Entities = saved.Entities };
                _loadedTriggers = new List<string>(saved.Triggers);
                return;
            }
            using (FileStream stream = File.OpenRead(Path.Combine(LevelsPath, Levelname + ".xml")))
                _loadedLevel = (Level)LevelSerializer.Deserialize(stream);
            _loadedTriggers = new List<string>();
        }

        /// <summary>
        /// Removes every entity, and the level's triggers and script; the player goes on to the
        /// next level, its rise over (an online host's comes again with its bots). The level
        /// becomes the last level.
        /// </summary>
        public void ClearLevel()
        {
            ScreenManager.LastLevel = Levelname;
            Character player = isHost ? null : Player;
            foreach (Entity ent in Entities.ToArray())
                RemoveEntity(ent);
            Player = player;
            if (Player != null)
                Player.DivineRise = 0;
            World = new World(World.Gravity);
            World.JointBroken += Projectiles.WeldJoint_Broke;
            LevelTriggers.Clear();
            DelayedEvents.Clear();
            CurrentLevelScript = null;
            ItemSelect = null;
            _lastID = 0;
        }

        /// <summary>
        /// Adds the loaded level's entities; a player carried from the last level takes the place
        /// of the level's own.
        /// </summary>
        public void ProcessLevel()
        {
            Character carried = Player;
            Player = null;
            LevelTriggers.AddRange(_loadedTriggers);
            foreach (Entity ent in _loadedLevel.Entities)
                _lastID = Math.Max(_lastID, ent.ID);
            foreach (Entity ent in _loadedLevel.Entities)
            {
                if (carried != null && ent is Character && ((Character)ent).Player)
                {
                    carried.Position = ent.Position;
                    continue;
                }
                AddEntity(ent);
            }
            if (carried != null)
                AddEntity(carried);

            // Links saved as IDs become the entities they name; an object with waypoint links
            // is a waypoint.
            foreach (GameObject G in GameObjectsList)
            {
                if (G.WaypointIDList != null && G.WaypointIDList.Count > 0)
                {
                    WaypointList.Add(G);
                    G.WaypointList = G.WaypointIDList.Select(id => Entities.Find(e => e.ID == id)).OfType<GameObject>().ToList();
                }
                if (G.TransformWith != null)
                    G.TransformWithIngame = G.TransformWith.Select(id => Entities.Find(e => e.ID == id)).Where(e => e != null).ToList();
            }
        }

        /// <summary>
        /// The player goes to the startpoint (the entity tagged StartpointTag, else "Start"); a
        /// level resumed from the saved game with no startpoint keeps the player where it was.
        /// Then the level script starts.
        /// </summary>
        public void StartLevel()
        {
            if (Player != null && (StartpointTag != null || !_loadedFromSave))
            {
                Entity start = EntityByTagOrID(StartpointTag ?? "Start");
                if (start != null)
                    Player.Position = start.Position;
            }
            // The camera starts on the player.
            if (Player != null)
            {
                Camera.Position = ConvertUnits.ToDisplayUnits(Player.Position);
                Camera.Jump2Target();
            }

            CurrentWorldmapSection = null;
            CurrentSinglePlayerMap = null;
            if (ScreenManager.SingleplayerSettings != null)
                foreach (WorldmapSection section in ScreenManager.SingleplayerSettings.WorldmapSections)
                    foreach (SinglePlayerMap map in section.Maps)
                        if (map.FileName == Levelname)
                        {
                            CurrentWorldmapSection = section;
                            CurrentSinglePlayerMap = map;
                        }
            CurrentLevelScript = CurrentWorldmapSection == null ? null : LevelScripts.Find(s => s.Section == CurrentWorldmapSection.Name);

            MapTime = 0;
            // Each map autosaves once.
            AutoSaved = false;
            SavedGame.CurrentLevel = Levelname;
            ScreenManager.CurrentLevel = Levelname;
            if (CurrentLevelScript != null)
            {
                CurrentLevelScript.LoadContent(this);
                foreach (Entity ent in Entities.ToArray())
                    CurrentLevelScript.SetupFunctions(ent);
                CurrentLevelScript.StartLevel(this);
            }
            StartedGame = true;
        }

        public void AddEntity(Entity Ent)
        {
            AddEntity(Ent, false);
        }

        /// <summary>
        /// Puts the entity into the lists the game reads, gives it its class and a body, and,
        /// once the level runs, the level script's functions. Network is set for a player that
        /// joined over the network.
        /// </summary>
        public void AddEntity(Entity Ent, bool Network)
        {
            Ent.Engine = this;
            if (Ent.ID == 0)
                Ent.ID = ++_lastID;
            if (Ent.StartPosition == Vector2.Zero)
                Ent.StartPosition = Ent.Position;
            Entities.Add(Ent);
            if (!string.IsNullOrEmpty(Ent.Tag))
            {
                if (!EntityTagDict.ContainsKey(Ent.Tag))
                    EntityTagDict[Ent.Tag] = new List<Entity>();
                EntityTagDict[Ent.Tag].Add(Ent);
            }

            Vector2 size = new Vector2(Ent.Height / 2, Ent.Height);
            BodyType bodyType = BodyType.Static;
            if (Ent is Character)
            {
                Character C = (Character)Ent;
                if (!Classes.CharacterClasses.ContainsKey(C.Classname))
                    ScreenManager.LoadClasses.LoadCharacterFile(C.Classname);
                C.Class = Classes.CharacterClasses[C.Classname];
                if (C.MaxHealth == 0)
                    C.MaxHealth = C.Class.Health;
                if (C.Health == 0 && C.State != CharacterState.DEAD)
                    C.Health = C.MaxHealth;
                C.AIState = C.AIState_Start;
                CharacterList.Add(C);
                // In a local deathmatch every character is a player; on the host, the first
                // character that is neither a bot nor a client is the host's own.
                if (LocalDMMode || (isHost && Player == null && C.BotID == 0 && C.NetID == 0))
                    C.Player = true;
                if (C.Player && Player == null)
                    Player = C;
                // The first local deathmatch player is driven by the keys and the first gamepad,
                // the next by the following gamepads.
                else if (LocalDMMode)
                {
                    C.GamepadPlayer = LocalPlayers.Count + 1;
                    LocalPlayers.Add(C);
                }
                // A player has its dialogue player too, which the game screen's cursor reads.
                if (C.Class.DialogType != null || C.Player)
                    SetupDialog(C);
                // A character made without a height, as the game makes its players, stands
                // this tall.
                if (C.Height == 0)
                    C.Height = CharacterHeight;
                size = new Vector2(C.Height / 2, C.Height);
                // A new character takes its class's default items and its own starting objects.
                if (!C.ItemsGiven)
                {
                    C.ItemsGiven = true;
                    foreach (string item in (C.Class.DefaultItems ?? new List<string>()).Concat(C.StartingObjects ?? new List<string>()))
                        InventoryFunc.AddItem(C, item);
                }
                bodyType = BodyType.Dynamic;
            }
            else if (Ent is GameObject)
            {
                GameObject G = (GameObject)Ent;
                G.Class = ScreenManager.LoadClasses.FindGameObjectClass(G.Classfile);
                if (G.Class.PickupItem != null || G.Class.PickupBaseFile)
                    G.Pickup = G.Class;
                GameObjectsList.Add(G);
                if (G.Class.Type == GameObjectType.SPAWNPOINT || G.Class.Type == GameObjectType.SPAWNPOINT_RED || G.Class.Type == GameObjectType.SPAWNPOINT_BLUE)
                    Spawnpoints.Add(G);
                size = new Vector2(G.Class.Width, G.Class.Height);
                if (G.Height == 0)
                    G.Height = G.Class.Height;
                if (G.Class.Type == GameObjectType.DOOR)
                    G.Interact = OFunc.DoorInteract;
                // An object of a breakable class gets its breakable body, as Apollo's death breaks.
                if (G.Class.BreakableBody)
                    G.BreakableBody = new BreakableBody();
            }
            else if (Ent is SoundEffectEnt)
                SoundEffectEntities.Add((SoundEffectEnt)Ent);

            if (size.Y > 0)
            {
                Body body = new Body(World);
                body.BodyType = bodyType;
                body.Position = Ent.Position;
                body.Rotation = Ent.Rotation;
                body.UserData = Ent;
                new Fixture(body, size.X, size.Y);
                Ent.Body = body;
                Ent.OriginalMass = body.Mass;
                // With no art a character has no bones; its own body is the one body of its
                // corpse where DeathFade picks them, and its weapon and shield bones, where its
                // drops fall.
                if (Ent is Character && ((Character)Ent).BoneBodyList.Count == 0)
                {
                    ((Character)Ent).BoneBodyList.Add(body);
                    ((Character)Ent).BoneBodies["weapon"] = ((Character)Ent).BoneBodies["shield"] = body;
                }
            }

            if (StartedGame && CurrentLevelScript != null)
                CurrentLevelScript.SetupFunctions(Ent);
            // An object that a host's match adds once the level runs reaches its clients.
            if (StartedGame && isHost && Ent is GameObject)
                this.Network.ServerObjectAdded((GameObject)Ent);
        }

        public void RemoveEntity(Entity Ent)
        {
            Entities.Remove(Ent);
            OffScreenRemoveEntities.Remove(Ent);
            LevelScriptObjectiveEntities.Remove(Ent);
            if (!string.IsNullOrEmpty(Ent.Tag) && EntityTagDict.ContainsKey(Ent.Tag))
                EntityTagDict[Ent.Tag].Remove(Ent);
            if (Ent is Character)
            {
                CharacterList.Remove((Character)Ent);
                if (Ent == Player)
                    Player = null;
            }
            else if (Ent is GameObject)
            {
                GameObjectsList.Remove((GameObject)Ent);
                WaypointList.Remove((GameObject)Ent);
                Spawnpoints.Remove((GameObject)Ent);
                // The host's clients take it away too.
                if (isHost)
                    Network.ServerObjectRemoved((GameObject)Ent);
            }
            else if (Ent is SoundEffectEnt)
                SoundEffectEntities.Remove((SoundEffectEnt)Ent);
            if (Ent.Body != null)
            {
                Vector2 position = Ent.Body.Position;
                // A character's own body, standing for its bones, goes too; AddEntity gives the new one.
                if (Ent is Character)
                    ((Character)Ent).BoneBodyList.Remove(Ent.Body);
                World.RemoveBody(Ent.Body);
                Ent.Body = null;
                Ent.Position = position;
            }
        }

        /// <summary>
        /// Places a new object of the class; Network is set when the object came over the network.
        /// </summary>
        public GameObject SpawnObject(string Classfile, Vector2 Position, bool Network)
        {
            GameObject G = new GameObject();
            G.Classfile = Classfile;
            G.Position = Position;
            AddEntity(G, Network);
            return G;
        }

        /// <summary>
        /// The first entity with the tag, else the entity with that ID.
        /// </summary>
        public Entity EntityByTagOrID(string TagOrID)
        {
            List<Entity> tagged;
            if (EntityTagDict.TryGetValue(TagOrID, out tagged) && tagged.Count > 0)
                return tagged[0];
            int id;
            if (int.TryParse(TagOrID, out id))
                return Entities.Find(e => e.ID == id);
            return null;
        }

        public Character CharacterByClassTag(string ClassTag)
        {
            return CharacterList.Find(c => c.Class.ClassTag == ClassTag);
        }

        public bool IsTriggered(string Trigger)
        {
            return LevelTriggers.Contains(Trigger) || SavedGame.WorldTriggers.Contains(Trigger);
        }

        /// <summary>
        /// Also counts the triggers the character set on itself.
        /// </summary>
        public bool IsTriggered(string Trigger, Character C)
        {
            return IsTriggered(Trigger) || (C != null && C.SelfTriggered.Contains(Trigger));
        }

        /// <summary>
        /// A level trigger lasts while the level is kept in the saved game.
        /// </summary>
        public void AddLevelTrigger(string Trigger)
        {
            if (LevelTriggers.Contains(Trigger))
                return;
            Triggered(Trigger);
            LevelTriggers.Add(Trigger);
        }

        /// <summary>
        /// A world trigger lives in the saved game, so every level sees it.
        /// </summary>
        public void AddWorldTrigger(string Trigger)
        {
            if (SavedGame.WorldTriggers.Contains(Trigger))
                return;
            Triggered(Trigger);
            SavedGame.WorldTriggers.Add(Trigger);
        }

        /// <summary>
        /// The hooks hear a trigger before it is set, as SpecialTriggers and Zeus.Trigger test.
        /// </summary>
        private void Triggered(string Trigger)
        {
            SpecialTriggers(Trigger);
            if (CurrentLevelScript != null)
                CurrentLevelScript.Trigger(this, Trigger);
        }

        public void RemoveLevelTrigger(string Trigger)
        {
            LevelTriggers.Remove(Trigger);
        }

        public void RunEvent(Character C, Event Ev)
        {
            RunEvent(C, Ev, false);
        }

        /// <summary>
        /// Carries out the event for the character. Delayed is set when the event's delay has
        /// already passed (DelayedEvents).
        /// </summary>
        public void RunEvent(Character C, Event Ev, bool Delayed)
        {
            if (Ev == null)
                return;
            if (!string.IsNullOrEmpty(Ev.IsTriggered) && !IsTriggered(Ev.IsTriggered, C))
                return;
            if (!string.IsNullOrEmpty(Ev.IsNotTriggered) && IsTriggered(Ev.IsNotTriggered, C))
                return;
            if (!Delayed && Ev.Delay > 0)
            {
                DelayedEvents.Add(new DelayedEvent { Character = C, Trigger = Ev, Time = Time + Ev.Delay });
                return;
            }
            if (Ev.DeveloperModeEvent != null && ScreenManager.GameConfig.DeveloperMode)
                RunEvent(C, Ev.DeveloperModeEvent);

            Soundtrack music = ScreenManager.Soundtrack;
            if (!string.IsNullOrEmpty(Ev.TriggeredMusic))
            {
                music.TriggeredMusic = Ev.TriggeredMusic;
                music.TriggeredMusicKeepOnReturn = Ev.TriggeredMusicKeepOnReturn;
            }
            if (Ev.RemoveTriggeredMusic)
                music.TriggeredMusic = null;
            if (Ev.IntenseCombatMusic)
                music.IntenseCombat = true;
            if (Ev.RemoveIntenseCombatMusic)
                music.IntenseCombat = false;
            if (Ev.CombatMusicTime > 0)
                music.CombatTime = (int)Ev.CombatMusicTime;
            if (Ev.VictoryMusicTime > 0)
                music.VictoryTime = Time + Ev.VictoryMusicTime;
            if (!string.IsNullOrEmpty(Ev.PlaySound))
                PlaySound(Ev.PlaySound, C);
            if (!string.IsNullOrEmpty(Ev.PlayCharacterSound) && C != null)
                PlayCharacterSound(Ev.PlayCharacterSound, C, 1, C.Class);

            if (!string.IsNullOrEmpty(Ev.AddTrigger))
                AddLevelTrigger(Ev.AddTrigger);
            if (!string.IsNullOrEmpty(Ev.AddWorldTrigger))
                AddWorldTrigger(Ev.AddWorldTrigger);
            if (!string.IsNullOrEmpty(Ev.AddSelfTrigger) && C != null && !C.SelfTriggered.Contains(Ev.AddSelfTrigger))
                C.SelfTriggered.Add(Ev.AddSelfTrigger);
            if (!string.IsNullOrEmpty(Ev.TriggerToRun))
                AddLevelTrigger(Ev.TriggerToRun);
            if (!string.IsNullOrEmpty(Ev.TurnOffTriggers))
                RemoveLevelTrigger(Ev.TurnOffTriggers);
            if (!string.IsNullOrEmpty(Ev.TurnOffWorldTriggers))
                SavedGame.WorldTriggers.Remove(Ev.TurnOffWorldTriggers);
            if (!string.IsNullOrEmpty(Ev.TurnOffSelfTriggers) && C != null)
                C.SelfTriggered.Remove(Ev.TurnOffSelfTriggers);
            if (!string.IsNullOrEmpty(Ev.SetCustomAnimation) && C != null)
                CFunc.SetCustomAnimation(C, Ev.SetCustomAnimation);
            if (Ev.SlowMoTime > 0)
                SlowmoEventTime = Time + Ev.SlowMoTime;

            // No command language is defined for the console, so it only shows the command.
            if (!string.IsNullOrEmpty(Ev.ConsoleCommand))
                ScreenManager.console.AddText(Ev.ConsoleCommand);
            if (!string.IsNullOrEmpty(Ev.ConsoleMessage))
                AddConsoleText(Ev.ConsoleMessage);
            if (!string.IsNullOrEmpty(Ev.ConsoleMessageObjectiveText))
                AddConsoleText(Ev.ConsoleMessageObjectiveText, true, false, ConsoleTextType.ObjectiveText, Ev.ConsoleMessageObjectiveTextRemoveTrigger);
            if (!string.IsNullOrEmpty(Ev.MessageBoxMessage))
                ScreenManager.AddScreen(new MessageBoxScreen(Ev.MessageBoxMessage) { ReturnToMainMenu = false });
            if (!string.IsNullOrEmpty(Ev.MessageBoxMessage_ObjectClass))
                ScreenManager.AddScreen(new MessageBoxScreen(Ev.MessageBoxMessage_ObjectClass) { ReturnToMainMenu = false });

            foreach (GameObject G in Matching<GameObject>(Ev.Seal))
                G.Sealed = true;
            foreach (GameObject G in Matching<GameObject>(Ev.UnSeal))
                G.Sealed = false;
            foreach (Entity E in Matching<Entity>(Ev.TurnOn))
            {
                if (E is GameObject)
                    ((GameObject)E).On = true;
                else
                    E.Disabled = false;
            }
            foreach (Entity E in Matching<Entity>(Ev.TurnOff))
            {
                if (E is GameObject)
                    ((GameObject)E).On = false;
                else
                    E.Disabled = true;
            }
            foreach (Entity E in Matching<Entity>(Ev.Remove))
                RemoveEntity(E);
            foreach (Entity E in Matching<Entity>(Ev.Disable))
                E.Disabled = true;
            foreach (Entity E in Matching<Entity>(Ev.Kill))
            {
                if (E is Character)
                    ((Character)E).Health = 0;
                else if (E is GameObject)
                    ((GameObject)E).Broken = true;
            }
            if (Ev.OpenLevels != null)
                foreach (string level in Ev.OpenLevels)
                    if (!SavedGame.OpenLevels.Contains(level))
                        SavedGame.OpenLevels.Add(level);
            if (Ev.RemoveOtherClassCharacters && C != null)
                foreach (Character other in CharacterList.ToArray())
                    if (other != Player && other.Classname != C.Classname)
                        RemoveEntity(other);
            if (Ev.SaveGame)
                AutoSave();

            RunEvent(C, Ev.SecondEvent);
        }

        /// <summary>
        /// The entities whose class file, class name, tag or ID is one of the names.
        /// </summary>
        private List<T> Matching<T>(List<string> Names) where T : Entity
        {
            if (Names == null)
                return new List<T>();
            return Entities.OfType<T>().Where(e => Names.Contains(e.Tag) || Names.Contains(e.ID.ToString())
                || (e is GameObject && Names.Contains(((GameObject)(Entity)e).Classfile))
                || (e is Character && Names.Contains(((Character)(Entity)e).Classname))).ToList();
        }
    }
}
