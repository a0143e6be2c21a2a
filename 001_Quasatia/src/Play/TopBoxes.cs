/*
 * Draws the top-of-screen HUD each frame through DrawBoxes. Portraits of the player's combat
 * attackers sit on the left and portraits of followers on the right. Named health bars stack in
 * the centre for attackers whose class has a top health bar, plus Daphne's water bar in the
 * garden. The fields carry state between frames: the tracked enemy boxes with their last-seen
 * times, the fade alphas and the eased panel width. The constructor pulls the UI texture regions
 * from ScreenManager.UIDict, so those keys must exist before it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Demina;
using Nuclex.UserInterface.Controls;
using Nuclex.UserInterface.Controls.Desktop;
using Nuclex.UserInterface.Visuals.Flat;

namespace Quasatia
{
	namespace Play
	{
		public class TopBoxes
		{
			/// <summary>
			/// Tracked attackers, at most 5, each with the engine time it was last listed among the
			/// player's attackers.
			/// </summary>
			public List<BoxChar> CombatBoxes = new List<BoxChar>();
			public List<BoxChar> FollowerBoxes = new List<BoxChar>();

			/// <summary>
			/// Panel fade levels, stepped 0.05 per frame, so a full fade in or out takes about 20
			/// frames.
			/// </summary>
			public float HudEnemiesAlpha, HudFollowersAlpha;
			public ScreenManager ScreenManager;
			public Engine Engine;
			public QuasatiaGame Game;

			public TextureBounds ui_enemybox_box;
			public TextureBounds ui_followerbox_cap;
			public TextureBounds ui_followerbox_fill;
			public TextureBounds ui_friendbox;

			/// <summary>
			/// Eased width of the enemy panel's fill strip.
			/// </summary>
			public float CombatBoxWidth;
			/// <summary>
			/// One fade level shared by every top health bar.
			/// </summary>
			public float TopBarAlpha;

			public TopBoxes(Engine Engine)
			{
				this.Engine = Engine;
				this.ScreenManager = Engine.ScreenManager;
				Game = Engine as QuasatiaGame;

				ui_enemybox_box = ScreenManager.UIDict["ui-enemybox-box"];
				ui_followerbox_cap = ScreenManager.UIDict["ui-followerbox-cap"];
				ui_followerbox_fill = ScreenManager.UIDict["ui-followerbox-fill"];
				ui_friendbox = ScreenManager.UIDict["ui-friendbox"];
			}

			public void DrawBoxes(SpriteBatch Spritebatch)
			{
				Character C = Engine.Player;
				foreach (var ch in C.CombatAttackers)
				{
					bool Found = false;
					if (!ch.Class.NoTopBox)
					{
						for (int A = 0; A < CombatBoxes.Count; A++)
						{
							if (CombatBoxes[A].C == ch)
							{
								Found = true;
								// The element is read out, changed and stored back, because a List
								// indexer returns a copy when BoxChar is a value type.
								var BoxChar = CombatBoxes[A];
								BoxChar.LastSeen = Engine.Time;
								CombatBoxes[A] = BoxChar;
							}
						}
						// Attackers beyond the fifth get no box until a slot frees up.
						if (!Found && CombatBoxes.Count < 5)
						{
							var BoxChar = new BoxChar();
							BoxChar.C = ch;
							BoxChar.LastSeen = Engine.Time;
							CombatBoxes.Add(BoxChar);
						}
					}
				}
				if (CombatBoxes.Count > 0)
				{
					if (HudEnemiesAlpha < 1)
						HudEnemiesAlpha += 0.05f;
				}
				else
				{
					if (HudEnemiesAlpha > 0)
						HudEnemiesAlpha -= 0.05f;
				}
				if (HudEnemiesAlpha > 0)
				{
					float width = ScreenManager.ScreenSize.X * 0.05f;
					var color = new Color(HudEnemiesAlpha, HudEnemiesAlpha, HudEnemiesAlpha, HudEnemiesAlpha);
					var pos = new Vector2(width, ScreenManager.GameConfig.HudOffset);
					Spritebatch.Draw(ScreenManager.UIDict.Texture, pos, ui_enemybox_box.Location, color);
					pos += new Vector2(ui_enemybox_box.Width, 0);
					// The target width is 10 plus the width of each portrait, and CombatBoxWidth
					// eases 10% toward it per frame. For two 40-pixel heads the target is 90;
					// starting from 10 the strip reaches 18 after one frame.
					int baseX = 10;
					foreach (var box in CombatBoxes)
					{
						var tex = box.C.HeadHudTexture;
						if (tex != null)
							baseX += tex.Width;
					}
					CombatBoxWidth = MathHelper.Lerp(CombatBoxWidth, baseX, 0.1f);
					Spritebatch.Draw(ScreenManager.UIDict.Texture, new Rectangle((int)pos.X, (int)pos.Y, (int)CombatBoxWidth, ui_followerbox_fill.Height), ui_followerbox_fill.Location, color);
					Spritebatch.Draw(ScreenManager.UIDict.Texture, new Vector2((int)CombatBoxWidth + pos.X, ScreenManager.GameConfig.HudOffset), ui_followerbox_cap.Location, color);
					width = pos.X;
					foreach (var box in CombatBoxes)
					{
						var BoxC = box.C;
						var tex = BoxC.HeadHudTexture;
						if (tex != null)
						{

							Engine.HudShader.Parameters["CharacterColor"].SetValue(BoxC.CharacterColor.ToVector4());
							Vector2 Size = new Vector2(tex.Width, tex.Height);
							var fullHeight = tex.Height;
							// CannotSee is the remaining search time as a fraction of the class
							// search time, capped at 1, and forced to 1 when AISearchTime exceeds
							// 50.
							float CannotSee = (float)((BoxC.FindCharacterTime - BoxC.Engine.Time) / BoxC.Class.AISearchTime);
							if (CannotSee > 1)
								CannotSee = 1;
							if (BoxC.Class.AISearchTime > 50)
								CannotSee = 1;
							// The whole portrait is first drawn dim, then only the rows from
							// Partheight down in full colour. For a 40-pixel head with CannotSee
							// 0.25, Partheight is 30 and the bottom 10 rows are coloured.
							int Partheight = (int)(fullHeight * (1f - CannotSee));
							if (Partheight > fullHeight)
								Partheight = fullHeight;

							// Subtracting the height aligns every portrait's bottom edge at 60
							// pixels below the HUD offset.
							var HeadPos = new Vector2(width, 60 + ScreenManager.GameConfig.HudOffset);
							HeadPos.Y -= Size.Y;
							Spritebatch.Draw(tex, new Rectangle((int)HeadPos.X, (int)HeadPos.Y, (int)Size.X, (int)Size.Y), null,
									new Color(0.25f, 0.25f, 0.25f, 0.25f));
							Spritebatch.Draw(tex, HeadPos + new Vector2(0, Partheight), new Rectangle(0, Partheight, tex.Width, tex.Height - Partheight), color);
							Engine.HudShader.Parameters["CharacterColor"].SetValue(new Vector4(0, 0, 0, 1));
							width += tex.Width;
						}
					}
				}

				// A box goes when its character dies, or after a second unseen unless the class
				// has a top health bar. Walked backwards, so a removal skips no box.
				for (int i = CombatBoxes.Count - 1; i >= 0; i--)
					if ((!CombatBoxes[i].C.Class.TopHealthBar && CombatBoxes[i].LastSeen < Engine.Time - 1)
						|| CombatBoxes[i].C.State == CharacterState.DEAD)
						CombatBoxes.Remove(CombatBoxes[i]);



				if (C.Followers.Count > 0)
				{
					if (HudFollowersAlpha < 1)
						HudFollowersAlpha += 0.05f;
				}
				else
				{
					if (HudFollowersAlpha > 0)
						HudFollowersAlpha -= 0.05f;
				}
				if (HudFollowersAlpha > 0)
				{
					var color = new Color(HudFollowersAlpha, HudFollowersAlpha, HudFollowersAlpha, HudFollowersAlpha);
					// The follower panel is anchored at 95% of screen width. Its portraits run
					// leftward by their total width, starting 10 pixels further left, with a
					// horizontally flipped cap closing the left end.
					var pos = new Vector2(ScreenManager.ScreenSize.X * 0.95f - ui_friendbox.Width, ScreenManager.GameConfig.HudOffset);
					Spritebatch.Draw(ScreenManager.UIDict.Texture, pos, ui_friendbox.Location, color);
					int baseX = 0;
					foreach (var f in C.Followers)
						if (f.HeadHudTexture != null)
							baseX += f.HeadHudTexture.Width;
					float width = pos.X - baseX - 10;

					Spritebatch.Draw(ScreenManager.UIDict.Texture, new Rectangle((int)width, (int)pos.Y, baseX + 20, ui_followerbox_fill.Height), ui_followerbox_fill.Location, color);
					Spritebatch.Draw(ScreenManager.UIDict.Texture, new Vector2(pos.X - baseX - ui_followerbox_cap.Width, ScreenManager.GameConfig.HudOffset),
						ui_followerbox_cap.Location, color, 0, Vector2.Zero, 1, SpriteEffects.FlipHorizontally, 0);

					foreach (var f in C.Followers)
					{
						Engine.HudShader.Parameters["CharacterColor"].SetValue(f.CharacterColor.ToVector4());
						var tex = f.HeadHudTexture;
						if (tex != null)
						{
							Spritebatch.Draw(tex, new Vector2(width, 10 + ScreenManager.GameConfig.HudOffset), color);
							width += tex.Width;
							Engine.HudShader.Parameters["CharacterColor"].SetValue(new Vector4(0, 0, 0, 1));
						}
					}
				}

				float HudBaseHeight = 0;
				foreach (var box in CombatBoxes)
				{
					if (box.C.Class.TopHealthBar)
					{
						// TopBarAlpha is shared by all bars. It rises 0.1 per frame while the
						// character was seen in the last second, otherwise 0.01, up to 1.
						if (box.LastSeen > Engine.Time - 1)
							TopBarAlpha += 0.1f;
						else
							TopBarAlpha += 0.01f;
						TopBarAlpha = MathHelper.Clamp(TopBarAlpha, 0, 1);
						// The bar scales with health over 600 pixels. For example, max 200 and
						// health 50 gives 600 / 4 = 150. A negative result is raised to 1.
						float HealthWidth = 600 / (box.C.MaxHealth / box.C.Health);
						if (HealthWidth < 0)
							HealthWidth = 1;
						// Bars are centred on the back buffer and stacked downward by
						// HudBaseHeight, 1.25 lifebar heights apart.
						Vector2 Pos = new Vector2(ScreenManager.GraphicsDevice.PresentationParameters.BackBufferWidth / 2 - 300,
												ScreenManager.GameConfig.HudOffset + HudBaseHeight);
						Game.DrawHealthBar(Pos, Game.lifebar, Game.lifebarbox, Game.lifeboxbarEnd, 600, HealthWidth, false, TopBarAlpha, false);

						if (!string.IsNullOrEmpty(box.C.Name))
						{
							var pos2 = new Vector2(ScreenManager.GraphicsDevice.PresentationParameters.BackBufferWidth / 2, Pos.Y + 10);
							Game.DrawObjectiveLabel(pos2, box.C.Name, ScreenManager.Fonts.TimesNewRoman19, Game.ui_objective_label2, Game.ui_objective_label_cap2, 1, TopBarAlpha, TopBarAlpha, null, false);
						}

						HudBaseHeight += Game.lifebar.Height * 1.25f;
					}
				}
				if (Engine.Levelname == "Apollo-garden" && Engine.IsTriggered("Daphne-bringwater"))
				{
					// Once Daphne is watered her bar fades out at 0.5 per frame, down to 0.
					if (Engine.IsTriggered("DaphneWatered"))
						TopBarAlpha -= 0.5f;
					else
						TopBarAlpha += 0.1f;
					TopBarAlpha = MathHelper.Clamp(TopBarAlpha, 0, 1);
					Character Daphne = Engine.CharacterByClassTag("daphne");
					// Daphne's bar uses the same 600-pixel scale with the water texture, placed
					// below any attacker bars.
					float HealthWidth = 600 / (Daphne.MaxHealth / Daphne.Health);
					Vector2 Pos = new Vector2(ScreenManager.GraphicsDevice.PresentationParameters.BackBufferWidth / 2 - 300,
											ScreenManager.GameConfig.HudOffset + HudBaseHeight);
					Game.DrawHealthBar(Pos, Game.lifebarwater, Game.lifebarbox, Game.lifeboxbarEnd, 600, HealthWidth, false, TopBarAlpha, false);

					var pos2 = new Vector2(ScreenManager.GraphicsDevice.PresentationParameters.BackBufferWidth / 2, Pos.Y + 10);
					Game.DrawObjectiveLabel(pos2, Daphne.Name, ScreenManager.Fonts.TimesNewRoman19, Game.ui_objective_label2, Game.ui_objective_label_cap2, 1, TopBarAlpha, TopBarAlpha, null, false);

					HudBaseHeight += Game.lifebar.Height * 1.25f;
				}
			}
		}
	}
}
