/*
 * Draws per-character overlays for a partial game class: a shield whose filled part shrinks with
 * remaining offhand strength, and a name, health bar and local deathmatch kills box placed above a
 * character. It also checks whether a compass branch on the sea worldmap leads to an occupied cell
 * of a 5x5 grid. Both draw methods return early for dead or disabled characters and only queue
 * Spritebatch.Draw calls, so they must run between the sprite batch's Begin and End. The branch
 * check reads the current level name and the grid of sea map names from the singleplayer settings.
 */
using System;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;

using Lidgren.Network;

using DialoguePipeline;
using Krypton;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Video;
using Nuclex.Input;
using Nuclex.UserInterface;

using Demina;

namespace Quasatia.Play {
    public partial class QuasatiaGame : Engine {
        /// <summary>
        /// Draws nothing for dead or disabled characters, for characters without a shield, or for
        /// giants whose animation scale is above 2.
        /// </summary>
        public void DrawShield(Character C) {
            if (C.State == CharacterState.DEAD || C.Disabled) {
                return;
            }
            if (!C.HasShield) {
                return;
            }
            if (C.Class.Type == CharacterType.GIANT && C.AnimationScale > 2f) {
                return;
            }
            
            Color CharColor = C.CharacterColor;
            Color OutColor = Color.White;
            
            TextureBounds ActiveOutBounds;
            TextureBounds ActiveInBounds;
            TextureBounds ActiveBaseBounds;
            
            // Ratio of the shield's remaining strength to the equipped item's full strength, then
            // scaled by shield size, e.g. 50 of 100 on a medium shield gives 0.5 * 0.6 = 0.3.
            float HPShow = C.OffhandStrength / C.OffhandInventory.CurrentItem.Strength;
            
            if (C.OffhandInventory.CurrentItem.ShieldSize == ShieldSize.SMALL) {
                ActiveOutBounds = shieldsmall_out;
                ActiveInBounds = shieldsmall_cracked;
                ActiveBaseBounds = shieldsmall;

                // Even at full strength a small shield's fill covers only 30% of its base sprite
                // height.
                HPShow *= 0.3f;
            } else if (C.OffhandInventory.CurrentItem.ShieldSize == ShieldSize.MEDIUM) {
                ActiveOutBounds = shieldmed_out;
                ActiveInBounds = shieldmed_cracked;
                ActiveBaseBounds = shieldmed;

                HPShow *= 0.6f;
            } else {
                ActiveOutBounds = shield_out;
                ActiveInBounds = shield_cracked;
                ActiveBaseBounds = shield;

                HPShow *= 0.8f;
            }
            
            SpriteEffects fx = SpriteEffects.None;
            if (C.FacingLeft) { fx = SpriteEffects.FlipHorizontally; }
            
            // Crops a horizontal strip out of the base sprite, centred vertically: with a base
            // height of 100 and HPShow 0.3, the strip starts 35 pixels down and is 30 tall.
            Rectangle cracked_bounds = new Rectangle(ActiveBaseBounds.Location.X,
                                                     ActiveBaseBounds.Location.Y + (int)(((float)(ActiveBaseBounds.Location.Height) - ((float)ActiveBaseBounds.Location.Height * HPShow)) / 2f),
                                                     ActiveBaseBounds.Location.Width, (int)((float)ActiveBaseBounds.Location.Height * HPShow));
            
            // The hips position is in simulation units and is converted to display units for each
            // draw.
            Vector2 Location = C.HipsPosition;
            
            // draw to screen
            
            Spritebatch.Draw(_screenManager.UIDict.Texture, ConvertUnits.ToDisplayUnits(Location), ActiveOutBounds.Location,
                                OutColor,
                                C.FocusRotation,
                                new Vector2(ActiveOutBounds.Width / 2, ActiveOutBounds.Height / 2),
                                1.0f, fx, 0.0f);

            // The cracked layer is tinted with the character colour and uses the outline's origin
            // so both layers line up under the same rotation and flip.
            Spritebatch.Draw(_screenManager.UIDict.Texture, ConvertUnits.ToDisplayUnits(Location), ActiveInBounds.Location,
                                CharColor,
                                C.FocusRotation,
                                new Vector2(ActiveOutBounds.Width / 2, ActiveOutBounds.Height / 2),
                                1, fx, 0.0f);

            // The origin is the strip's own centre, so the fill stays centred on the hips as it
            // shrinks with lost strength.
            Spritebatch.Draw(_screenManager.UIDict.Texture, ConvertUnits.ToDisplayUnits(Location), cracked_bounds, CharColor,
                                C.FocusRotation,
                                new Vector2(cracked_bounds.Width / 2, cracked_bounds.Height / 2),
                                1, fx, 0.0f);

        }

        public void DrawCharInfo(Character C, float Alpha) {
            // The local player's own info is hidden except in local deathmatch mode.
            if (C == Player && !C.Engine.LocalDMMode) { return; }
            if (!C.Class.AlwaysDisplayName) {
                // Birds, fish and vermin get no name or health bar unless their class forces the
                // name.
                if (C.Class.Type == CharacterType.BIRD || C.Class.Type == CharacterType.FISH || C.Class.Type == CharacterType.VERMIN) {
                    return;
                }
            }
            if (C.State == CharacterState.DEAD) { return; }
            if (C.Disabled) {
                return;
            }
            
            if (C.ShowNameAlpha > 0f) {
                if (!string.IsNullOrEmpty(C.Name) && !C.Engine.LocalDMMode) {
                    // The name is drawn only while its fade alpha is positive, and never in local
                    // deathmatch mode.
                    DrawGameText(C.Name, ConvertUnits.ToDisplayUnits(C.Position + new Vector2(0, C.Height * 0.525f)) + new Vector2(0f, 45), true, false, C.ShowNameAlpha);
                }
            }
            
            // Classes with a top health bar stop here, so they get neither this bar nor the kills
            // box.
            if (C.Class.TopHealthBar) {
                return;
            }
            
            // Anchor sits at 0.525 of the character's height from its position; giants use 0.45.
            Vector2 Location = ConvertUnits.ToDisplayUnits(C.Position + new Vector2(0, C.Height * 0.525f));
            if (C.Class.Type == CharacterType.GIANT) {
                Location = ConvertUnits.ToDisplayUnits(C.Position + new Vector2(0, C.Height * 0.45f));
            }
            
            if (!C.Class.NeverDisplayHealth) {
                if (C.Class.DisplayHealth || C.ShowHealthAlpha > 0f) {
                    // A running health fade overrides the caller's alpha.
                    if (C.ShowHealthAlpha > 0f) { Alpha = C.ShowHealthAlpha; }
                    
                    // The red fill keeps the bar's left edge and is cut to this ratio of its
                    // width, e.g. 30 of 120 health on an 80-pixel bar gives 20 pixels.
                    var HealthPercent = C.Health / C.Class.Health;
                    Color PercentColor = Color.Red;
                    
                    var r = new Rectangle(healthbar.Location.X, healthbar.Location.Y, (int)(healthbar.Width * HealthPercent), healthbar.Height);

                    // Box, black empty bar and red fill are drawn at the same point, starting half
                    // a bar width left of the anchor and 23 pixels down, each vertically centred
                    // on the fill's height.
                    Spritebatch.Draw(_screenManager.UIDict.Texture, Location + new Vector2(-healthbar.Width / 2, 23),
                            healthbarbox.Location,
                            Color.White * Alpha,
                            0f,
                            new Vector2(0, r.Height / 2),
                            1f, SpriteEffects.None, 0f);

                    Spritebatch.Draw(_screenManager.UIDict.Texture, Location + new Vector2(-healthbar.Width / 2, 23),
                            healthbar.Location,
                            Color.Black * Alpha,
                            0f,
                            new Vector2(0, r.Height / 2),
                            1f, SpriteEffects.None, 0f);

                    Spritebatch.Draw(_screenManager.UIDict.Texture, Location + new Vector2(-healthbar.Width / 2, 23),
                            r,
                            PercentColor * Alpha,
                            0f,
                            new Vector2(0, r.Height / 2),
                            1f, SpriteEffects.None, 0f);
                }
            }

            if (LocalDMMode) {
                // The player's frags, in the kills box and its inner box right of the health bar.
                Vector2 Kills = Location + new Vector2(healthbar.Width / 2 + 4, 23 - ui_ldm.Height / 2);
                Spritebatch.Draw(_screenManager.UIDict.Texture, Kills, ui_ldm.Location, Color.White * Alpha);
                Spritebatch.Draw(_screenManager.UIDict.Texture, Kills, ui_ldm_kills.Location, Color.White * Alpha);
                DrawGameText(C.Score.ToString(), Kills + new Vector2(ui_ldm.Width / 2, ui_ldm.Height / 2), true, false, Alpha);
                // The count is shown only when the current slot holds more than one item; an
                // empty inventory has no slot.
                if (C.MainInventory.InventorySlots.Count == 0 || C.MainInventory.InventorySlots[C.MainInventory.InventoryIndex].Items.Count <= 1) { return; }
                DrawGameText(C.MainInventory.InventorySlots[C.MainInventory.InventoryIndex].Items.Count.ToString(), Location + new Vector2(-healthbar.Width / 2, 10 + healthbar.Height + (C.Height / 2f)));
            }

        }
        
        public bool CheckIfValidBranch(string Branch) {
            // Outside the Sea section, or with no section loaded, every branch is allowed.
            if (CurrentWorldmapSection == null || CurrentWorldmapSection.Name != "Sea") {
                return true;
            }

            string currentlevel = _screenManager.CurrentLevel;
            // The broken quake level shares the grid cell of the regular quake level.
            if (currentlevel == "Sea-Quake-Broken") { currentlevel = "Sea-Quake"; }

            string[][] seamap = _screenManager.SingleplayerSettings.SeaMaps;

            bool found = false;
            int i;
            int j = 0;
            // Row-major search of the 5x5 grid; if the level is not found both indices end at 5,
            // so any compass branch falls outside the grid and is rejected.
            for (i = 0; i < 5; i++) {
                j = 0;
                for (; j < 5; j++) {
                    if (seamap[i][j] == currentlevel) {
                        found = true;
                        break;
                    }
                }
                if (found) {
                    break;
                }
            }

            bool noncompass = false;
            // North and South move between rows, West and East between columns, e.g. East from
            // [2][3] checks [2][4].
            if (Branch == "North") {
                i--;
            } else if (Branch == "South") {
                i++;
            } else if (Branch == "West") {
                j--;
            } else if (Branch == "East") {
                j++;
            } else {
                // A branch that is not a compass direction skips the grid check and is always
                // allowed.
                noncompass = true;
            }

            if (!noncompass) {
                if (i < 0 || i > 4 || j < 0 || j > 4) {
                    return false;
                }
                // A null or empty cell means no map exists there.
                if (string.IsNullOrEmpty(seamap[i][j])) {
                    return false;
                }
            }

            return true;
        }
    }
}
