using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Quasatia;
using Quasatia.Play;
using Xunit;

namespace Quasatia.Tests
{
    [Collection("Game")]
    public class DrawTests
    {
        [Fact]
        public void ALevelDrawsItsHudAndItsConsoleLinesLastTheirTime()
        {
            TestGame.NewDataFolder();
            Classes.CharacterClasses["test-boss"] = new CharacterClass { Health = 50, TopHealthBar = true, DisplayName = true };
            Character boss = new Character { Name = "Boss", Classname = "test-boss", Height = 2, Position = new Vector2(2, 0) };
            LevelTests.WriteLevel("test-hud", LevelTests.Hero(0), boss);
            TestGame game = TestGame.Shared;
            QuasatiaGame level = LevelTests.StartLevel(game, "test-hud", null);
            string[] shown = null, afterTime = null, afterTrigger = null;

            List<Action> steps = new List<Action>();
            steps.Add(() =>
            {
                // A focused boss in the top boxes, following the player, with its name shown; and a
                // shield on the player.
                Character C = level.CharacterList.Single(c => c.Name == "Boss");
                C.ShowNameAlpha = 1;
                C.Owner = level.Player;
                C.FocusCharacter = level.Player;
                level.TopBoxes.CombatBoxes.Add(new BoxChar { C = C, LastSeen = level.Time });
                level.Player.HasShield = true;
                level.Player.OffhandInventory.CurrentItem = new GameObjectClass { ShieldSize = ShieldSize.SMALL, Strength = 100 };
                level.Player.OffhandStrength = 50;
                level.AddConsoleText("Game saved");
                level.AddConsoleText("Find the key", true, false, ConsoleTextType.ObjectiveText, "key-found");
            });
            Action[] checks =
            {
                () =>
                {
                    shown = level.ConsoleTexts.Select(t => t.Text).ToArray();
                    level.RealTime += 6;
                },
                () =>
                {
                    afterTime = level.ConsoleTexts.Select(t => t.Text).ToArray();
                    level.AddLevelTrigger("key-found");
                },
                () => afterTrigger = level.ConsoleTexts.Select(t => t.Text).ToArray(),
            };
            // A slow frame catches up at most 30 updates before it draws, so 31 hold a drawn frame.
            foreach (Action check in checks)
            {
                steps.AddRange(Enumerable.Repeat<Action>(() => { }, 31));
                steps.Add(check);
            }
            game.Run(steps.ToArray());

            Assert.IsType<QuasatiaGame>(game.ScreenManager._screens.Last());
            Assert.Equal("Boss", (level.Player.FocusEntity as Character)?.Name);
            Assert.True(level.TopBoxes.TopBarAlpha > 0 && level.TopBoxes.HudFollowersAlpha > 0);
            Assert.Equal(new[] { "Game saved", "Find the key" }, shown);
            Assert.Equal(new[] { "Find the key" }, afterTime);
            Assert.Empty(afterTrigger);
        }
    }
}
