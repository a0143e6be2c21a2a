/*
 * Runs levels through real update and draw frames and checks what drawing decides or shows: HUD
 * state, how long console lines last, the talk prompt, and how much of a shield's sprite its strip
 * fills. Some of this state, such as the prompt, the cursor and the alphas, is set while drawing.
 * So the tests queue actions with game.Run and pad with 31 empty frames wherever a draw must have
 * happened. The shield test renders into its own target with a doctored atlas and counts the rows
 * that came out opaque.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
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
            // TopHealthBar and DisplayName make the class's characters candidates for the top boss
            // bar and a shown name.
            Classes.CharacterClasses["test-boss"] = new CharacterClass { Health = 50, TopHealthBar = true, DisplayName = true };
            Character boss = new Character { Name = "Boss", Classname = "test-boss", Height = 2, Position = new Vector2(2, 0) };
            LevelTests.WriteLevel("test-hud", LevelTests.Hero(0), boss,
                new Character { Name = "Far", Classname = "test-boss", Height = 2, Position = new Vector2(500, 0) });
            TestGame game = TestGame.Shared;
            QuasatiaGame level = LevelTests.StartLevel(game, "test-hud", null);
            string[] shown = null, afterTime = null, afterTrigger = null;

            List<Action> steps = new List<Action>();
            steps.Add(() =>
            {
                // A focused boss in the top boxes, following the player, with its name shown; and a
                // sword and a shield on the player.
                Character C = level.CharacterList.Single(c => c.Name == "Boss");
                C.ShowNameAlpha = 1;
                C.Owner = level.Player;
                C.FocusCharacter = level.Player;
                // LastSeen set to the level's current time keeps the boss's box fresh, so the top
                // bar fades in rather than out.
                level.TopBoxes.CombatBoxes.Add(new BoxChar { C = C, LastSeen = level.Time });
                // A held main item with the boss focused is expected to set the cursor to MELEE.
                level.Player.MainInventory.CurrentItem = new GameObjectClass();
                level.Player.HasShield = true;
                level.Player.OffhandInventory.CurrentItem = new GameObjectClass { ShieldSize = ShieldSize.SMALL, Strength = 100 };
                level.Player.OffhandStrength = 50;
                level.AddConsoleText("Game saved");
                // The objective line is tied to the "key-found" trigger, so it lasts until the
                // trigger fires rather than for a time.
                level.AddConsoleText("Find the key", true, false, ConsoleTextType.ObjectiveText, "key-found");
            });
            Action[] checks =
            {
                () =>
                {
                    shown = level.ConsoleTexts.Select(t => t.Text).ToArray();
                    // Moving RealTime on 6 seconds lets the plain "Game saved" line expire, while
                    // the objective stays.
                    level.RealTime += 6;
                },
                () =>
                {
                    afterTime = level.ConsoleTexts.Select(t => t.Text).ToArray();
                    // Firing the trigger is what removes the objective line.
                    level.AddLevelTrigger("key-found");
                },
                () => afterTrigger = level.ConsoleTexts.Select(t => t.Text).ToArray(),
            };
            // A slow frame catches up at most 30 updates before it draws, so 31 hold a drawn frame.
            foreach (Action check in checks)
            {
                // 31 empty frames come before each check, so a draw has happened since the
                // previous step.
                steps.AddRange(Enumerable.Repeat<Action>(() => { }, 31));
                steps.Add(check);
            }
            game.Run(steps.ToArray());

            Assert.IsType<QuasatiaGame>(game.ScreenManager._screens.Last());
            Assert.Equal("Boss", (level.Player.FocusEntity as Character)?.Name);
            Assert.Equal(CursorType.MELEE, level.Player.CursorType);
            Assert.Equal(new[] { "Far" }, level.CharacterList.Where(c => c.OffScreen).Select(c => c.Name));
            Assert.True(level.TopBoxes.TopBarAlpha > 0 && level.TopBoxes.HudFollowersAlpha > 0);
            // The boss bar, shown for many frames, is fully opaque and no more.
            Assert.Equal(1f, level.TopBoxes.TopBarAlpha);
            Assert.Equal(new[] { "Game saved", "Find the key" }, shown);
            Assert.Equal(new[] { "Find the key" }, afterTime);
            Assert.Empty(afterTrigger);
        }

        [Fact]
        public void AnEmptyHandedPlayerBesideSomeoneToTalkToDrawsItsTalkPrompt()
        {
            TestGame.NewDataFolder();
            Classes.CharacterClasses["test-greeter"] = new CharacterClass { Health = 10, DialogType = new DialogType { Dialog = "conversations/zeus/zeus-level" } };
            LevelTests.WriteLevel("test-greeter", LevelTests.Hero(0), new Character { Classname = "test-greeter", Height = 2, Position = new Vector2(2, 0) });
            TestGame game = TestGame.Shared;
            QuasatiaGame level = LevelTests.StartLevel(game, "test-greeter", null);

            // A slow frame catches up at most 30 updates before it draws, so 31 hold a drawn frame;
            // a local deathmatch may have given the player's class default items.
            game.Run(Enumerable.Repeat<Action>(() => level.Player.MainInventory.CurrentItem = null, 31).ToArray());

            Assert.Same(level, game.ScreenManager._screens.Last());
            Assert.Equal(InteractType.TALK, level.Player.InteractType);
            // With empty hands there is no attack cursor, only the talk prompt.
            Assert.Equal(CursorType.NONE, level.Player.CursorType);
        }

        [Fact]
        public void AShieldsStripFillsItsSpriteByStrengthAndSize()
        {
            TestGame.NewDataFolder();
            LevelTests.WriteLevel("test-shield", LevelTests.Hero(0));
            TestGame game = TestGame.Shared;
            QuasatiaGame level = LevelTests.StartLevel(game, "test-shield", null);
            Dictionary<ShieldSize, int> rows = new Dictionary<ShieldSize, int>();

            game.Run(() =>
            {
                // An atlas that is opaque only in the three strips' sprites, so the rows drawn are
                // the strip's.
                GraphicsDevice device = game.ScreenManager.GraphicsDevice;
                Texture2D atlas = game.ScreenManager.UIDict.Texture;
                Texture2D strips = new Texture2D(device, atlas.Width, atlas.Height);
                Color[] pixels = new Color[atlas.Width * atlas.Height];
                foreach (string name in new[] { "shield-in", "shieldmed-inner", "shieldsmall-inner" })
                {
                    Rectangle r = game.ScreenManager.UIDict[name].Location;
                    // Only the three sprites' rectangles are made white. Every other pixel keeps
                    // the default Color, which is fully transparent.
                    for (int y = r.Top; y < r.Bottom; y++)
                        for (int x = r.Left; x < r.Right; x++)
                            pixels[y * atlas.Width + x] = Color.White;
                }
                strips.SetData(pixels);
                game.ScreenManager.UIDict.Texture = strips;
                RenderTarget2D target = new RenderTarget2D(device, 100, 100);
                Character C = level.Player;
                C.HasShield = true;
                C.CharacterColor = Color.Red;
                // The hips are placed at pixel (50, 50), converted to simulation units, so the
                // shield draws inside the 100 by 100 target.
                C.HipsPosition = ConvertUnits.ToSimUnits(new Vector2(50, 50));
                // NONE stands for the large shield here, since any size that is not small or
                // medium draws as large.
                foreach (ShieldSize size in new[] { ShieldSize.SMALL, ShieldSize.MEDIUM, ShieldSize.NONE })
                {
                    C.OffhandInventory.CurrentItem = new GameObjectClass { ShieldSize = size, Strength = 100 };
                    C.OffhandStrength = 100;
                    device.SetRenderTarget(target);
                    device.Clear(Color.Transparent);
                    level.Spritebatch.Begin();
                    level.DrawShield(C);
                    level.Spritebatch.End();
                    device.SetRenderTarget(null);
                    Color[] drawn = new Color[100 * 100];
                    target.GetData(drawn);
                    // A row counts if any of its 100 pixels has alpha above zero.
                    rows[size] = Enumerable.Range(0, 100).Count(y => Enumerable.Range(0, 100).Any(x => drawn[y * 100 + x].A > 0));
                }
                // The real atlas is put back so later drawing uses it.
                game.ScreenManager.UIDict.Texture = atlas;
            });

            // A full shield fills 30%, 60% and, any other size being the large shield, 80% of a
            // 32-pixel sprite.
            Assert.Equal(9, rows[ShieldSize.SMALL]);
            Assert.Equal(19, rows[ShieldSize.MEDIUM]);
            Assert.Equal(25, rows[ShieldSize.NONE]);
        }
    }
}
