/*
 * Holds level helpers that other test classes use, and the level tests themselves. WriteLevel
 * serialises entities into a temporary levels folder, and StartLevel opens that level through a
 * one-entry chapter menu and returns its game screen. The tests cover start points, saving and
 * loading, level and world triggers, switching maps, and level scripts chosen by level name. They
 * also cover raycasts past doors, autosaving, potions and the in-game menu's pause. Each game.Run
 * action is one frame, so tests run empty actions to let time pass.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Quasatia.Play;
using Xunit;
using Path = System.IO.Path;

namespace Quasatia.Tests
{
    /// <summary>
    /// In the shared "Game" collection, so xUnit never runs these alongside the other tests using
    /// TestGame.Shared.
    /// </summary>
    [Collection("Game")]
    public class LevelTests
    {
        /// <summary>
        /// Writes a level file of the entities into a new levels folder.
        /// </summary>
        public static void WriteLevel(string name, params Entity[] entities)
        {
            // The levels path is moved to a new temporary folder only while it is still outside
            // the temp path, so later calls reuse that folder and a level written again under the
            // same name replaces the earlier file.
            if (!Engine.LevelsPath.StartsWith(Path.GetTempPath()))
                Engine.LevelsPath = Path.Combine(Path.GetTempPath(), "quasatia-levels-" + Guid.NewGuid().ToString("N"));
            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(Engine.LevelsPath);
            Level level = new Level();
            level.Entities.AddRange(entities);
            // File.Create overwrites any file of the same name.
            using (FileStream stream = File.Create(Path.Combine(Engine.LevelsPath, name + ".xml")))
                Engine.LevelSerializer.Serialize(stream, level);
        }

        public static Character Hero(float x)
        {
            // The player character, two high, standing on y = 0 at the given x.
            return new Character { Name = "Hero", Classname = "LDMPlayer", Player = true, Height = 2, Position = new Vector2(x, 0) };
        }

        /// <summary>
        /// A plain potion object whose tag serves as a start or arrival point.
        /// </summary>
        public static GameObject Marker(string tag, float x)
        {
            return new GameObject { Tag = tag, Classfile = @"Consumables\PotionHealth", Position = new Vector2(x, 0) };
        }

        /// <summary>
        /// Every call re-registers the four-high "test-door" class, replacing the previous entry.
        /// </summary>
        public static GameObject Door(string tag, float x, bool isSealed)
        {
            Classes.GameObjectClasses["test-door"] = new GameObjectClass { Type = GameObjectType.DOOR, Width = 1, Height = 4 };
            return new GameObject { Tag = tag, Classfile = "test-door", Sealed = isSealed, Position = new Vector2(x, 0) };
        }

        /// <summary>
        /// Starts the level from the chapter select entry and gives back its game screen.
        /// </summary>
        public static QuasatiaGame StartLevel(TestGame game, string level, string startTag)
        {
            QuasatiaGame screen = null;
            game.Run(() =>
            {
                MenuScreen chapters = new MenuScreen("Chapter Select");
                // The one entry is a Game entry carrying the level name and the start tag, which
                // may be null.
                chapters.AddMenuItem(level, false, level, EntryType.Game, startTag);
                game.ScreenManager.AddScreen(chapters);
                chapters.SelectEntry(chapters.Entries[0]);
                // Single fails unless selecting the entry left exactly one game screen on the
                // stack.
                screen = game.ScreenManager._screens.OfType<QuasatiaGame>().Single();
            });
            return screen;
        }

        [Fact]
        public void ALevelStartsAtItsStartpointAndComesBackAsSaved()
        {
            TestGame.NewDataFolder();
            // The hero is written at x = 0 with markers at 10 and 30; the start tag selects the
            // one at 30.
            WriteLevel("test-village", Hero(0), Marker("Start", 10), Marker("start-Act1", 30));
            TestGame game = TestGame.Shared;
            QuasatiaGame level = StartLevel(game, "test-village", "start-Act1");
            Assert.Equal(new Vector2(30, 0), level.Player.Position);

            game.Run(() =>
            {
                level.Player.Position = new Vector2(42, 0);
                level.AddLevelTrigger("door-opened");
                // Position (42, 0) and the door-opened trigger are autosaved before returning to
                // the main menu and loading the last save.
                level.AutoSave();
                game.Game.MainMenu();
                game.MainMenu.SelectEntry(game.MainMenu.Entries.First(e => e.Type == EntryType.LoadLastSave));
            });

            QuasatiaGame loaded = game.ScreenManager._screens.OfType<QuasatiaGame>().Single();
            // Loading builds a new game screen rather than reusing the old one.
            Assert.NotSame(level, loaded);
            Assert.Equal("test-village", loaded.Levelname);
            Assert.Equal(new Vector2(42, 0), loaded.Player.Position);
            Assert.True(loaded.IsTriggered("door-opened"));
        }

        [Fact]
        public void ATriggerObjectRunsItsEventWhenThePlayerEntersIt()
        {
            TestGame.NewDataFolder();
            // Using the plate seals the object tagged "gate" and adds the world trigger
            // "gate-sealed".
            Classes.GameObjectClasses["test-plate"] = new GameObjectClass
            {
                Width = 2,
                Height = 2,
                UseEvent = new Event { Seal = new System.Collections.Generic.List<string> { "gate" }, AddWorldTrigger = "gate-sealed" },
            };
            GameObject plate = new GameObject { Classfile = "test-plate", Trigger = "plate-pressed", Position = new Vector2(10, 0) };
            WriteLevel("test-gate", Hero(0), Door("gate", 5, false), plate);
            TestGame game = TestGame.Shared;
            QuasatiaGame level = StartLevel(game, "test-gate", null);
            bool sealedBefore = true;

            // Three frames: read the gate before anything happens, move the player onto the plate
            // at x = 10, then one frame for its event to run.
            game.Run(() => sealedBefore = ((GameObject)level.EntityByTagOrID("gate")).Sealed, () => level.Player.Position = new Vector2(10, 0), () => { });

            Assert.False(sealedBefore);
            Assert.True(((GameObject)level.EntityByTagOrID("gate")).Sealed);
            Assert.Contains("gate-sealed", level.SavedGame.WorldTriggers);
            Assert.True(level.IsTriggered("plate-pressed"));
        }

        [Fact]
        public void OlympusGatesStartedAtAct2HasItsTriggersAndOpensTheGate()
        {
            TestGame.NewDataFolder();
            // Starting "Agora-gate" at start-Act2 runs the OlympusGates script, which the asserts
            // check set the earlier acts' triggers, lit EndFire and enabled FireWall's body.
            WriteLevel("Agora-gate", Hero(0), Marker("start-Act2", 3), Door("EndFire", 50, false), Door("FireWall", 60, false));
            TestGame game = TestGame.Shared;
            QuasatiaGame level = StartLevel(game, "Agora-gate", "start-Act2");
            game.Run(() => { });

            Assert.IsType<OlympusGates>(level.CurrentLevelScript);
            Assert.True(level.IsTriggered("Act1-end") && level.IsTriggered("Act2-start") && level.IsTriggered("Act2-end"));
            Assert.True(((GameObject)level.EntityByTagOrID("EndFire")).On);
            Assert.True(level.EntityByTagOrID("FireWall").Body.Enabled);
        }

        [Fact]
        public void TriggersOutliveALevelSwitchAndTheLevelComesBackAsLeft()
        {
            TestGame.NewDataFolder();
            // test-a has its own Start at x = 1 and an arrival point "from-b" at x = 7.
            WriteLevel("test-a", Hero(0), Marker("Start", 1), Marker("from-b", 7));
            WriteLevel("test-b", Hero(0), Marker("Start", 2));
            TestGame game = TestGame.Shared;
            QuasatiaGame level = StartLevel(game, "test-a", null);
            Assert.Equal(new Vector2(1, 0), level.Player.Position);
            bool back = false;

            // The same game screen loads test-b and then test-a again; the level trigger belongs
            // to test-a, while the world trigger carries across maps.
            game.Run(() =>
            {
                level.AddLevelTrigger("a-lever");
                level.AddWorldTrigger("met-zeus");
                level.Switchmap("test-b", "Start", false);
            }, () => { }, () =>
            {
                Assert.Equal("test-b", level.Levelname);
                Assert.False(level.IsTriggered("a-lever"));
                Assert.True(level.IsTriggered("met-zeus"));
                // Coming back to test-a at from-b should restore its level trigger and put the
                // player at (7, 0).
                level.Switchmap("test-a", "from-b", false);
            }, () => { }, () => back = true);

            // Setting back in the last action shows that all five frames ran.
            Assert.True(back);
            Assert.Equal("test-a", level.Levelname);
            Assert.True(level.IsTriggered("a-lever"));
            Assert.Equal(new Vector2(7, 0), level.Player.Position);
        }

        [Fact]
        public void ADivineRisePickupLiftsThePlayerToItsMap()
        {
            TestGame.NewDataFolder();
            // Picking up the relic gives the potion and starts a rise to the "arrive" point on
            // test-olympus.
            Classes.GameObjectClasses["test-relic"] = new GameObjectClass { Width = 1, Height = 1, PickupItem = @"Consumables\PotionHealth", DivineRiseMap = "test-olympus", DivineRiseTag = "arrive" };
            WriteLevel("test-relic", Hero(0), new GameObject { Classfile = "test-relic", Position = new Vector2(1, 0) });
            WriteLevel("test-olympus", Hero(0), Marker("arrive", 9));
            TestGame game = TestGame.Shared;
            QuasatiaGame level = StartLevel(game, "test-relic", null);
            float risen = 0;

            // A frame first: the rise holds the Time it began, which is 0 in the level's first one.
            game.Run(() => { }, () =>
            {
                // Focus is updated first so that Interact, with PICKUP forced, works on the relic
                // beside the hero at x = 1.
                level.UpdateFocus();
                level.Player.InteractType = InteractType.PICKUP;
                level.Interact();
            });
            // The rise takes 2 s of its half-speed time, then the long fade.
            for (int i = 0; i < 12 && level.Levelname != "test-olympus"; i++)
                game.Run(Enumerable.Repeat<Action>(() => risen = Math.Min(risen, level.Player.Position.Y), 50).ToArray());

            Assert.True(risen < 0);
            Assert.Equal("test-olympus", level.Levelname);
            Assert.Equal(new Vector2(9, 0), level.Player.Position);
        }

        [Fact]
        public void ThePlayerGoesThroughALevelDoorWithItsHealthItemsAndCoins()
        {
            TestGame.NewDataFolder();
            // Going through the door loads test-door-b and places the player at its "arrive"
            // marker at x = 9.
            Classes.GameObjectClasses["test-level-door"] = new GameObjectClass { Type = GameObjectType.LEVELDOOR, Width = 1, Height = 4 };
            WriteLevel("test-door-a", Hero(0), new GameObject { Classfile = "test-level-door", ToLevelname = "test-door-b", DoorID = "arrive", Position = new Vector2(1, 0) });
            WriteLevel("test-door-b", Hero(0), Marker("arrive", 9));
            TestGame game = TestGame.Shared;
            QuasatiaGame level = StartLevel(game, "test-door-a", null);
            Character hero = level.Player;

            game.Run(() =>
            {
                // Health, coins and an item are set before interacting, so the asserts can show
                // they came through the door.
                hero.MaxHealth = hero.Health = 60;
                InventoryFunc.GiveCoins(hero, 25);
                InventoryFunc.AddItem(hero, @"Consumables\PotionHealth");
                level.UpdateFocus();
                hero.InteractType = InteractType.LEVELDOOR;
                level.Interact();
            });
            // Sixty empty frames give the level change time to finish.
            game.Run(Enumerable.Repeat<Action>(() => { }, 60).ToArray());

            Assert.Equal("test-door-b", level.Levelname);
            // Only the arriving hero is a character in the new level; the Hero written into
            // test-door-b does not appear.
            Assert.Same(hero, Assert.Single(level.CharacterList));
            Assert.Equal(new Vector2(9, 0), hero.Position);
            // The hero's bone bodies hold just its main body after the move.
            Assert.Same(hero.Body, Assert.Single(hero.BoneBodyList));
            Assert.Equal(60, hero.Health);
            Assert.Equal(25, hero.Coins);
            Assert.Equal(@"Consumables\PotionHealth", hero.MainInventory.CurrentItem.Classfile);
        }

        [Fact]
        public void SpawnedObjectsAreFoundByTagOrID()
        {
            TestGame.NewDataFolder();
            WriteLevel("test-spawn", Hero(0), Marker("Start", 1));
            TestGame game = TestGame.Shared;
            QuasatiaGame level = StartLevel(game, "test-spawn", null);
            GameObject spawned = null;

            // The spawned potion gets an ID, and the asserts look it up by that ID as a string.
            game.Run(() => spawned = level.SpawnObject(@"Consumables\PotionHealth", new Vector2(3, 4), false));

            Assert.Same(spawned, level.EntityByTagOrID(spawned.ID.ToString()));
            Assert.Same(level.Player, level.EntityByTagOrID(level.Player.ID.ToString()));
            Assert.Contains(spawned, level.GameObjectsList);
            // An unknown tag or ID gives null.
            Assert.Null(level.EntityByTagOrID("no-such-tag"));
            Assert.NotEqual(level.Player.ID, spawned.ID);
        }

        [Fact]
        public void RaycastIsBlockedByASealedOrClosedDoorAndClearPastAnOpenOne()
        {
            TestGame.NewDataFolder();
            Classes.GameObjectClasses["test-boat"] = new GameObjectClass { Type = GameObjectType.BOAT, Width = 1, Height = 4 };
            // The boatman's class ignores boat collision, which the last raycast relies on.
            Classes.CharacterClasses["test-boatman"] = new CharacterClass { Health = 10, IgnoreBoatCollision = true };
            // All four doors start at x = 5 and are one wide, so a ray from x = 0 meets a door
            // face at x = 4.5.
            WriteLevel("test-doors", Hero(0), Door("sealed", 5, true), Door("closed", 5, false), Door("open", 5, false), Door("wall", 5, true),
                new GameObject { Tag = "boat", Classfile = "test-boat", Position = new Vector2(5, 60) },
                new Character { Tag = "boatman", Classname = "test-boatman", Height = 2, Position = new Vector2(0, 80) });
            TestGame game = TestGame.Shared;
            QuasatiaGame level = StartLevel(game, "test-doors", null);
            // openHit starts at One, so a result of Zero shows the raycast hit nothing.
            Vector2 sealedHit = Vector2.Zero, closedHit = Vector2.Zero, openHit = Vector2.One, wallHit = Vector2.Zero;

            game.Run(() =>
            {
                GameObject sealedDoor = (GameObject)level.EntityByTagOrID("sealed");
                GameObject closedDoor = (GameObject)level.EntityByTagOrID("closed");
                GameObject openDoor = (GameObject)level.EntityByTagOrID("open");
                // The closed and open doors are moved to their own rows at y = 20 and y = 40, so
                // each ray meets one door only.
                closedDoor.Position = new Vector2(5, 20);
                openDoor.Position = new Vector2(5, 40);
                sealedHit = level.Raycast(new Vector2(0, 0), new Vector2(10, 0), level.Player.Body, null);
                closedHit = level.Raycast(new Vector2(0, 20), new Vector2(10, 20), level.Player.Body, null);
                // Raised by its height, the open door is above the line.
                openDoor.Position = new Vector2(5, 36);
                openHit = level.Raycast(new Vector2(0, 40), new Vector2(10, 40), level.Player.Body, null);
                // One who sees through boats still sees a wall reached as far off as a boat.
                level.EntityByTagOrID("wall").Position = new Vector2(5, 60);
                level.EntityByTagOrID("boat").Layer = Layer.BACKGROUND;
                wallHit = level.Raycast(new Vector2(0, 60), new Vector2(10, 60), level.EntityByTagOrID("boatman").Body, null);
            });

            Assert.Equal(4.5f, sealedHit.X, 3);
            Assert.Equal(4.5f, closedHit.X, 3);
            Assert.Equal(Vector2.Zero, openHit);
            Assert.Equal(4.5f, wallHit.X, 3);
        }

        [Fact]
        public void ApolloScriptHearsItsTriggerAndUpdates()
        {
            TestGame.NewDataFolder();
            // A level named "Apollo" runs the Apollo script, which the test expects to remove the
            // PartySounds entity once triggered.
            WriteLevel("Apollo", Hero(0), new SoundEffectEnt { Tag = "PartySounds" });
            TestGame game = TestGame.Shared;
            QuasatiaGame level = StartLevel(game, "Apollo", null);

            // The trigger is added, then two frames let the script update and draw.
            game.Run(() => level.AddLevelTrigger("Apollo-Attacking"), () => { }, () => { });

            Assert.IsType<Apollo>(level.CurrentLevelScript);
            // The cutscene drew: no crash notice took the game screen away.
            Assert.Contains(level, game.ScreenManager._screens);
            Assert.Null(level.EntityByTagOrID("PartySounds"));
            Assert.True(level.Cutscene);
        }

        [Fact]
        public void TheDarknessGoesOnceApolloIsDead()
        {
            TestGame.NewDataFolder();
            // The high BodyRemoveTime means Apollo's corpse is not due for removal during the
            // test.
            Classes.CharacterClasses["test-apollo"] = new CharacterClass { Health = 100, BodyRemoveTime = 30 };
            WriteLevel("Apollo-upperpalace", Hero(0), new Character { Tag = "apollo", Classname = "test-apollo", Height = 2, Position = new Vector2(20, 0) },
                new Brush { Tag = "darkness", Color = Color.Black });
            TestGame game = TestGame.Shared;
            QuasatiaGame level = StartLevel(game, "Apollo-upperpalace", null);
            Brush darkness = null;

            game.Run(() =>
            {
                darkness = (Brush)level.EntityByTagOrID("darkness");
                // The trigger and Apollo's death are set in the same frame.
                level.AddLevelTrigger("ApolloNoLights");
                ((Character)level.EntityByTagOrID("apollo")).Health = 0;
            });
            // The darkness fades toward white a tenth a frame.
            for (int i = 0; i < 10 && !darkness.NonVisible; i++)
                game.Run(Enumerable.Repeat<Action>(() => { }, 25).ToArray());

            Assert.True(darkness.NonVisible);
        }

        [Fact]
        public void AthenaScriptTurnsTheSpinnersOnWithItsTrigger()
        {
            TestGame.NewDataFolder();
            // The Athena script works with the markers spin1 to spin3 and the sound entity
            // spinsound.
            WriteLevel("Athena", Hero(0), Marker("spin1", 1), Marker("spin2", 2), Marker("spin3", 3), new SoundEffectEnt { Tag = "spinsound" });
            TestGame game = TestGame.Shared;
            QuasatiaGame level = StartLevel(game, "Athena", null);
            bool before = true;

            // spin1 is read before the world trigger is added, then one frame lets the script act
            // on it.
            game.Run(() => before = ((GameObject)level.EntityByTagOrID("spin1")).On, () => level.AddWorldTrigger("obj-athena"), () => { });

            Assert.False(before);
            Assert.True(((GameObject)level.EntityByTagOrID("spin3")).On);
            Assert.Equal(1, ((SoundEffectEnt)level.EntityByTagOrID("spinsound")).IngameVolume);
        }

        [Fact]
        public void AnAthenaDoorFourHighOpensWithAthenaPastItAndStaysOpen()
        {
            TestGame.NewDataFolder();
            // Athena stands at x = 10, past the four-high doors at 5, 6 and 7.
            WriteLevel("Athena", Hero(0), new Character { Tag = "athena", Classname = "LDMPlayer", Position = new Vector2(10, 0) }, Door("d1", 5, false),
                Door("d2", 6, false), Door("d3", 7, false), Marker("spin1", 1), Marker("spin2", 2), Marker("spin3", 3), new SoundEffectEnt { Tag = "spinsound" });
            TestGame game = TestGame.Shared;
            QuasatiaGame level = StartLevel(game, "Athena", null);
            Vector2 before = Vector2.Zero;

            // d1 is read on the second frame and again after the third, so both asserts show it
            // raised by its height and kept there.
            game.Run(() => { }, () => before = level.EntityByTagOrID("d1").Position, () => { });

            Assert.Equal(new Vector2(5, -4), before);
            Assert.Equal(new Vector2(5, -4), level.EntityByTagOrID("d1").Position);
        }

        [Fact]
        public void AthenaWarfareOpensItsSpawnDoorOnceThePlayerHasAFollower()
        {
            TestGame.NewDataFolder();
            WriteLevel("Athena-warfare", Hero(0), Door("SpawnDoor", 5, true));
            TestGame game = TestGame.Shared;
            QuasatiaGame level = StartLevel(game, "Athena-warfare", null);

            // Adding the player as its own follower is enough to give the player a follower.
            game.Run(() => level.Player.Followers.Add(level.Player), () => { });

            GameObject door = (GameObject)level.EntityByTagOrID("SpawnDoor");
            Assert.False(door.Sealed);
            // The spawn door is unsealed and raised from (5, 0) by its height of 4.
            Assert.Equal(new Vector2(5, -4), door.Position);
        }

        [Fact]
        public void ASecondMapIsAutosavedToo()
        {
            TestGame.NewDataFolder();
            WriteLevel("test-first", Hero(0));
            WriteLevel("test-second", Hero(0));
            TestGame game = TestGame.Shared;
            QuasatiaGame level = StartLevel(game, "test-first", null);

            // MapTime is set to 2 before the switch and again on the new map, followed by one more
            // frame, after which test-second must have its own save file.
            game.Run(() => level.MapTime = 2, () => level.Switchmap("test-second", null, false), () => { }, () => level.MapTime = 2, () => { });

            Assert.Equal("test-second", level.Levelname);
            Assert.True(File.Exists(Engine.SavedGameFile(game.ScreenManager.CurrentProfile, "test-second")));
        }

        [Fact]
        public void ATriggerSavedByItsOwnEventDoesNotFireAgainAfterContinue()
        {
            TestGame.NewDataFolder();
            // Using the plate saves the game and prints "pressed"; the hero starts at x = 10,
            // already on the plate.
            Classes.GameObjectClasses["test-save-plate"] = new GameObjectClass { Width = 2, Height = 2, UseEvent = new Event { SaveGame = true, ConsoleMessage = "pressed" } };
            WriteLevel("test-plate", Hero(10), new GameObject { Classfile = "test-save-plate", Trigger = "plate-pressed", Position = new Vector2(10, 0) });
            TestGame game = TestGame.Shared;
            StartLevel(game, "test-plate", null);

            // The first frame fires the plate and saves; the second loads that save; the third
            // runs the loaded level, where the trigger must be restored without the message
            // printing again.
            game.Run(() => { }, () =>
            {
                game.Game.MainMenu();
                game.MainMenu.SelectEntry(game.MainMenu.Entries.First(e => e.Type == EntryType.LoadLastSave));
            }, () => { });

            QuasatiaGame loaded = game.ScreenManager._screens.OfType<QuasatiaGame>().Single();
            Assert.True(loaded.IsTriggered("plate-pressed"));
            Assert.DoesNotContain(loaded.ConsoleTexts, line => line.Text == "pressed");
        }

        [Fact]
        public void CurrentPotionsHoldTheCodeSetAndHeldPotionsAndFlyMakesAFlier()
        {
            TestGame.NewDataFolder();
            // The sunlight potion is held in the inventory, while FLY is set as a code-set potion.
            Classes.GameObjectClasses[@"Consumables\test-sunlight"] = new GameObjectClass { Classfile = @"Consumables\test-sunlight", PotionType = PotionType.SUNLIGHT };
            WriteLevel("test-potions", Hero(0));
            TestGame game = TestGame.Shared;
            QuasatiaGame level = StartLevel(game, "test-potions", null);
            bool groundedBefore = false;

            game.Run(() =>
            {
                // Read before the potions are applied: the hero starts on the ground.
                groundedBefore = level.Player.LastOnground;
                InventoryFunc.AddItem(level.Player, @"Consumables\test-sunlight");
                level.Player.CurrentCodeSetPotions = PotionType.FLY;
            }, () => { });

            Assert.True(groundedBefore);
            // CurrentPotions combines the code-set flag with the held potion's flag.
            Assert.Equal(PotionType.FLY | PotionType.SUNLIGHT, level.Player.CurrentPotions);
            Assert.Equal(CharacterState.FLYING, level.Player.State);
            Assert.False(level.Player.LastOnground);
        }

        [Fact]
        public void PlayStandsStillBehindTheInGameMenu()
        {
            TestGame.NewDataFolder();
            WriteLevel("test-menu", Hero(0));
            TestGame game = TestGame.Shared;
            QuasatiaGame level = StartLevel(game, "test-menu", null);
            double time = 0;

            game.Run(() =>
            {
                // The menu opens first; the velocity and time set afterwards must not move the
                // player or advance Time over the next two frames.
                level.IngameMenu();
                level.Player.Body.LinearVelocity = new Vector2(10, 0);
                time = level.Time;
            }, () => { }, () => { });

            Assert.Equal(Vector2.Zero, level.Player.Position);
            Assert.Equal(time, level.Time);
        }
    }
}
