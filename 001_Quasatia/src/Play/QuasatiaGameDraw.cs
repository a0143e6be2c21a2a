/*
 * Draws the game screen's interaction prompts, cursors and online score HUD. DrawInteract first
 * turns the focused entity into an InteractType stored on the character. It then picks an icon, an
 * optional travel label and, for gamepad players, an X-button substitute, and fills the icon while
 * a wait timer runs. DrawCursor chooses between the menu cursor, the crosshair and the melee
 * direction marker from dialogue state, gamepad mode and the mouse-control setting, and hands the
 * marker to DrawCharge, which rotates it. DrawOnlineHud sorts CharacterList by score, builds a
 * rank, score and time line, and lays out scoreboards while the scoreboard is open or the game has
 * ended.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using Krypton;
using Demina;
using Krypton.Lights;
using DialogueSystem;
using Microsoft.Xna.Framework.GamerServices;
using ProjectMercury.Emitters;
using ProjectMercury.Modifiers;

namespace Quasatia.Play
{
    public partial class QuasatiaGame
    {
        /// <summary>
        /// Sets C.InteractType from the focused entity, then draws the prompt at the entity's
        /// display position, faded by InteractAlpha. FocusEntity must not be null, because its Type
        /// is read before any null check; the later null checks guard only the positioning and
        /// label steps.
        /// </summary>
        public void DrawInteract(Entity FocusEntity, float InteractAlpha, Character C)
        {
            TextureBounds Texture = null;
            // Reset on every call so a value left from an earlier focus never survives. Each
            // branch below writes a new type only when its case applies, so any entity that
            // matches no case ends with NONE and gets no icon.
            C.InteractType = InteractType.NONE;
            // Decides whether prompts use the X button: the config must allow it, and input must
            // be in gamepad mode or local DM mode. Most icons are swapped for the button texture
            // further down when this is true.
            Boolean DrawButton = _screenManager.GameConfig.ShowXButton && (input.GamepadMode || C.Engine.LocalDMMode);
            if (FocusEntity.Type == EntityType.CHARACTER)
            {
                Character FocusChar = (Character)FocusEntity;
                // Characters are only interactable outside online mode and while alive. Otherwise
                // InteractType stays NONE, but the positioning code and the name label at the end
                // still run.
                if (C.Engine.QuasatiaNetworkMode != QuasatiaType.ONLINE && FocusChar.State != CharacterState.DEAD)
                {
                    if (FocusChar.Class.Ridable)
                    {
                        // Already riding this mount: return before anything is drawn, including
                        // the name label, with InteractType left at NONE.
                        if (C.Riding == FocusChar)
                        {
                            return;
                        }
                        FocusEntity = FocusChar;
                        C.InteractType = InteractType.HANDS;
                    }
                    else if (FocusChar.AI_DialogType != null && !FocusChar.InDialog)
                    {
                        FocusEntity = FocusChar;
                        // TALK is the default for a character with a dialog type who is not
                        // already in a dialog. The CharIcon checks then replace it with a store
                        // type in the order shown. ForceConversation is only reached when no store
                        // icon matches, and it clears the prompt to NONE.
                        C.InteractType = InteractType.TALK;
                        if (FocusChar.Class.CharIcon == CharIconType.WEAPONS)
                        {
                            C.InteractType = InteractType.STORE_WEAPONS;
                        }
                        else if (FocusChar.Class.CharIcon == CharIconType.RECIPES)
                        {
                            C.InteractType = InteractType.STORE_POTION;
                        }
                        else if (FocusChar.Class.CharIcon == CharIconType.ARMOR)
                        {
                            C.InteractType = InteractType.STORE_ARMOUR;
                        }
                        else if (FocusChar.Class.CharIcon == CharIconType.UPGRADE)
                        {
                            C.InteractType = InteractType.STORE_TRAINER;
                        }
                        else if (FocusChar.Class.CharIcon == CharIconType.BLACKMARKET)
                        {
                            C.InteractType = InteractType.STORE_BLACKMARKET;
                        }
                        else if (FocusChar.Class.CharIcon == CharIconType.SHOP)
                        {
                            C.InteractType = InteractType.STORE_ITEMS;
                        }
                        else if (FocusChar.AI_DialogType.ForceConversation)
                        {
                            C.InteractType = InteractType.NONE;
                        }
                    }
                }
            }
            else if (FocusEntity.Type == EntityType.OBJECT)
            {
                GameObject FocusObject = (GameObject)FocusEntity;
                // A pickup that CheckPickup accepts wins over every object type. Objects that fail
                // the check fall through to the type chain below.
                if (FocusObject.Pickup != null && CFunc.CheckPickup(C, FocusObject))
                {
                    C.InteractType = InteractType.PICKUP;
                }
                else if (FocusObject.Class.Type == GameObjectType.SIGNPOST)
                {
                    C.InteractType = InteractType.HANDS;
                } 
                else if (FocusObject.Class.Type == GameObjectType.DIFFICULTYSELECT)
                {
                    C.InteractType = InteractType.HANDS;
                }
                else if (FocusObject.Class.Type == GameObjectType.COMPASS)
                {
                    C.InteractType = InteractType.HANDS;
                }
                else if (FocusObject.Class.Type == GameObjectType.CLAYHUMAN)
                {
                    C.InteractType = InteractType.HANDS;
                    // The clay human's prompt disappears once the engine reports the
                    // "ClayHumanStarted" trigger.
                    if (FocusObject.Engine.IsTriggered("ClayHumanStarted"))
                    {
                        C.InteractType = InteractType.NONE;
                    }
                }
                else if (FocusObject.Class.Type == GameObjectType.FOUNTAIN && FocusObject.On)
                {
                    // Fountains only give a prompt while On; an off fountain matches no later
                    // branch and stays NONE.
                    C.InteractType = InteractType.FOUNTAIN;
                }
                else if (FocusObject.Class.Type == GameObjectType.LOCKBOX)
                {
                    C.InteractType = InteractType.HANDS;
                }
                else if (FocusObject.Class.Type == GameObjectType.SWITCH)
                {
                    // Switches are offered when unsealed and still off. A class that allows
                    // turning off is offered regardless of its seal or state.
                    if ((!FocusObject.Sealed && !FocusObject.On) || FocusObject.Class.SwitchAllowTurnOff)
                    {
                        C.InteractType = InteractType.SWITCH;
                    }
                    
                } else if (FocusObject.Class.Type == GameObjectType.CONCH || FocusObject.Class.Type == GameObjectType.QUAKESTONE)
                {
                    // Conches and quakestones share the switch prompt, but only their seal
                    // matters; their On state is ignored.
                    if (!FocusObject.Sealed)
                    {
                        C.InteractType = InteractType.SWITCH;
                    }
                    
                }
                else if (FocusObject.Class.Type == GameObjectType.DOOR || FocusObject.Class.Type == GameObjectType.LOCKBOX || FocusObject.Class.Type == GameObjectType.COMPASS || FocusObject.Class.Type == GameObjectType.LEVELDOOR || FocusObject.Class.Type == GameObjectType.SAMELEVELDOOR || FocusObject.Class.Type == GameObjectType.SHRINE)
                {
                    // For a sealed door, the key icon appears only when a key name is set and the
                    // seal is not trigger-based. Every other sealed case shows the plain sealed
                    // icon.
                    if (FocusObject.Sealed)
                    {
                        if (!String.IsNullOrEmpty(FocusObject.Key) && !FocusObject.TriggerSealed)
                        {
                            C.InteractType = InteractType.DOOR_SEALED_KEY;
                        }
                        else
                        {
                            C.InteractType = InteractType.DOOR_SEALED;
                        }
                        
                    }
                    else
                    {
                        Boolean CombatBlocked = false;
                        // Travel objects (level door, same-level door, shrine) are blocked while C
                        // has any combat attackers, unless the current single-player map allows
                        // travel in combat. A null map counts as not allowed. Plain doors are
                        // never combat-blocked.
                        if (C.CombatAttackers.Count > 0)
                        {
                            if (FocusObject.Class.Type == GameObjectType.LEVELDOOR || FocusObject.Class.Type == GameObjectType.SAMELEVELDOOR || FocusObject.Class.Type == GameObjectType.SHRINE)
                            {
                                if (C.Engine.CurrentSinglePlayerMap == null || !C.Engine.CurrentSinglePlayerMap.AllowTravelInCombat)
                                {
                                    C.InteractType = InteractType.DOOR_COMBAT;
                                    CombatBlocked = true;
                                }
                            }
                        }

                        if (!CombatBlocked)
                        {
                            // Locked outranks the travel types, so a locked level door shows the
                            // locked icon rather than LEVELDOOR.
                            if (FocusObject.Locked)
                            {
                                C.InteractType = InteractType.DOOR_LOCKED;
                            }
                            else if (FocusObject.Class.Type == GameObjectType.COMPASS)
                            {
                                C.InteractType = InteractType.LEVELDOOR;
                            }
                            else if (FocusObject.Class.Type == GameObjectType.SHRINE)
                            {
                                C.InteractType = InteractType.LEVELDOOR;
                            }
                            else if (FocusObject.Class.Type == GameObjectType.LEVELDOOR || FocusObject.Class.Type == GameObjectType.SAMELEVELDOOR)
                            {
                                C.InteractType = InteractType.LEVELDOOR;
                            }
                            else if (FocusObject.Class.Type != GameObjectType.LOCKBOX || !FocusObject.UsedSaved || FocusObject.ObjectsContained.Count != 0)
                            {
                                C.InteractType = InteractType.DOOR;
                            }
                        }
                    }
                }
                else if (FocusObject.Class.Type == GameObjectType.ELEVATOR)
                {
                    if (FocusObject.Sealed)
                    {
                        C.InteractType = InteractType.DOOR_SEALED;
                    }
                    else if (FocusObject.CurrentWaypoint != null)
                    {
                        // Chooses the elevator arrow; a larger Y is treated as down. Down is set
                        // if any waypoint in the current waypoint's list lies more than 4 units
                        // below the elevator and below the current waypoint, or if the current
                        // waypoint itself lies more than 4 below. Example: elevator Y 10 and
                        // current waypoint Y 15 gives 15 > 14, so DOWN; a waypoint at Y 12 alone
                        // gives UP.
                        Boolean Down = false;
                        if (FocusObject.CurrentWaypoint != null)
                        {
                            foreach (GameObject Current in FocusObject.CurrentWaypoint.WaypointList)
                            {
                                if (Current.Position.Y > FocusObject.Position.Y + 4 && FocusObject.CurrentWaypoint.Position.Y < Current.Position.Y)
                                {
                                    Down = true;
                                }
                            }
                        }
                        if (FocusObject.CurrentWaypoint.Position.Y > FocusObject.Position.Y + 4)
                        {
                            Down = true;
                        }
                        if (Down)
                        {
                            C.InteractType = InteractType.ELEVATOR_DOWN;
                        }
                        else
                        {
                            C.InteractType = InteractType.ELEVATOR_UP;
                        }
                    }
                }
            }
            Vector2 Loc = Vector2.Zero;


            // The prompt is anchored at the physics body position when the entity has one,
            // otherwise at Position. The result is converted from simulation units to display
            // units.
            Vector2 FocusPosition;
            if (FocusEntity != null)
            {
                FocusPosition = FocusEntity.Position;
                if (FocusEntity.Body != null)
                {
                    FocusPosition = FocusEntity.Body.Position;
                }
                if (FocusEntity.Type == EntityType.OBJECT && ((GameObject)FocusEntity).Class.Type == GameObjectType.DOOR)
                {
                    GameObject Door = (GameObject)FocusEntity;
                    // For doors, the anchor cannot rise above StartPosition.Y minus half the door
                    // height. Example: StartPosition.Y 10 and Height 4 clamp any Y below 8 up to
                    // 8.
                    if (FocusPosition.Y < Door.StartPosition.Y - Door.Height / 2)
                    {
                        FocusPosition.Y = Door.StartPosition.Y - Door.Height / 2;
                    }
                }
                Loc = ConvertUnits.ToDisplayUnits(FocusPosition);
            }
            if (FocusEntity.Type == EntityType.OBJECT && ((GameObject)FocusEntity).Class.Type == GameObjectType.DIFFICULTYSELECT)
            {
                // The difficulty selector's prompt is drawn 70 display pixels lower than its
                // anchor.
                Loc = Loc + new Vector2(0, 70);
            }
            TextureBounds XButton = _screenManager.ButtonTextures[Buttons.X];
            // In local DM mode, when the second player focuses the same entity as the main player,
            // their prompt moves down two button heights so the two prompts do not overlap.
            if (C.Engine.LocalDMMode && C != C.Engine.Player && FocusEntity == C.Engine.Player.FocusEntity)
            {
                Loc.Y = Loc.Y + XButton.Height * 2;
            }

            // Maps the type to an icon, several of them shared with minimap textures. NONE and any
            // type not listed leave Texture null, so the generic icon drawing below is skipped for
            // them.
            switch (C.InteractType)
            {
                case InteractType.TALK:
                    Texture = cursor_talk;
                    break;
                case InteractType.STORE_ITEMS:
                    Texture = Minimap.map_store_item;
                    break;
                case InteractType.STORE_WEAPONS:
                    Texture = Minimap.map_store_weapon;
                    break;
                case InteractType.STORE_POTION:
                    Texture = Minimap.map_store_potion;
                    break;
                case InteractType.STORE_ARMOUR:
                    Texture = Minimap.map_store_armor;
                    break;
                case InteractType.STORE_BLACKMARKET:
                    Texture = Minimap.map_store_blackmarket;
                    break;
                case InteractType.STORE_TRAINER:
                    Texture = Minimap.map_store_trainer;
                    break;
                case InteractType.SWITCH:
                    Texture = Minimap.map_switch;
                    break;
                case InteractType.DOOR:
                    Texture = cursor_door;
                    break;
                case InteractType.DOOR_COMBAT:
                    Texture = cursor_door_combat;
                    break;
                case InteractType.LEVELDOOR:
                    Texture = cursor_door;
                    break;
                case InteractType.DOOR_LOCKED:
                    Texture = cursor_door_locked;
                    break;
                case InteractType.DOOR_SEALED:
                    Texture = cursor_door_sealed;
                    break;
                case InteractType.DOOR_SEALED_KEY:
                    Texture = cursor_door_sealed_key;
                    break;
                case InteractType.ELEVATOR_UP:
                    Texture = cursor_elevator_up;
                    break;
                case InteractType.ELEVATOR_DOWN:
                    Texture = cursor_elevator_down;
                    break;
                case InteractType.FOUNTAIN:
                    Texture = cursor_rejuv;
                    // The fountain icon sits 70 pixels below the anchor.
                    Loc.Y = Loc.Y + 70;
                    break;
                case InteractType.HANDS:
                    Texture = cursor_grab;
                    break;
                case InteractType.PICKUP:
                    GameObject FocusObject = (GameObject)FocusEntity;
                    // A pickup with no display name draws nothing in this case, not even a button.
                    if (!String.IsNullOrEmpty(FocusObject.Class.Displayname))
                    {
                        DrawGameText(FocusObject.Class.Displayname, Loc, false, true, InteractAlpha);
                        // While the wait timer runs, the grab icon is drawn dimmed to 10%, then
                        // its top FilledHeight rows are redrawn at full brightness. FilledHeight
                        // is Height × (1 − remaining / total). Example: a 40 px icon with 0.75 of
                        // 1 s remaining shows 10 px lit.
                        if (C.InteractWaitTime > RealTime)
                        {
                            Texture = cursor_grab;
                            Vector2 Position = Loc - new Vector2(Texture.Width / 2, Texture.Height / 2);
                            Spritebatch.Draw(_screenManager.UIDict.Texture,
                                Position,
                                Texture.Location,
                                new Color(0.1f * InteractAlpha, 0.1f * InteractAlpha, 0.1f * InteractAlpha, InteractAlpha));
                            Single FilledHeight = (Single)(Texture.Height - (Texture.Height * ((C.InteractWaitTime - RealTime) / C.InteractWaitTimeTotal)));
                            Spritebatch.Draw(_screenManager.UIDict.Texture,
                                new Rectangle((int)Position.X, (int)Position.Y, Texture.Width, (int)FilledHeight),
                                new Rectangle(Texture.Location.X, Texture.Location.Y, Texture.Width, (int)FilledHeight),
                                new Color(InteractAlpha, InteractAlpha, InteractAlpha, InteractAlpha));
                        }
                        // The strength bar shows for every shield item. Outside online mode it
                        // also shows for items whose class has a strength and whose current
                        // strength differs from it. The default width is 46 px; shields use 0.7 ×
                        // class strength, so a class strength of 100 gives 70 px.
                        if (FocusObject.Class.ShieldSize != ShieldSize.NONE || (QuasatiaNetworkMode != QuasatiaType.ONLINE && FocusObject.Class.Strength != 0 && FocusObject.Strength != FocusObject.Class.Strength))
                        {
                            Int32 Width = 46;
                            if (FocusObject.Class.ShieldSize != ShieldSize.NONE)
                            {
                                Width = (Int32)(FocusObject.Class.Strength * 0.7f);
                            }
                            // Subtracting a negative Y moves the bar 10 px below the anchor; it is
                            // centred horizontally on Width.
                            Vector2 BarPosition = Loc - new Vector2(Width / 2, -10);
                            Color Color = new Color(0.1f, 0.1f, 0.1f, 0.1f);
                            Spritebatch.Draw(White, new Rectangle((int)BarPosition.X, (int)BarPosition.Y, Width, 10), Color * InteractAlpha);
                            Color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
                            // The foreground bar's width is Width scaled by current strength over
                            // class strength, drawn over the dark background bar.
                            Spritebatch.Draw(White, new Rectangle((int)BarPosition.X, (int)BarPosition.Y, (int)(Width * (FocusObject.Strength / FocusObject.Class.Strength)), 10), Color * InteractAlpha);
                            // The button goes 40 px down when the bar is shown
                            // and 20 px down otherwise (below), so it clears
                            // the bar.
                            if (DrawButton)
                            {
                                Spritebatch.Draw(_screenManager.UIDict.Texture,
                                    Loc + new Vector2(0, 40) - new Vector2(XButton.Width / 2, XButton.Height / 2),
                                    XButton.Location,
                                    new Color(InteractAlpha, InteractAlpha, InteractAlpha, InteractAlpha));
                            }
                        }
                        else if (DrawButton)
                        {
                            Spritebatch.Draw(_screenManager.UIDict.Texture,
                                Loc + new Vector2(0, 20) - new Vector2(XButton.Width / 2, XButton.Height / 2),
                                XButton.Location,
                                new Color(InteractAlpha, InteractAlpha, InteractAlpha, InteractAlpha));
                        }
                    }
                    break;
            }
            // Travel labels are drawn only for objects with an active prompt other than a pickup.
            // Sealed, locked and combat-blocked travel objects still get a label, because their
            // InteractType is not NONE.
            if (FocusEntity != null && C.InteractType != InteractType.NONE && C.InteractType != InteractType.PICKUP && FocusEntity.Type == EntityType.OBJECT)
            {
                GameObject FocusObject = (GameObject)FocusEntity;
                if (FocusObject.Class.Type == GameObjectType.LEVELDOOR || FocusObject.Class.Type == GameObjectType.SHRINE || FocusObject.Class.Type == GameObjectType.SAMELEVELDOOR)
                {
                    // Text starts as "Enter " and gains the Name of every map whose FileName
                    // matches ToLevelname, ignoring case. Shrine, same-level door and arena
                    // tutorial then overwrite it in that order, so the last match wins. The
                    // object's Name is appended after that. Example: a matching map named Cave
                    // gives "Enter Cave".
                    String Text = "Enter ";

                    foreach (Map Map in _screenManager.SingleplayerSettings.SinglePlayerMaps)
                    {
                        if (FocusObject.ToLevelname != null && (FocusObject.ToLevelname.ToLower() == Map.FileName.ToLower()))
                        {
                            Text += Map.Name;
                        }
                    }
                    if (FocusObject.Class.Type == GameObjectType.SHRINE)
                    {
                        Text = "Travel";
                    }
                    if (FocusObject.Class.Type == GameObjectType.SAMELEVELDOOR)
                    {
                        Text = "Use Censer";
                    }
                    if (ArenaTutorialMode)
                    {
                        Text = "Finish Tutorial";
                    }
                    if (!String.IsNullOrEmpty(FocusObject.Name))
                    {
                        Text = Text + " " + FocusObject.Name;
                    }
                    // On the level named "Hades-lethe", the label is always "Enter ?", whatever
                    // Text holds.
                    if (Levelname == "Hades-lethe")
                    {
                        DrawGameText("Enter ?", Loc - new Vector2(0, 25), false, true, InteractAlpha);
                    }
                    else if (String.IsNullOrEmpty(Text))
                    {
                        DrawGameText("Enter", Loc - new Vector2(0, 25), false, true, InteractAlpha);
                    }
                    else
                    {
                        // The label is drawn 25 px above the anchor, faded by InteractAlpha.
                        DrawGameText(Text, Loc - new Vector2(0, 25), false, true, InteractAlpha);
                    }
                }
            }
            if (Texture != null)
            {
                // Gamepad prompts swap the icon for the X button in these cases. A locked door
                // swaps only if the inventory holds the lockpick key. A key-sealed door swaps only
                // if the inventory holds the item named by the object's Tag. Plain sealed doors,
                // combat-blocked doors and the pickup grab icon keep their own icons; everything
                // else becomes X.
                if (DrawButton)
                {
                    if (Texture == cursor_door_locked)
                    {
                        if (C.MainInventory.InventorySlotsDictionary.ContainsKey("Consumables\\lockpick01"))
                        {
                            Texture = XButton;
                        }
                    }
                    else if (Texture == cursor_door_sealed_key)
                    {
                        GameObject FocusObject = (GameObject)FocusEntity;
                        if (!String.IsNullOrEmpty(FocusObject.Tag) && C.MainInventory.InventorySlotsDictionary.ContainsKey(FocusObject.Tag))
                        {
                            Texture = XButton;
                        }
                    }
                    else if (Texture != cursor_grab || C.InteractType != InteractType.PICKUP)
                    {
                        if (Texture != cursor_door_sealed && Texture != cursor_door_combat)
                        {
                            Texture = XButton;
                        }
                    }
                }
                // The icon fills while the wait timer runs. The fill is worked out over Height +
                // 10 and capped at Height, so the icon is full shortly before the timer ends.
                // Example: a 40 px icon works over 50; with 0.2 of 1 s left it gives 40 (full),
                // with 0.5 left it gives 25.
                if (C.InteractWaitTime > RealTime)
                {
                    Vector2 Position = Loc - new Vector2(Texture.Width / 2, Texture.Height / 2);
                    Spritebatch.Draw(_screenManager.UIDict.Texture,
                        Position,
                        Texture.Location,
                        new Color(0.1f * InteractAlpha, 0.1f * InteractAlpha, 0.1f * InteractAlpha, InteractAlpha));
                    Single Currenth = Texture.Height + 10;
                    Single Current = (Single)(Currenth - (Currenth * ((C.InteractWaitTime - RealTime) / C.InteractWaitTimeTotal)));
                    if (Current > Texture.Height)
                    {
                        Current = Texture.Height;
                    }
                    Spritebatch.Draw(_screenManager.UIDict.Texture,
                        new Rectangle((int)Position.X, (int)Position.Y, Texture.Width, (int)Current),
                        new Rectangle(Texture.Location.X, Texture.Location.Y, Texture.Width, (int)Current),
                        new Color(InteractAlpha, InteractAlpha, InteractAlpha, InteractAlpha));
                }
                else
                {
                    Spritebatch.Draw(_screenManager.UIDict.Texture,
                        Loc - new Vector2(Texture.Width / 2, Texture.Height / 2),
                        Texture.Location,
                        new Color(InteractAlpha, InteractAlpha, InteractAlpha, InteractAlpha));
                }
            }
            // A character's name is drawn under them only when their class shows names, the name
            // is non-empty and ShowNameAlpha is below 0.1. The position is the character's centre
            // plus 0.525 × Height in simulation units, converted to display units, plus a further
            // 45 px.
            if (FocusEntity != null && FocusEntity.Type == EntityType.CHARACTER)
            {
                Character FocusChar = (Character)FocusEntity;
                if (FocusChar.Class.DisplayName && !String.IsNullOrEmpty(FocusChar.Name))
                {
                    if (FocusChar.ShowNameAlpha < 0.1f)
                    {
                        DrawGameText(FocusChar.Name, ConvertUnits.ToDisplayUnits(FocusChar.Position + new Vector2(0, FocusChar.Height * 0.525f)) + new Vector2(0, 45), true, false, InteractAlpha);
                    }
                }
            }

        }


        /// <summary>
        /// Draws the pointer for the current mode. It returns early when input is missing, another
        /// screen has focus or the screen manager disables the cursor. Later returns leave the
        /// cursor hidden for cutscenes without a menu state, for dead players, and for gamepads
        /// that are not aiming.
        /// </summary>
        public override void DrawCursor()
        {
            if (input == null || otherScreenHasFocus)
            {
                return;
            }

            if (_screenManager.NoCursor)
                return;

            Vector2 realCursorPosition = input.Cursor;

            // LockCursor is cleared every frame. It is set again only further down, in directional
            // mouse mode while Look Around is not held, so the lock never outlasts that case.
            input.LockCursor = false;
            Boolean LookAroundHeld = ControlsFunc.IsDown(input, _screenManager.KeysBinds["Look Around"]);
            if (input.LockCursor)
            {
                LookAroundHeld = false;
            }

            // In local DM mode, the marker is drawn only for a player (the main player or
            // LocalPlayers[0]) whose right stick moves more than 0.1. It is placed 20 world units
            // against that player's FocusDistance, converted to screen space. No other cursor is
            // drawn in this mode.
            if (LocalDMMode)
            {
                if (Player != null && LocalPlayers.Count > 0)
                {
                    if (input.CurrentGamePadStates[Player.GamepadPlayer].ThumbSticks.Right.Length() > 0.1f)
                    {
                        Vector2 PC1Position = Camera.ConvertWorldToScreen(Player.Position - Vector2.Normalize(Player.FocusDistance) * 20);
                        DrawCharge(Player, PC1Position, true);
                    }
                    if (input.CurrentGamePadStates[LocalPlayers[0].GamepadPlayer].ThumbSticks.Right.Length() > 0.1f)
                    {
                        Vector2 PC2Position = Camera.ConvertWorldToScreen(LocalPlayers[0].Position - Vector2.Normalize(LocalPlayers[0].FocusDistance) * 20);
                        DrawCharge(LocalPlayers[0], PC2Position, true);
                    }
                }
                return;
            }

            // During a cutscene or item selection, the menu cursor appears for an item selection,
            // or when either the player's or the dialog partner's hub player is WaitingForInput or
            // WaitingToDisplay. Gamepad mode returns without drawing it.
            if (Cutscene || ItemSelect != null)
            {
                // WaitingForInput and WaitingToDisplay of either dialogue hub player show the menu
                // cursor, and so does any item selection.
                if (ItemSelect != null ||
                    Player.dialogueplayer.hubPlayer.State == HubPlayer.HubPlayerState.WaitingForInput ||
                    Player.dialogueplayer.hubPlayer.State == HubPlayer.HubPlayerState.WaitingToDisplay ||
                    (Player.DialogChar != null && (Player.DialogChar.dialogueplayer.hubPlayer.State == HubPlayer.HubPlayerState.WaitingForInput ||
                                                   Player.DialogChar.dialogueplayer.hubPlayer.State == HubPlayer.HubPlayerState.WaitingToDisplay)))
                {
                    Vector2 Cursor2Position = realCursorPosition;
                    if (input.GamepadMode)
                    {
                        Cursor2Position =
                     new Vector2((Single)ScreenLayer.Width / 2,
                     (Single)ScreenLayer.Height / 2);

                        return;
                    }

                    Spritebatch.Draw(_screenManager.UIDict.Texture,
                                    Cursor2Position - new Vector2(cursor_menu.Location.Width / 2, cursor_menu.Location.Height / 2),
                                    cursor_menu.Location,
                                    Color.White);
                }
                return;
            }
            // With no player, only mouse users see the menu cursor.
            if (Player == null)
            {
                if (!input.GamepadMode)
                {
                    Spritebatch.Draw(_screenManager.UIDict.Texture,
                                realCursorPosition - new Vector2(cursor_menu.Location.Width / 2, cursor_menu.Location.Height / 2),
                                cursor_menu.Location,
                                Color.White);
                }
                return;
            }

            if (Player.State == CharacterState.DEAD)
            {
                return;
            }

            // Gamepad users see the marker only while aiming or charging, 13 world units against
            // FocusDistance. Otherwise nothing is drawn.
            if (input.GamepadMode)
            {
                if (Player.Controls.GamepadAiming || Player.CurrentCharge > 0)
                {
                    realCursorPosition =
                    Camera.ConvertWorldToScreen(Player.Position
                    - Vector2.Normalize(Player.FocusDistance) * 13);
                }
                else
                {
                    return;
                }


            }


            // Directional mouse mode without Look Around anchors at 20 units against
            // FocusDistance. This is overwritten further down by the mouse-offset position before
            // DrawCharge uses it.
            if (_screenManager.GameConfig.MouseControl == MouseControl.Directional && !input.GamepadMode && !LookAroundHeld)
            {
                realCursorPosition =
                    Camera.ConvertWorldToScreen(Player.Position
                    - Vector2.Normalize(Player.FocusDistance) * 20);
            }


            TextureBounds Tex = null;

            // NONE hides both the crosshair and the melee marker. Cursor types not listed leave
            // Tex null, so only the marker can still be drawn.
            switch (Player.CursorType)
            {
                case CursorType.NONE:
                    return;
                case CursorType.MELEE:
                    Tex = cursor_crosshair;
                    break;
                case CursorType.THROW:
                    Tex = cussor_crosshair_range;
                    break;
                case CursorType.TALK:
                    Tex = cursor_talk;
                    break;
            }

            // The crosshair is drawn only for mouse users in free aiming or while Look Around is
            // held, and only when the player is neither on the GROUND nor DEAD. Every other case,
            // including gamepad mode, locks the cursor instead.
            if (_screenManager.GameConfig.MouseControl != MouseControl.Directional || LookAroundHeld)
            {
                if (!input.GamepadMode)
                {
                    if (Tex != null)
                    {
                        if (Player != null)
                        {
                            if (Player.State != CharacterState.GROUND && Player.State != CharacterState.DEAD)
                            {
                                Spritebatch.Draw(_screenManager.UIDict.Texture,
                                        realCursorPosition - new Vector2(Tex.Width / 2, Tex.Height / 2),
                                        Tex.Location,
                                        Color.White);
                            }
                        }
                    }
                }
            }
            else
            {
                input.LockCursor = true;
            }
            // For directional mouse control, the marker sits at the body position plus
            // NewMousePosition, converted from display to simulation units and then to screen
            // space.
            if (!input.GamepadMode && _screenManager.GameConfig.MouseControl == MouseControl.Directional)
            {
                realCursorPosition = Camera.ConvertWorldToScreen(Player.Body.Position + ConvertUnits.ToSimUnits(NewMousePosition));
            }
            if (_screenManager.GameConfig.MouseControl == MouseControl.Directional || input.GamepadMode)
            {
                if (!LookAroundHeld || input.GamepadMode)
                {
                    // The marker is drawn in directional mouse mode or gamepad mode. Mouse users
                    // skip it while Look Around is held, since the crosshair is shown then.
                    DrawCharge(Player, realCursorPosition, input.GamepadMode);
                }
            }
        }

        /// <summary>
        /// Draws the melee direction marker rotated about its centre at CursorPosition. Nothing is
        /// drawn before the game starts, outside GROUND, UP or RIDING, or while DivineRise is
        /// positive.
        /// </summary>
        public void DrawCharge(Character C, Vector2 CursorPosition, Boolean Gamepad)
        {
            if (!StartedGame || (C.State != CharacterState.GROUND && C.State != CharacterState.UP && C.State != CharacterState.RIDING))
            {
                return;
            }
            if (C.DivineRise > 0)
            {
                return;
            }
            Color ColorA = Color.White;
            // The base angle is FocusRotation plus π/2 to line the sprite up with the aim.
            // Example: a focus rotation of 0 facing right gives π/2.
            float Final = C.FocusRotation + (Single)(Math.PI/2);
            // When not charging under gamepad or directional control, the held item's UpMelee adds
            // π/2 and DownMelee subtracts it. Otherwise, if secondary fire is not held, the
            // MeleeSwitch value turns the marker by ±π/2. The sign flips with facing, so the turn
            // stays correct after the π flip below.
            if (C.CurrentCharge == 0 && (Gamepad || _screenManager.GameConfig.MouseControl == MouseControl.Directional))
            {
                if (C.MainInventory.CurrentItem.UpMelee)
                {
                    Final = Final + (Single)(Math.PI / 2);
                }
                else if (C.MainInventory.CurrentItem.DownMelee)
                {
                    Final = Final - (Single)(Math.PI / 2);
                }
            } else
            {
                if (!C.Controls.firing_secondary)
                {
                    if (C.MeleeSwitch == "meleeup" && C.FacingLeft || C.MeleeSwitch == "meleedown" && !C.FacingLeft)
                    {
                        Final = Final + (Single)(Math.PI / 2);
                    }
                    else if (C.MeleeSwitch == "meleeup" && !C.FacingLeft || C.MeleeSwitch == "meleedown" && C.FacingLeft)
                    {
                        Final = Final - (Single)(Math.PI / 2);
                    }
                }
            }
            
            SpriteEffects SpriteEffect = SpriteEffects.None;
            // Facing left is mirrored by adding π to the rotation; SpriteEffects stays None.
            if (C.FacingLeft)
            {
                Final = Final + (Single)Math.PI;
            }
            Rectangle coord = new Rectangle((Int32)CursorPosition.X, (Int32)CursorPosition.Y, MeleeDirection.Width, MeleeDirection.Height);
            Spritebatch.Draw(_screenManager.UIDict.Texture, coord, MeleeDirection.Location, ColorA, Final, new Vector2(MeleeDirection.Location.Width / 2, MeleeDirection.Location.Height / 2), SpriteEffect, 0);
        }

        /// <summary>
        /// Sorting happens before the player check, so CharacterList is reordered by score even
        /// with no local player. The rank is the player's list index plus one, passed to
        /// AddOrdinal; a player missing from the list gets index −1 and therefore rank 0.
        /// </summary>
        public void DrawOnlineHud()
        {
            CharacterList.Sort(SortCharactersByScore);
            if (Player == null)
            {
                return;
            }
            String PlayerScore = "";
            Int32 PlayerOrder = CharacterList.IndexOf(Player) + 1;
            PlayerScore += MiscFunc.AddOrdinal(PlayerOrder);
            // A FragLimit of 0 adds no score part. In team modes, the team score shown is RedScore
            // when the colour name is exactly "Red", and BlueScore for any other colour.
            if (FragLimit != 0)
            {
                if (Gamemode == GamemodeOnline.Free_For_All)
                {
                    PlayerScore = PlayerScore + " - " + Player.Score.ToString() + " / " + FragLimit.ToString();
                }
                else if (Gamemode == GamemodeOnline.Team_Deathmatch || Gamemode == GamemodeOnline.Elimination)
                {
                    Int32 Score = BlueScore;
                    if (Player.CharacterColorName == "Red")
                    {
                        Score = RedScore;
                    }
                    PlayerScore = PlayerScore + " - " + Score.ToString() + " / " + FragLimit.ToString();
                }
            }
            if (TimeLimit != 0)
            {
                // MapTime is shown as M:SS against TimeLimit minutes. Example: MapTime 125 with
                // TimeLimit 10 gives "2:05 / 10:00". Minutes leaves out whole hours, so 3700 s
                // reads 1:40.
                TimeSpan Span = TimeSpan.FromSeconds(MapTime);
                Int32 Seconds = Span.Seconds;
                String FinalSeconds;
                if (Seconds < 10)
                {
                    FinalSeconds = "0" + Seconds.ToString();
                }
                else
                {
                    FinalSeconds = Seconds.ToString();
                }
                PlayerScore = PlayerScore + " - " + TimeSpan.FromSeconds(MapTime).Minutes.ToString() + ":" + FinalSeconds + " / " + TimeLimit.ToString() + ":00";
            }



            // The status line is drawn at (50, 20) pixels plus the HUD offset on both axes.
            Spritebatch.DrawString(_screenManager.Fonts.TimesNewRoman, PlayerScore, new Vector2(50 + _screenManager.GameConfig.HudOffset, 20 + _screenManager.GameConfig.HudOffset), Color.White);
            // Scoreboards show while ScoreboardMode is on, or after the game ends until the fade
            // starts. Their top edge is at 18% of the back-buffer height. Free-for-all uses one
            // board 170 px left of centre. Team modes place Red 500 px left of centre and Blue 150
            // px right of it, with team colours multiplied by 9, which saturates each channel.
            if (ScoreboardMode || (EndedGame && !GameScreenFade))
            {
                DrawLevelnameLabel(Gamemode.ToString().Replace("_", " "), 1);
                Single Height = _screenManager.GraphicsDevice.PresentationParameters.BackBufferHeight * 0.18f;
                if (Gamemode == GamemodeOnline.Free_For_All)
                {
                    Vector2 Place = new Vector2(_screenManager.GraphicsDevice.PresentationParameters.BackBufferWidth / 2 - 170, Height);
                    DrawScoreboard(Place, "", Color.White);
                }
                else
                {
                    Color Color = _screenManager.PlayerColors["Red"] * 9;
                    Vector2 Place = new Vector2(_screenManager.GraphicsDevice.PresentationParameters.BackBufferWidth / 2 - 500, Height);
                    DrawScoreboard(Place, "Red", Color);
                    Color = _screenManager.PlayerColors["Blue"] * 9;
                    Place = new Vector2(_screenManager.GraphicsDevice.PresentationParameters.BackBufferWidth / 2 + 150, Height);
                    DrawScoreboard(Place, "Blue", Color);
                }
            }
        }

        /// <summary>
        /// Only hands drawing to the base screen; the HUD and cursor methods above run only when
        /// called from elsewhere.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    }
}
