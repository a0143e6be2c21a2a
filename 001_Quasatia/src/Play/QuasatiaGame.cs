/*
 * Sets up and runs a match for the game engine. LoadContent fetches HUD and cursor textures from
 * the screen manager's UI dictionary, registers this game as the current game and engine, and then
 * sets up a local deathmatch, hosts a server, joins as a client, or loads armor classes for single
 * player. Hosted and bot characters are placed by SelectSpawnpoint, which retries random
 * spawnpoints against team, distance and Elimination-round rules. AutoSelectTeam balances Red
 * against Blue by counting existing characters. SpecialTriggers reacts to named level triggers,
 * GetAttackers rebuilds a character's attacker and follower lists, and SwitchLevel swaps levels
 * while holding the physics lock.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Demina;
using Quasatia.Helpers;
using Nuclex.UserInterface.Controls.Desktop;
using Nuclex.UserInterface.Visuals.Flat;
using Nuclex.UserInterface;
using Nuclex.UserInterface.Controls;
using Nuclex.UserInterface.Visuals;
#endregion

namespace Quasatia.Play
{
	public partial class QuasatiaGame : Engine
	{
		public override void LoadContent()
		{
			// The match mode and weapons mode are read from the game config once, here; the
			// spawning, team and class methods below all branch on these two fields.
			this.Gamemode = _screenManager.GameConfig.MpMode;
			this.Weaponsmode = _screenManager.GameConfig.MpWeapons;

			_screenManager.Game.IsMouseVisible = false;

			// Cursors, shields, bars and item boxes are looked up by string key in the screen
			// manager's UI dictionary, so each key must match an entry loaded there.
			cursor_crosshair = _screenManager.UIDict["crosshair-melee"];
			cussor_crosshair_range = _screenManager.UIDict["crosshair-ranged"];
			cursor_grab = _screenManager.UIDict["grab"];
			cursor_grabfar = _screenManager.UIDict["grab_far"];
			cursor_grabbed = _screenManager.UIDict["grabbed"];
			cursor_talk = _screenManager.UIDict["talk"];
			cursor_door = _screenManager.UIDict["door"];
			cursor_door_combat = _screenManager.UIDict["door-combat"];
			cursor_door_locked = _screenManager.UIDict["door-locked"];
			cursor_door_sealed = _screenManager.UIDict["door-sealed"];
			cursor_door_sealed_key = _screenManager.UIDict["door-sealed-key"];
			cursor_elevator_up = _screenManager.UIDict["elevator-up"];
			cursor_elevator_down = _screenManager.UIDict["elevator-down"];
			cursor_menu = _screenManager.UIDict["menu"];
			cursor_rejuv = _screenManager.UIDict["rejuv-fountain"];

			shield = _screenManager.UIDict["shield-in"];
			shield_out = _screenManager.UIDict["shield"];
			shield_cracked = _screenManager.UIDict["shield-cracked"];

			shieldmed = _screenManager.UIDict["shieldmed-inner"];
			shieldmed_cracked = _screenManager.UIDict["shieldmed-cracked"];
			shieldmed_out = _screenManager.UIDict["shieldmed"];

			shieldsmall = _screenManager.UIDict["shieldsmall-inner"];
			shieldsmall_cracked = _screenManager.UIDict["shieldsmall-cracked"];
			shieldsmall_out = _screenManager.UIDict["shieldsmall"];

			MeleeDirection = _screenManager.UIDict["melee-direction"];

			healthbar = _screenManager.UIDict["hpbar-small"];
			healthbarbox = _screenManager.UIDict["hpbar-small-box"];
			namebar = _screenManager.UIDict["namebox-small"];
			hudbar = _screenManager.UIDict["hud-bar"];
			divider = _screenManager.UIDict["divider"];
			lifebar = _screenManager.UIDict["life-bar"];
			lifebarwater = _screenManager.UIDict["life-bar-water"];
			lifebarbox = _screenManager.UIDict["life-bar-box"];
			lifeboxbarEnd = _screenManager.UIDict["life-bar-box-end"];
			armorbar = _screenManager.UIDict["armor-bar"];
			staminabar = _screenManager.UIDict["stamina-bar"];
			armorbox = _screenManager.UIDict["armour-bar-box"];
			armorboxEnd = _screenManager.UIDict["armour-bar-box-end"];

			ui_coinbox = _screenManager.UIDict["ui-coinbox"];
			ui_coinbox_cap = _screenManager.UIDict["ui-coinbox-cap"];
			ui_coinbox_fill = _screenManager.UIDict["ui-coinbox-fill"];

			// These two textures come straight from the content pipeline rather than from the UI
			// dictionary.
			ui_bottomtile = _screenManager.Content.Load<Texture2D>(@"UI\Hud\ui-bottomtile");
			headcrossout = _screenManager.Content.Load<Texture2D>(@"UI\charheads\head-crossout");

			ui_potiontimer = _screenManager.UIDict["ui-potiontimer"];
			ui_bowblock = _screenManager.UIDict["ui-bowblock"];
			ui_bowblock_gamepad = _screenManager.UIDict["ui-bowblock-gamepad"];
			ui_bowbox = _screenManager.UIDict["ui-bowbox"];

			ui_keyblock = _screenManager.UIDict["ui-keyblock"];
			ui_keybox = _screenManager.UIDict["ui-keybox"];
			ui_potionblock = _screenManager.UIDict["ui-potionblock"];
			ui_potionblock_gamepad = _screenManager.UIDict["ui-potionblock-gamepad"];
			ui_potionbox = _screenManager.UIDict["ui-potionbox"];
			ui_shieldblock = _screenManager.UIDict["ui-shieldblock"];
			ui_shieldblock_gamepad = _screenManager.UIDict["ui-shieldblock-gamepad"];
			ui_shieldbox = _screenManager.UIDict["ui-shieldbox"];
			ui_swordblock_gamepad = _screenManager.UIDict["ui-swordblock-gamepad"];
			ui_swordblock = _screenManager.UIDict["ui-swordblock"];
			ui_swordbox = _screenManager.UIDict["ui-swordbox"];
			ui_miscbox = _screenManager.UIDict["ui-miscbox"];
			ui_trapbox = _screenManager.UIDict["ui-trapbox"];
			ui_trapblock = _screenManager.UIDict["ui-trapblock"];
			ui_trapblock_gamepad = _screenManager.UIDict["ui-trapblock-gamepad"];
			ui_itembox_cap = _screenManager.UIDict["ui-itembox-cap"];
			ui_itembox_fill = ScreenManager.Content.Load<Texture2D>(@"UI/Hud/ui-itembox-fill");

			ui_hppotion = _screenManager.UIDict["ui-hppotion"];
			ui_hppotion_double = _screenManager.UIDict["ui-hppotion-double"];
			ui_armor = _screenManager.UIDict["ui-armor"];
			ui_armor_double = _screenManager.UIDict["ui-armor-double"];
			ui_hppotionbox = _screenManager.UIDict["ui-hppotionbox"];
			ui_hppotionbox_gamepad = _screenManager.UIDict["ui-hppotionbox-gamepad"];
			ui_hppotionbox_cap = _screenManager.UIDict["ui-hppotionbox-cap"];
			ui_hppotionbox_fill = _screenManager.UIDict["ui-hppotionbox-fill"];
			ui_powerbox = _screenManager.UIDict["ui-powerbox"];
			ui_selectorbox_fill = _screenManager.UIDict["ui-selectorbox-fill"];
			ui_selectorbox_cap = _screenManager.UIDict["ui-selectorbox-cap"];
			ui_objbox_cap = _screenManager.UIDict["ui-objbox-cap"];
			ui_objbox_fill = ScreenManager.Content.Load<Texture2D>(@"UI/Hud/ui-objbox-fill");
			ui_armourbox = _screenManager.UIDict["ui-armourbox"];
			ui_strengthbar = _screenManager.UIDict["ui-strengthbar"];
			ui_ammocount = _screenManager.UIDict["ui-ammocount"];

			ui_dpad_gamepad = _screenManager.UIDict["ui-dpad-gamepad"];
			ui_crackoverlay = _screenManager.UIDict["inv-cracking"];

			ui_ldm = _screenManager.UIDict["ldm-kills"];
			ui_ldm_kills = _screenManager.UIDict["ldm-kills-inv"];
			ui_scoreboard = _screenManager.UIDict["ui-scoreboard"];
			ui_scoreboard_cap = _screenManager.UIDict["ui-scoreboard-cap"];
			ui_scoreboard_deaths = _screenManager.UIDict["ui-scoreboard-deaths"];
			ui_scoreboard_ping = _screenManager.UIDict["ui-scoreboard-ping"];
			ui_scoreboard_portrait = _screenManager.UIDict["ui-scoreboard-portrait"];
			ui_scoreboard_score = _screenManager.UIDict["ui-scoreboard-score"];
			ui_objective_label = _screenManager.UIDict["ui-objective-label"];
			ui_objective_label_cap = _screenManager.UIDict["ui-objective-label-cap"];
			loading_cog = _screenManager.UIDict["save-cog"];

			ui_objective_label2 = _screenManager.UIDict["ui-objective-label2"];
			ui_objective_label_cap2 = _screenManager.UIDict["ui-objective-label2-cap"];

			White = _screenManager.BlankTexture;

			// Registers this instance so other code can reach it through the screen manager;
			// SpecialTriggers itself reaches the player through CurrentQuasatiaGame.
			_screenManager.CurrentQuasatiaGame = this;
			_screenManager.CurrentEngine = this;

			//Sound
			_screenManager.Soundtrack.SetVolume();
			_screenManager.Soundtrack.Enabled = true;
			_screenManager.ViewDistance = 55;

			TopBoxes = new TopBoxes(this);

			base.LoadContent();

			//LOCAL DEATHMATCH HACK
			if (LocalDMMode)
			{
				// Class files are loaded only when their key is missing, so a second local match
				// reuses the entries already in the dictionaries.
				if (!Classes.GameObjectClasses.ContainsKey(@"Random\mp-common"))
					ScreenManager.LoadClasses.LoadGameObjectClassFile(@"Random\mp-common");

				if (!Classes.CharacterClasses.ContainsKey("LDMPlayer"))
					ScreenManager.LoadClasses.LoadCharacterFile("LDMPlayer");

				CharacterClass Class = Classes.CharacterClasses["LDMPlayer"];
				// The configured local health is written onto the LDMPlayer class entry, not onto
				// a single character.
				Class.Health = _screenManager.GameConfig.LocalPlayerHealth;

				GameObjectClass Drops = Classes.GameObjectClasses[@"Random\mp-common"];

				LocalMPWeaponsType Collection = null;

				// Every collection is checked, so if two share the configured name, the last one
				// in the list is used.
				foreach (LocalMPWeaponsType I in _screenManager.ItemDropsSettings.LocalMPCollections)
					if (I.Name == _screenManager.GameConfig.LocalWeaponDrop)
						Collection = I;

				// The chosen collection supplies both the random drops of the mp-common object
				// class and the default items of the LDMPlayer class.
				Drops.RandomObjectsSpawned = Collection.Drops;
				Class.DefaultItems = Collection.DefaultItems;
			}

			// Local deathmatch always creates exactly two players, Red and Blue, each placed at a
			// spawnpoint for its own color.
			if (LocalDMMode)
			{
				FragLimit = _screenManager.GameConfig.FragLimit;
				Character Player1 = new Character();
				Player1.Classname = "LDMPlayer";
				Player1.CharacterColorName = "Red";
				Player1.Position = SelectSpawnpoint("Red");

					// On ldm-giants the Red player becomes a DMPlayerGiant with the GiantPlayer
					// shield and keeps its default skin; on any other level it uses the
					// guard-heavy01 skin.
					if (Levelname == "ldm-giants")
					{
						Player1.Classname = "DMPlayerGiant";
						Player1.StartingObjects = new List<string>();
						Player1.StartingObjects.Add("Shields\\GiantPlayer");
					}
					else
						Player1.Skinfile = "guard-heavy01";

				AddEntity(Player1);

				Character Player2 = new Character();
				Player2.Classname = "LDMPlayer";
				Player2.CharacterColorName = "Blue";
				Player2.Position = SelectSpawnpoint("Blue");

					if (Levelname == "ldm-giants")
					{
						Player2.Classname = "DMPlayerGiant";
						Player2.Skinfile = "giant-zeus";
						Player2.StartingObjects = new List<string>();
						Player2.StartingObjects.Add("Shields\\GiantZeus");
					}
					else
						Player2.Skinfile = "guard-medium01";

				AddEntity(Player2);

				// Each player starts with the other as its last attacker.
				Player2.LastAttacker = Player1;
				Player1.LastAttacker = Player2;

				if (_screenManager.GameConfig.LocalInAirRoll)
				{
					Player1.PosiedonSymbol = true;
					Player2.PosiedonSymbol = true;
				}
			}

      		else if (isHost)
			{
				// The host takes frag and time limits from config, starts the server, and only
				// then adds its own characters.
				FragLimit = _screenManager.GameConfig.FragLimit;
				TimeLimit = _screenManager.GameConfig.TimeLimit;
				Network.ServerStart();
				_screenManager.Game.Window.Title = "Quasatia - Server";
				AddServerCharacters();
			}
			else if (isClient)
			{
				// A client connects to the Host address; characters for a client are added through
				// AddClient.
				Network.ClientStart(Host);
				_screenManager.Game.Window.Title = "Quasatia - Client";
			}
			else
			{
				_screenManager.LoadClasses.LoadArmorClasses();
			}

			// Positive y is downward here, so this pulls bodies down at 110 units per second
			// squared.
			World.Gravity = new Vector2(0f, 110f);

			// The Use Nectar prompt texture is set only when the bound button has a texture;
			// otherwise UseNectarButton is left unchanged.
			if (_screenManager.ButtonTextures.ContainsKey(_screenManager.KeysBinds["Use Nectar"].Button))
				UseNectarButton = _screenManager.ButtonTextures[_screenManager.KeysBinds["Use Nectar"].Button];
		}

		public void AddServerPlayer()
		{
			// The host's player is named as a client's JOIN names its own.
			Character NewPlayer = new Character();
			// Falls back to "Player" when no profile is selected.
			NewPlayer.Name = _screenManager.CurrentProfile ?? "Player";

			if (Weaponsmode == WeaponsMode.Classes)
				NewPlayer.Classname = _screenManager.GameConfig.PlayerClass;
			else
				NewPlayer.Classname = "DMPlayer";

			// Outside plain DeathMatch the configured team color is overwritten with the balanced
			// choice, and the new value stays in GameConfig.
			if (Gamemode != GamemodeOnline.DeathMatch)
				_screenManager.GameConfig.TeamColor = AutoSelectTeam();

			NewPlayer.CharacterColorName = _screenManager.GameConfig.TeamColor;
			NewPlayer.Position = SelectSpawnpoint(_screenManager.GameConfig.TeamColor);

			AddEntity(NewPlayer);
		}

		public override void AddServerCharacters()
		{
			// In Classes weapons mode the host's player is not added here, only bots.
			if (Weaponsmode != WeaponsMode.Classes)
				AddServerPlayer();

			// Adds MPBots bots; a count of zero adds none.
			for(int i = 0; i < _screenManager.GameConfig.MPBots; i++)
				AddBot();
		}

		public override Vector2 SelectSpawnpoint(string Color)
		{
			// With no spawnpoints the method logs a message and returns the middle of the level
			// section, above its origin: Width 200 and Height 100 give (100, -50).
			if (Spawnpoints.Count == 0)
			{
				AddConsoleText("No spawnpoints in level!");
				return new Vector2(LevelSection.Width/2f, -LevelSection.Height/2f);
			}

			Vector2 Attempt;
			bool Near = false;
			bool Rejected = false;
			bool TooCloseToTeam = false;
			int Tries = 0;

			do
			{
				Near = false;
				Rejected = false;
				TooCloseToTeam = false;

				// Tries is part of the first argument, so each retry makes a different call to
				// pick an index in the range 0 to Spawnpoints.Count.
				int Selection = (int)MiscFunc.RandomBetween(CharacterList.Count + Tries, 0, Spawnpoints.Count);

				// The chosen spawnpoint is nudged by RandomBetween(-1, 1) on each axis.
				Attempt = Spawnpoints[Selection].Position + new Vector2(MiscFunc.RandomBetween(-1, 1), MiscFunc.RandomBetween(-1, 1));

				foreach (Character C in CharacterList)
				{
					// In Team Deathmatch and Elimination, a teammate within 10 units marks the
					// attempt as crowding the team, and teammates are then skipped for the wider
					// check below.
					if (Gamemode == GamemodeOnline.Team_Deathmatch || Gamemode == GamemodeOnline.Elimination)
					{
						if (C.CharacterColorName == Color)
						{
							if (Vector2.Distance(C.Position, Attempt) < 10)
								TooCloseToTeam = true;
							continue;
						}
					}

					// Any other character within 30 units makes the attempt Near, except in
					// Elimination or local deathmatch. For example, an enemy 25 units away in Team
					// Deathmatch forces a retry.
					if (Gamemode != GamemodeOnline.Elimination && !LocalDMMode && Vector2.Distance(C.Position, Attempt) < 30)
						Near = true;
				}

				if (Gamemode != GamemodeOnline.Elimination)
				{
					// Outside Elimination, Blue rejects red spawnpoints and Red rejects blue ones;
					// neutral spawnpoints and other colors are accepted.
					if ((Color == "Blue" && Spawnpoints[Selection].Class.Type == GameObjectType.SPAWNPOINT_RED) ||
						(Color == "Red" && Spawnpoints[Selection].Class.Type == GameObjectType.SPAWNPOINT_BLUE))
					{
						Rejected = true;
					}
				}

				if (Gamemode == GamemodeOnline.Elimination)
				{
					// Odd round numbers make Red the attacking side.
					bool RedAttackingSide = Elimination_RoundNumber % 2 == 1 ? true : false;

					// Neutral spawnpoints are never used in Elimination.
					if (Spawnpoints[Selection].Class.Type == GameObjectType.SPAWNPOINT)
						Rejected = true;

					else
					{
						// The defending team rejects blue spawnpoints and the attacking team
						// rejects red ones. In round 3, Red attacks, so Red can only use
						// SPAWNPOINT_BLUE and Blue can only use SPAWNPOINT_RED.
						if (((!RedAttackingSide && Color == "Red") || (RedAttackingSide && Color == "Blue")) &&
						Spawnpoints[Selection].Class.Type == GameObjectType.SPAWNPOINT_BLUE)
						{
							Rejected = true;
						}

						if (((!RedAttackingSide && Color == "Blue") || (RedAttackingSide && Color == "Red")) &&
						Spawnpoints[Selection].Class.Type == GameObjectType.SPAWNPOINT_RED)
							Rejected = true;
					}
				}

				// Each pass counts as a try, including a pass that ends up accepted.
				Tries++;

			} while ((Near || Rejected || (TooCloseToTeam && Tries < 15)) && Tries < 100);

			// A crowded teammate only forces retries for the first 15 tries. After 100 tries the
			// last attempt is returned even if it was near, rejected or crowded.
			return Attempt;
		}

		public string AutoSelectTeam()
		{
			int RedCount = 0;
			int BlueCount = 0;

			foreach (Character C in CharacterList)
			{
				if (C.CharacterColorName == "Red")
					RedCount++;
				else
					BlueCount++;
			}

			// Any color other than Red counts as Blue. Ties go to Red: 3 Red and 2 Blue gives
			// "Blue", and 2 and 2 gives "Red".
			return RedCount > BlueCount ? "Blue" : "Red";
		}

		public void AddBot()
		{
			Character NewPlayer = new Character();

			if (Gamemode == GamemodeOnline.Team_Deathmatch || Gamemode == GamemodeOnline.Elimination)
				NewPlayer.CharacterColorName = AutoSelectTeam();
			else
				NewPlayer.CharacterColorName = _screenManager.PlayerColorsList[(int)MiscFunc.RandomBetween(0, _screenManager.PlayerColorsList.Count)];

			// The skin is drawn from the MPSkins list, and its filename is the key for looking up
			// the sound class in the screen manager's MPSkins dictionary.
			NewPlayer.Skinfile = _screenManager.MultiplayerSettings.MPSkins[(int)MiscFunc.RandomBetween(0, _screenManager.MultiplayerSettings.MPSkins.Count)].Filename;
			NewPlayer.SoundClass = _screenManager.MPSkins[NewPlayer.Skinfile].Soundclass;

			if (Weaponsmode == WeaponsMode.Classes)
				NewPlayer.Classname = _screenManager.MultiplayerSettings.MPClasses[(int)MiscFunc.RandomBetween(0, _screenManager.MultiplayerSettings.MPClasses.Count)].Filename;
			else
				NewPlayer.Classname = "DMPlayer";

			NewPlayer.Name = "Bot";
			// BotID comes from the object's hash code and also offsets the name choice below.
			NewPlayer.BotID = NewPlayer.GetHashCode();

			if (_screenManager.MultiplayerSettings.BotNames != null)
			{
				// Up to 20 names are tried, each offset by BotID plus the attempt number. If all
				// 20 are already taken, the last candidate is kept anyway. Without a BotNames list
				// the name stays "Bot".
				for (int i = 0; i < 20; i++)
				{
					NewPlayer.Name = MiscFunc.RandomElement(_screenManager.MultiplayerSettings.BotNames, (int)NewPlayer.BotID + i) + "-Bot";

					bool Taken = false;

					foreach (Character C in CharacterList)
					{
						if (NewPlayer.Name == C.Name)
							Taken = true;
					}

					if (!Taken)
						break;
				}
			}

			// The spawnpoint is chosen only after the color is set, because SelectSpawnpoint
			// filters by that color.
			NewPlayer.Position = SelectSpawnpoint(NewPlayer.CharacterColorName);

			AddEntity(NewPlayer);
			// Bots are also tracked in BotPlayers, which RemoveBot removes them from.
			BotPlayers.Add(NewPlayer);

			AddNetworkConsoleText(NewPlayer.Name + " added to game");
		}

		public void RemoveBot(Character Char)
		{
			// The network is told about the removal before the bot leaves BotPlayers and the
			// entity list.
			AddNetworkConsoleText(Char.Name + " removed from game");
			Network.ServerBotRemoved(Char);
			BotPlayers.Remove(Char);
			RemoveEntity(Char);
		}

		public override void SpecialTriggers(string Trigger)
		{
			// The achi- prefix is stripped only when something follows it, so "achi-GuardsPaid" is
			// handled as "GuardsPaid", while "achi-" alone is left unchanged.
			if (Trigger.Length > 5 && Trigger.Substring(0, 5) == "achi-")
			{
				Trigger = Trigger.Remove(0, 5);
			}
			//Quest Items

			if (Trigger.Contains("remove-"))
			{
				// Matching items are collected first and removed in a second loop, so the
				// inventory is not changed while its slots are being enumerated.
				List<GameObjectClass> Remove = new List<GameObjectClass>();

				foreach (InventorySlot I in Player.MainInventory.InventorySlots)
				{
					// Only the first item in each slot is checked, and its
					// RemoveFromInventoryOnTrigger must equal the whole trigger.
					if (!string.IsNullOrEmpty(I.Items[0].Item.RemoveFromInventoryOnTrigger) && I.Items[0].Item.RemoveFromInventoryOnTrigger == Trigger)
						Remove.Add(I.Items[0].Item);
				}

				foreach (GameObjectClass I in Remove)
					InventoryFunc.RemoveItem(Player, I);
			}

			// The persephone_warmth symbol is removed only if the player holds it.
			if (Trigger == "DemetersSheaf" && Player.SymbolInventory.InventorySlotsDictionary.ContainsKey("Symbols\\persephone_warmth"))
			{
				InventoryFunc.RemoveItem(ScreenManager.CurrentQuasatiaGame.Player, Classes.GameObjectClasses["Symbols\\persephone_warmth"]);
			}
			else if (Trigger == "MapTutorial" && !IsTriggered("MapTutorial") && !IsTriggered("objectives-shown"))
			{
				// The hint appears only while neither MapTutorial nor objectives-shown has fired.
				// Arena tutorial mode points to the map, otherwise to objectives. The gamepad text
				// leaves blank spaces where the back button image is drawn.
				if (ArenaTutorialMode)
				{
					if (!input.GamepadMode)
						AddConsoleText("Press " + MiscFunc.KeyToString(_screenManager.KeysBinds["Map"]) + " to view map", true, false, ConsoleTextType.ObjectiveText, "map-seen");
					else
						AddConsoleText("Press      to view map", true, false, ConsoleTextType.ObjectiveText, "map-seen", _screenManager.buttonBack);
				}
				else
				{
					if (!input.GamepadMode)
						AddConsoleText("Press " + MiscFunc.KeyToString(_screenManager.KeysBinds["Map"]) + " to view objectives", true, false, ConsoleTextType.ObjectiveText, "objectives-shown");
					else
						AddConsoleText("Press      to view objectives", true, false, ConsoleTextType.ObjectiveText, "objectives-shown", _screenManager.buttonBack);
				}
			}
			else if (Trigger == "GuardsPaid")
			{
				// Twenty coins are taken only if the player is currently being attacked, but the
				// attacker list is cleared either way.
				if (Player.CombatAttackers.Count > 0)
					InventoryFunc.GiveCoins(Player, -20);
				Player.CombatAttackers.Clear();

				// Every character stops treating the player as its last attacker. Those away from
				// their starting AI state return, and none calls for help again for 5 time units.
				foreach (Character C in CharacterList)
				{
					if (C.LastAttacker == Player)
						C.LastAttacker = null;

					if (C.AIState != C.AIState_Start)
					{
						C.AIState = AIState.RETURN;
						C.FocusCharacterAction = null;
					}

					C.FindCharacterEnemy = false;
					C.AINextHelpCallCheck = Time + 5;
				}
			}
		}

		public override Character AddClient(long ID, Character NewPlayer)
		{
			// Only the non-client side assigns a position, using a spawnpoint when any exist and
			// the local player's start position otherwise.
			if (!isClient)
			{
				//Give Player Spawnpoint
				if (Spawnpoints.Count > 0)
					NewPlayer.Position = SelectSpawnpoint(NewPlayer.CharacterColorName);

				else
					NewPlayer.Position = Player.StartPosition;
			}

			AddNetworkConsoleText(NewPlayer.Name + " joined game");

			// Outside Classes weapons mode, a client's class request is replaced by DMPlayer.
			if (Weaponsmode != WeaponsMode.Classes)
			{
				NewPlayer.Classname = "DMPlayer";
			}

			NetPlayers.Add(NewPlayer);

			// NetID is set before the entity is added, and the response time starts at the current
			// time.
			NewPlayer.NetID = ID;
			AddEntity(NewPlayer, true);
			NewPlayer.LastNetResponse = Time;

			return NewPlayer;
		}

		public static void GetAttackers(Character C)
		{
			// All three lists are emptied first, so a call made before the game has started leaves
			// them empty.
			C.CombatAttackers.Clear();
			C.AllPossibleAttackers.Clear();
			C.Followers.Clear();

			if (C.Engine.StartedGame)
			{
				foreach (Character O in C.Engine.CharacterList)
				{
					if (!O.Disabled && O != C && !O.Class.NoCurrentAttacker)
					{
						// In local deathmatch every other enabled character counts as both a
						// combat attacker and a possible attacker, whatever its state.
						if (C.Engine.LocalDMMode)
						{
							C.CombatAttackers.Add(O);
							C.AllPossibleAttackers.Add(O);
						}
						else
						{
							if (O.State != CharacterState.DEAD)
							{
								//this is included because they can be sourounded during dialog
								//incase they say attack in dialog, AIState won't be set to COMBAT

								if (O.Team != C.Team &&
									O.FindCharacter == C &&
									O.Class.Type != CharacterType.SENTRY &&
									O.Class.Type != CharacterType.FISH &&
									O.FindCharacterEnemy &&
									(O.AIState == AIState.ONGUARD && O.FocusCharacter == C ||
									O.AIState == AIState.FINDHELP ||
									O.AIState == AIState.ITEM_PICKUP ||
									O.AIState == AIState.ITEM_PRECHARGE ||
									O.AIState == AIState.COMBAT ||
									O.AIState == AIState.FINDENEMY))
								{
									// A hostile character counts only while its
									// FindCharacterTimeLost is later than the current time.
									if (O.FindCharacterTimeLost > C.Engine.Time)
										C.CombatAttackers.Add(O);
								}

								// A character is a possible attacker if any of its player-targeted
								// actions enters COMBAT or ONGUARD or attacks; break keeps it from
								// being added twice.
								foreach (CharacterAction Action in O.CharacterActions)
								{
									if ((Action.AIType & AIType.PLAYER) == AIType.PLAYER)
									{
										if (Action.FocusAIState == AIState.COMBAT || Action.FocusAIState == AIState.ONGUARD || Action.Attack == true)
										{
											C.AllPossibleAttackers.Add(O);
											break;
										}
									}
								}

								// Followers are living characters owned by C that currently have a
								// focus character.
								if (O.Owner == C && O.FocusCharacter != null && O.State != CharacterState.DEAD)
									C.Followers.Add(O);
							}
						}
					}
				}
			}
		}

		private void SwitchLevel()
		{
			// Screen effects are hidden for the whole swap and shown again once the lock is
			// released.
			ScreenManager.ScreenEffects.Visible = false;

			// The swap runs while holding physicsSimLock, and Monitor.Pulse at the end wakes a
			// thread waiting on that lock.
			lock (physicsSimLock)
			{
				if(ScreenManager.GameConfig.DeveloperMode)
				{
					if (StopWatch == null)
						StopWatch = new System.Diagnostics.Stopwatch();

					StopWatch.Restart();
				}

					GameScreenFade = false;

					// Only the first saved entry for the current level is replaced, and the new
					// save is appended at the end.
					if (SavePlayerOnClear)
					{
						SavedLevel Saved = null;

						foreach (SavedLevel L in SavedGame.Levels)
						{
							if (L.Levelname == Levelname)
							{
								Saved = L;
								break;
							}
						}

						if (Saved != null)
							SavedGame.Levels.Remove(Saved);

						SavedGame.Levels.Add(SaveLevel(true));
					}

					// While StartedGame is false, GetAttackers leaves every list empty.
					StartedGame = false;

					// The new level is loaded before the old one is cleared, and Levelname changes
					// only after ClearLevel has run.
					LoadLevel(LevelSwitch);
					ClearLevel();

					Levelname = LevelSwitch;

					ProcessLevel();

					// A host adds its player and bots again on every level switch.
					if (isHost)
						AddServerCharacters();

					StartLevel();

					if (ScreenManager.GameConfig.DeveloperMode)
						AddDevConsoleText("Level load time: " + StopWatch.ElapsedMilliseconds.ToString());

				System.Threading.Monitor.Pulse(physicsSimLock);
			}

			ScreenManager.ScreenEffects.Visible = true;
		}
	}
}
