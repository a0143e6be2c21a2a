using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demina;
using Quasatia.Physics.Dynamics;
using Quasatia.Play;

namespace Quasatia
{
    /// <summary>
    /// Drawing the level and its HUD.
    /// </summary>
    public partial class Engine
    {
        /// <summary>
        /// The level through the camera, then the HUD over it: the level script's, each
        /// character's shield and name, the top boxes, the console lines, the online score line,
        /// and last the focused entity's prompt and the cursor.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            QuasatiaGame Game = this as QuasatiaGame;
            Game.ScreenLayer = new Rectangle(0, 0, (int)ScreenManager.ScreenSize.X, (int)ScreenManager.ScreenSize.Y);

            // With no art, each entity shows as its body's boxes, in display units through the
            // camera.
            Spritebatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, Camera.transform);
            // An open editor hides the layers it is told to.
            Layer hidden = Editor != null && ScreenManager._screens.Contains(Editor) ? Editor.HideLayers : 0;
            foreach (Entity ent in Entities)
            {
                if (ent.Body == null || (ent is Brush && ((Brush)ent).NonVisible) || (ent.Layer & hidden) != 0)
                    continue;
                Color color = ent == Player ? Color.Gold : (ent is Character ? Color.IndianRed : Color.SlateGray);
                // A character's box takes its colour's alpha, so a corpse fades out.
                if (ent is Character)
                    color *= ((Character)ent).Color.A / 255f;
                foreach (Fixture fixture in ent.Body.FixtureList)
                    Spritebatch.Draw(ScreenManager.BlankTexture, ConvertUnits.ToDisplayUnits(ent.Body.Position), null, color * TransitionAlpha,
                        ent.Body.Rotation, new Vector2(0.5f), ConvertUnits.ToDisplayUnits(fixture.HalfSize * 2), SpriteEffects.None, 0);
            }
            Spritebatch.End();

            Spritebatch.Begin();
            if (CurrentLevelScript != null)
                CurrentLevelScript.DrawHud(this);
            Spritebatch.End();

            Spritebatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, Camera.transform);
            foreach (Character C in CharacterList)
            {
                if (C.OffScreen)
                    continue;
                Game.DrawShield(C);
                Game.DrawCharInfo(C, TransitionAlpha);
                DrawGestureText(C);
            }
            Spritebatch.End();

            // The top boxes set the HUD effect's colour between heads, so each draw goes out at
            // once.
            if (Player != null)
            {
                Spritebatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, HudShader);
                Game.TopBoxes.DrawBoxes(Spritebatch);
                Spritebatch.End();
            }

            Spritebatch.Begin();
            Game.DrawPlayerHud();
            DrawItemSelect();
            DrawConsoleTexts();
            if (QuasatiaNetworkMode == QuasatiaType.ONLINE)
                Game.DrawOnlineHud();
            Spritebatch.End();

            Spritebatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, Camera.transform);
            if (Player != null && Player.FocusEntity != null)
                Game.DrawInteract(Player.FocusEntity, TransitionAlpha, Player);
            foreach (Character C in LocalPlayers)
                if (C.FocusEntity != null)
                    Game.DrawInteract(C.FocusEntity, TransitionAlpha, C);
            Spritebatch.End();

            // Each conversation in progress draws its lines and its choices.
            foreach (Character C in CharacterList)
                if (C.InDialog && C.dialogueplayer != null)
                    C.dialogueplayer.Draw(gameTime);

            Spritebatch.Begin();
            DrawCursor();
            Spritebatch.End();
        }

        /// <summary>
        /// The console lines, top left under the top boxes. A line goes once its time has passed;
        /// an objective line stays until its trigger is set instead.
        /// </summary>
        public void DrawConsoleTexts()
        {
            ConsoleTexts.RemoveAll(line => line.ConsoleTextType == ConsoleTextType.ObjectiveText ? IsTriggered(line.TriggerToRemove) : line.time < RealTime);
            SpriteFont font = ScreenManager.Fonts.TimesNewRoman16;
            Vector2 position = new Vector2(50, 100) + new Vector2(ScreenManager.GameConfig.HudOffset);
            foreach (ConsoleText line in ConsoleTexts)
            {
                // A flashing line starts gold and fades to white.
                Spritebatch.DrawString(font, line.Text, position, Color.Lerp(Color.White, Color.Gold, line.flashalpha) * TransitionAlpha);
                if (line.flashalpha > 0)
                    line.flashalpha -= 0.01f;
                // The button's picture goes into the blank the text leaves for it.
                int gap = line.Text.IndexOf("  ");
                if (line.Button != null && gap >= 0)
                    Spritebatch.Draw(line.Button, position + new Vector2(font.MeasureString(line.Text.Substring(0, gap + 1)).X, 0), Color.White * TransitionAlpha);
                position.Y += font.MeasureString(line.Text).Y;
            }
        }

        /// <summary>
        /// An open shop's list under the middle of the screen, a row of 25 pixels for each item
        /// (the conversation's wheel goes under it): its name and price, the chosen one in gold.
        /// </summary>
        public void DrawItemSelect()
        {
            if (ItemSelect == null || ItemSelectItems == null)
                return;
            SpriteFont font = ScreenManager.Fonts.TimesNewRoman16;
            Vector2 Pos = ScreenManager.ScreenCenter + new Vector2(0, 100);
            for (int i = 0; i < ItemSelectItems.Count; i++)
            {
                GameObjectClass Item = Classes.GameObjectClasses[ItemSelectItems[i].Classfile];
                string Text = (Item.Displayname ?? ItemSelectItems[i].Classfile) + "   " + (ItemSelectItems_Free ? 0 : Item.Price);
                Spritebatch.DrawString(font, Text, Pos - new Vector2(font.MeasureString(Text).X / 2, 0), i == BuySelection ? Color.Gold : Color.White);
                Pos.Y += 25;
            }
        }

        /// <summary>
        /// A character's lines of a conversation (its GestureText) print above it, each as far as
        /// it has printed, until its time is up; a line added again on later frames shows once.
        /// With Ingame Subtitles off none prints.
        /// </summary>
        public void DrawGestureText(Character C)
        {
            C.GestureText.RemoveAll(g => g.Time < Time);
            if (!ScreenManager.GameConfig.DialogText)
                return;
            Vector2 Pos = ConvertUnits.ToDisplayUnits(C.Position - new Vector2(0, C.Height * 0.6f));
            foreach (GestureText g in C.GestureText.GroupBy(g => g.SpeechLine).Select(l => l.Last()).Where(g => g.TextAmount >= 1).Reverse())
            {
                DrawBorderedGameText(g.Text, Pos, true, "", 0, TransitionAlpha, g.TextAmount, false, false, false);
                Pos.Y -= ScreenManager.Fonts.TimesNewRoman19.LineSpacing;
            }
        }

        /// <summary>
        /// Text on the HUD, its top left at Pos.
        /// </summary>
        public void DrawGameText(string Text, Vector2 Pos)
        {
            DrawGameText(Text, Pos, false, false, 1f);
        }

        /// <summary>
        /// Text on the HUD. Center puts its middle at Pos; Above puts its bottom middle there, a caption
        /// above the point (the callers pass it for captions above prompts); neither, its top left.
        /// </summary>
        public void DrawGameText(string Text, Vector2 Pos, bool Center, bool Above, float Alpha)
        {
            SpriteFont font = ScreenManager.Fonts.TimesNewRoman16;
            Vector2 size = font.MeasureString(Text);
            if (Center)
                Pos -= size / 2;
            else if (Above)
                Pos -= new Vector2(size.X / 2, size.Y);
            Spritebatch.DrawString(font, Text, Pos, Color.White * Alpha);
        }

        /// <summary>
        /// Text with a black border, of which the first Amount characters show; Center puts the
        /// whole text's middle at Pos. The string, number and three flags after Center (passed as
        /// "", 0 and false) are not read.
        /// </summary>
        public void DrawBorderedGameText(string Text, Vector2 Pos, bool Center, string s, float f1, float Alpha, float Amount, bool b1, bool b2, bool b3)
        {
            SpriteFont font = ScreenManager.Fonts.TimesNewRoman19;
            if (Center)
                Pos -= font.MeasureString(Text) / 2;
            string shown = Text.Substring(0, Math.Min(Text.Length, Math.Max(0, (int)Amount)));
            foreach (Vector2 offset in new[] { new Vector2(-1, 0), new Vector2(1, 0), new Vector2(0, -1), new Vector2(0, 1) })
                Spritebatch.DrawString(font, shown, Pos + offset, Color.Black * Alpha);
            Spritebatch.DrawString(font, shown, Pos, Color.White * Alpha);
        }
    }
}

namespace Quasatia.Play
{
    public partial class QuasatiaGame
    {
        /// <summary>
        /// A bar Width wide at Pos: its box stretched over the width with the end cap after it,
        /// and the bar filled Value pixels. The two flags (false at every call) are not read.
        /// </summary>
        public void DrawHealthBar(Vector2 Pos, TextureBounds Bar, TextureBounds Box, TextureBounds BoxEnd, float Width, float Value, bool b1, float Alpha, bool b2)
        {
            Texture2D atlas = _screenManager.UIDict.Texture;
            Spritebatch.Draw(atlas, new Rectangle((int)Pos.X, (int)Pos.Y, (int)Width, Box.Height), Box.Location, Color.White * Alpha);
            Spritebatch.Draw(atlas, new Vector2((int)(Pos.X + Width), (int)Pos.Y), BoxEnd.Location, Color.White * Alpha);
            Spritebatch.Draw(atlas, new Rectangle((int)Pos.X, (int)Pos.Y, (int)Value, Bar.Height), Bar.Location, Color.White * Alpha);
        }

        /// <summary>
        /// The player's own HUD at the bottom left: its health (the water bar while in water) and
        /// armour bars, three pixels a point, and while HudCoinAlpha lasts (a shop raises it) the
        /// coin box with its coins. In a local deathmatch each player's info is under it instead.
        /// </summary>
        public void DrawPlayerHud()
        {
            if (Player == null || LocalDMMode)
                return;
            Vector2 Pos = new Vector2(50, _screenManager.ScreenSize.Y - 80 - _screenManager.GameConfig.HudOffset);
            DrawHealthBar(Pos, Player.InWater ? lifebarwater : lifebar, lifebarbox, lifeboxbarEnd, Player.MaxHealth * 3, Math.Max(0, Player.Health) * 3, false, HealthAlpha, false);
            DrawHealthBar(Pos + new Vector2(0, lifebarbox.Height), armorbar, armorbox, armorboxEnd, Player.MaxHealth * 3, Player.Armor * 3, false, ArmorAlpha, false);
            if (HudCoinAlpha > 0)
            {
                float Alpha = Math.Min(1f, HudCoinAlpha);
                Vector2 Coins = Pos - new Vector2(0, ui_coinbox.Height);
                Spritebatch.Draw(_screenManager.UIDict.Texture, Coins, ui_coinbox.Location, Color.White * Alpha);
                DrawGameText(Player.Coins.ToString(), Coins + new Vector2(ui_coinbox.Width + 5, 0), false, false, Alpha);
            }
        }

        /// <summary>
        /// Text on a label centred on Pos.X with its top at Pos.Y: the label stretched under the
        /// icon and text, a cap at each end (the left one flipped). LabelAlpha is the label's,
        /// TextAlpha the text's; the last flag (false at every call) is not read.
        /// </summary>
        public void DrawObjectiveLabel(Vector2 Pos, string Text, SpriteFont Font, TextureBounds Label, TextureBounds Cap, float Scale, float LabelAlpha, float TextAlpha, Texture2D Icon, bool b)
        {
            Texture2D atlas = _screenManager.UIDict.Texture;
            Vector2 size = Font.MeasureString(Text) * Scale;
            float iconWidth = Icon != null ? Icon.Width * Scale : 0;
            Rectangle label = new Rectangle((int)(Pos.X - (size.X + iconWidth) / 2 - 10), (int)Pos.Y, (int)(size.X + iconWidth) + 20, (int)(Label.Height * Scale));
            int capWidth = (int)(Cap.Width * Scale);
            Spritebatch.Draw(atlas, label, Label.Location, Color.White * LabelAlpha);
            Spritebatch.Draw(atlas, new Rectangle(label.X - capWidth, label.Y, capWidth, label.Height), Cap.Location, Color.White * LabelAlpha, 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 0);
            Spritebatch.Draw(atlas, new Rectangle(label.Right, label.Y, capWidth, label.Height), Cap.Location, Color.White * LabelAlpha);
            Vector2 position = new Vector2(label.X + 10, label.Y + (label.Height - size.Y) / 2);
            if (Icon != null)
            {
                Spritebatch.Draw(Icon, new Rectangle((int)position.X, (int)(label.Y + (label.Height - Icon.Height * Scale) / 2), (int)iconWidth, (int)(Icon.Height * Scale)), Color.White * TextAlpha);
                position.X += iconWidth;
            }
            Spritebatch.DrawString(Font, Text, position, Color.White * TextAlpha, 0, Vector2.Zero, Scale, SpriteEffects.None, 0);
        }

        /// <summary>
        /// The name (of the level or the game mode) on the objective label at the top middle of
        /// the screen.
        /// </summary>
        public void DrawLevelnameLabel(string Text, float Alpha)
        {
            Vector2 Pos = new Vector2(_screenManager.ScreenSize.X / 2, 40 + _screenManager.GameConfig.HudOffset);
            DrawObjectiveLabel(Pos, Text, _screenManager.Fonts.TimesNewRoman22, ui_objective_label, ui_objective_label_cap, 1, Alpha, Alpha, null, false);
        }
    }
}
