using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Quasatia;
using Quasatia.Play;
using Xunit;
using Path = System.IO.Path;

namespace Quasatia.Tests
{
    [Collection("Game")]
    public class LevelTests
    {
        /// <summary>
        /// Writes a level file of the entities into a new levels folder.
        /// </summary>
        public static void WriteLevel(string name, params Entity[] entities)
        {
            if (!Engine.LevelsPath.StartsWith(Path.GetTempPath()))
                Engine.LevelsPath = Path.Combine(Path.GetTempPath(), "quasatia-levels-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Engine.LevelsPath);
            Level level = new Level();
            level.Entities.AddRange(entities);
            using (FileStream stream = File.Create(Path.Combine(Engine.LevelsPath, name + ".xml")))
                Engine.LevelSerializer.Serialize(stream, level);
        }

        public static Character Hero(float x)
        {
            return new Character { Name = "Hero", Classname = "LDMPlayer", Player = true, Height = 2, Position = new Vector2(x, 0) };
        }

        public static GameObject Marker(string tag, float x)
        {
            return new GameObject { Tag = tag, Classfile = @"Consumables\PotionHealth", Position = new Vector2(x, 0) };
        }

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
                chapters.AddMenuItem(level, false, level, EntryType.Game, startTag);
                game.ScreenManager.AddScreen(chapters);
                chapters.SelectEntry(chapters.Entries[0]);
                screen = game.ScreenManager._screens.OfType<QuasatiaGame>().Single();
            });
            return screen;
        }

        [Fact]
        public void ALevelStartsAtItsStartpointAndComesBackAsSaved()
        {
            TestGame.NewDataFolder();
            WriteLevel("test-village", Hero(0), Marker("Start", 10), Marker("start-Act1", 30));
            TestGame game = TestGame.Shared;
            QuasatiaGame level = StartLevel(game, "test-village", "start-Act1");
            Assert.Equal(new Vector2(30, 0), level.Player.Position);

            game.Run(() =>
            {
                level.Player.Position = new Vector2(42, 0);
                level.AddLevelTrigger("door-opened");
                level.AutoSave();
                game.Game.MainMenu();
                game.MainMenu.SelectEntry(game.MainMenu.Entries.First(e => e.Type == EntryType.LoadLastSave));
            });

            QuasatiaGame loaded = game.ScreenManager._screens.OfType<QuasatiaGame>().Single();
            Assert.NotSame(level, loaded);
            Assert.Equal("test-village", loaded.Levelname);
            Assert.Equal(new Vector2(42, 0), loaded.Player.Position);
            Assert.True(loaded.IsTriggered("door-opened"));
        }

        [Fact]
        public void AnEventSealsADoorAndAddsAWorldTrigger()
        {
            TestGame.NewDataFolder();
            WriteLevel("test-gate", Hero(0), Door("gate", 5, false));
            TestGame game = TestGame.Shared;
            QuasatiaGame level = StartLevel(game, "test-gate", null);
            Event ev = new Event { Seal = new System.Collections.Generic.List<string> { "gate" }, AddWorldTrigger = "gate-sealed" };

            game.Run(() => level.RunEvent(level.Player, ev));

            Assert.True(((GameObject)level.EntityByTagOrID("gate")).Sealed);
            Assert.Contains("gate-sealed", level.SavedGame.WorldTriggers);
        }

        [Fact]
        public void OlympusGatesStartedAtAct2HasItsTriggersAndOpensTheGate()
        {
            TestGame.NewDataFolder();
            WriteLevel("Agora-gate", Hero(0), Marker("start-Act2", 3), Door("EndFire", 50, false), Door("FireWall", 60, false));
            TestGame game = TestGame.Shared;
            QuasatiaGame level = StartLevel(game, "Agora-gate", "start-Act2");

            Assert.IsType<OlympusGates>(level.CurrentLevelScript);
            Assert.True(level.IsTriggered("Act1-end") && level.IsTriggered("Act2-start") && level.IsTriggered("Act2-end"));
        }
    }
}
