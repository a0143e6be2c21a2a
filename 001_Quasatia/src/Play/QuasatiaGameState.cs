/*
 * Holds part of the game screen: scoreboard drawing, temporary lights, constructors for local,
 * hosted, client and saved games, the score comparison, and many HUD fields and texture regions.
 * The constructors set the level name and network role before anything loads. Hosting or joining
 * as a client switches the network mode to ONLINE. The client constructor chains to the
 * two-argument one first, so it also gets the one-second transition times. FromSave builds a
 * non-host game from a SavedGame and carries over the saved play time. DrawScoreboard draws rows
 * in CharacterList's current order, so the list is expected to be sorted with
 * SortCharactersByScore beforehand.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demina;

namespace Quasatia.Play
{
    public partial class QuasatiaGame
    {
        /// <summary>
        /// One team's board (everyone's when Team is empty): a row for each character in the
        /// order of CharacterList, which DrawOnlineHud sorts by score, with name, score and
        /// deaths.
        /// </summary>
        public void DrawScoreboard(Vector2 Place, string Team, Color Color)
        {
            SpriteFont font = _screenManager.Fonts.TimesNewRoman16;
            // The cap is drawn once at Place, and the rows start just below its height.
            Spritebatch.Draw(_screenManager.UIDict.Texture, Place, ui_scoreboard_cap.Location, Color);
            Vector2 row = Place + new Vector2(0, ui_scoreboard_cap.Height);
            foreach (Character C in CharacterList)
            {
                // An empty Team shows every character. Any other value keeps only characters whose
                // CharacterColorName equals it exactly, including case.
                if (Team != "" && C.CharacterColorName != Team)
                    continue;
                Spritebatch.Draw(_screenManager.UIDict.Texture, row, ui_scoreboard.Location, Color);
                // A null name is drawn as an empty string. Text starts right of the portrait width
                // plus an 8-pixel gap, with score at 220 and deaths at 280 pixels from the row's
                // left edge.
                Spritebatch.DrawString(font, C.Name ?? "", row + new Vector2(ui_scoreboard_portrait.Width + 8, 4), Color.White);
                Spritebatch.DrawString(font, C.Score.ToString(), row + new Vector2(220, 4), Color.White);
                Spritebatch.DrawString(font, C.Deaths.ToString(), row + new Vector2(280, 4), Color.White);
                // Rows step by the larger of the row texture's height and the font's line spacing,
                // so rows do not overlap. For example, a 24-pixel row with 28-pixel spacing steps
                // 28.
                row.Y += Math.Max(ui_scoreboard.Height, font.LineSpacing);
            }
        }

        /// <summary>
        /// Created inline so AddTempLight can add to it without a null check.
        /// </summary>
        public List<TempLight> TempLights = new List<TempLight>();

        /// <summary>
        /// A light that shrinks away; the lighting stand-in draws no light.
        /// </summary>
        public void AddTempLight(float Size, Vector2 Position, Color? Color)
        {
            TempLights.Add(new TempLight { Light = new Krypton.Lights.Light2D(), ShrinkRate = Size });
        }

        /// <summary>
        /// A game on the level; Host is set to host it online.
        /// </summary>
        public QuasatiaGame(string Level, bool Host)
        {
            // A host gets ONLINE mode. Otherwise QuasatiaNetworkMode keeps the value it already
            // has, which on a new object is its default.
            Levelname = Level;
            isHost = Host;
            if (Host)
                QuasatiaNetworkMode = QuasatiaType.ONLINE;
            // Fading in and fading out each take one second.
            TransitionOnTime = TimeSpan.FromSeconds(1);
            TransitionOffTime = TimeSpan.FromSeconds(1);
        }

        /// <summary>
        /// A client of the game hosted at the address.
        /// </summary>
        public QuasatiaGame(string Level, bool IsHost, string Host)
            : this(Level, IsHost)
        {
            // The chained constructor has already run, so this sets ONLINE even when IsHost is
            // false. isHost still comes from IsHost.
            isClient = true;
            // The parameter named Host shadows the field, so the field is reached through this.
            this.Host = Host;
            QuasatiaNetworkMode = QuasatiaType.ONLINE;
        }

        /// <summary>
        /// The saved game's level, as it was saved.
        /// </summary>
        public static QuasatiaGame FromSave(SavedGame Saved)
        {
            // Always a non-host game on the saved level.
            QuasatiaGame game = new QuasatiaGame(Saved.CurrentLevel, false);
            game.SavedGame = Saved;
            // Play time resumes from the saved total rather than from zero.
            game.TotalGameTime = Saved.TotalGameTime;
            return game;
        }

        public TopBoxes TopBoxes;
        public List<string> FoundBlackmarketItems = new List<string>();
        public int ItemSelectItems_OriginalCount;
        public Rectangle ScreenLayer;
        public Vector2 NewMousePosition;

        /// <summary>
        /// Highest score first, for the scoreboard and the player's place.
        /// </summary>
        public int SortCharactersByScore(Character a, Character b)
        {
            // Compares b with a, reversing the usual order, so List.Sort gives descending scores:
            // 5, 9, 2 sort to 9, 5, 2. Equal scores return 0, and List.Sort is not stable, so tied
            // characters may change places.
            return b.Score.CompareTo(a.Score);
        }

        public Texture2D White;
        public bool IsSwitchingLevel;
        public bool IsNewGame;
        public bool ObserveModeNoViewChange;
        public bool GameScreenFadeWhite;
        public bool DeadMenuShown;
        public float HudAlpha;
        public float HudOffHandAlpha;
        public float HudArmorAlpha;
        public float HudCoinAlpha;
        public float HealthAlpha;
        public float ArmorAlpha;
        public float LastPurchaseItemAlpha;
        public int HealthNectarAmount;
        public int ArmorRepairAmount;
        /// <summary>
        /// Each TextureBounds names a region. DrawScoreboard uses the scoreboard regions' Location
        /// as the source rectangle within UIDict's texture and their Width and Height for layout.
        /// </summary>
        public TextureBounds cursor_crosshair;
        public TextureBounds cussor_crosshair_range;
        public TextureBounds cursor_grab;
        public TextureBounds cursor_grabfar;
        public TextureBounds cursor_grabbed;
        public TextureBounds cursor_talk;
        public TextureBounds cursor_door;
        public TextureBounds cursor_door_combat;
        public TextureBounds cursor_door_locked;
        public TextureBounds cursor_door_sealed;
        public TextureBounds cursor_door_sealed_key;
        public TextureBounds cursor_elevator_up;
        public TextureBounds cursor_elevator_down;
        public TextureBounds cursor_menu;
        public TextureBounds cursor_rejuv;
        public TextureBounds shield;
        public TextureBounds shield_out;
        public TextureBounds shield_cracked;
        public TextureBounds shieldmed;
        public TextureBounds shieldmed_cracked;
        public TextureBounds shieldmed_out;
        public TextureBounds shieldsmall;
        public TextureBounds shieldsmall_cracked;
        public TextureBounds shieldsmall_out;
        public TextureBounds MeleeDirection;
        public TextureBounds healthbar;
        public TextureBounds healthbarbox;
        public TextureBounds namebar;
        public TextureBounds hudbar;
        public TextureBounds divider;
        public TextureBounds lifebar;
        public TextureBounds lifebarwater;
        public TextureBounds lifebarbox;
        public TextureBounds lifeboxbarEnd;
        public TextureBounds armorbar;
        public TextureBounds staminabar;
        public TextureBounds armorbox;
        public TextureBounds armorboxEnd;
        public TextureBounds ui_coinbox;
        public TextureBounds ui_coinbox_cap;
        public TextureBounds ui_coinbox_fill;
        /// <summary>
        /// Unlike the surrounding TextureBounds regions, the few Texture2D fields here are whole
        /// textures.
        /// </summary>
        public Texture2D ui_bottomtile;
        public Texture2D headcrossout;
        public TextureBounds ui_potiontimer;
        public TextureBounds ui_bowblock;
        public TextureBounds ui_bowblock_gamepad;
        public TextureBounds ui_bowbox;
        public TextureBounds ui_keyblock;
        public TextureBounds ui_keybox;
        public TextureBounds ui_potionblock;
        public TextureBounds ui_potionblock_gamepad;
        public TextureBounds ui_potionbox;
        public TextureBounds ui_shieldblock;
        public TextureBounds ui_shieldblock_gamepad;
        public TextureBounds ui_shieldbox;
        public TextureBounds ui_swordblock_gamepad;
        public TextureBounds ui_swordblock;
        public TextureBounds ui_swordbox;
        public TextureBounds ui_miscbox;
        public TextureBounds ui_trapbox;
        public TextureBounds ui_trapblock;
        public TextureBounds ui_trapblock_gamepad;
        public TextureBounds ui_itembox_cap;
        public Texture2D ui_itembox_fill;
        public TextureBounds ui_hppotion;
        public TextureBounds ui_hppotion_double;
        public TextureBounds ui_armor;
        public TextureBounds ui_armor_double;
        public TextureBounds ui_hppotionbox;
        public TextureBounds ui_hppotionbox_gamepad;
        public TextureBounds ui_hppotionbox_cap;
        public TextureBounds ui_hppotionbox_fill;
        public TextureBounds ui_powerbox;
        public TextureBounds ui_selectorbox_fill;
        public TextureBounds ui_selectorbox_cap;
        public TextureBounds ui_objbox_cap;
        public Texture2D ui_objbox_fill;
        public TextureBounds ui_armourbox;
        public TextureBounds ui_strengthbar;
        public TextureBounds ui_ammocount;
        public TextureBounds ui_dpad_gamepad;
        public TextureBounds ui_crackoverlay;
        public TextureBounds ui_ldm;
        public TextureBounds ui_ldm_kills;
        public TextureBounds ui_scoreboard;
        public TextureBounds ui_scoreboard_cap;
        public TextureBounds ui_scoreboard_deaths;
        public TextureBounds ui_scoreboard_ping;
        public TextureBounds ui_scoreboard_portrait;
        public TextureBounds ui_scoreboard_score;
        public TextureBounds ui_objective_label;
        public TextureBounds ui_objective_label_cap;
        public TextureBounds loading_cog;
        public TextureBounds ui_objective_label2;
        public TextureBounds ui_objective_label_cap2;
        public TextureBounds UseNectarButton;
        public bool ScoreboardMode;
    }
}
