/*
 * Runs an AI character's side of a dialogue every frame and builds what its vendor menus offer.
 * DialogueUpdate is the per-frame entry point. After the dialogue player stops and an end delay
 * passes, it tears the dialogue down. While a branch plays, it rebuilds the subtitle gesture text
 * for every speech line, picks the speaking character and hands it to IdleAnimation and
 * TalkingAnimations. In the hub state, it places the dialogue wheel and fills the engine's buy or
 * sell list. RefreshWeaponUpgradeBuy, GetArmorList and RefreshArmorBuy fill a vendor's stock from
 * the class table, dropping anything the player already owns at an equal or higher level.
 */
using System;
using System.Collections.Generic;

namespace Quasatia.Play
{
    class AIDialog
    {
        /// <summary>
        /// Sets C's dialogue animation from the speech line the branch player is currently playing.
        /// It is called every frame while a line plays, so the first animation is reassigned on
        /// each call before the switch to Animation2 is tested again.
        /// </summary>
        public static void TalkingAnimations(Character C, DialogueSystem.DialoguePlayer player)
        {
            DialoguePipeline.SpeechLine sp = player.branchPlayer.playingSpeechLine;

            if (C.AI_DialogType != null && C.AI_DialogType.NoAnimations == true)
            {
                C.DialogAnimation = "";
                return;
            }

            // "blank" returns without touching C's animation fields, so whatever animation was
            // already set keeps playing.
            if (sp.Animation == "blank")
            {
                return;
            }
            else if (!string.IsNullOrEmpty(sp.Animation))
            {
                C.DialogAnimation = sp.Animation;
                C.DialogAnimationStartFrame = sp.StartingFrame;
                C.DialogAnimationTransitionTime = sp.TransitionTime;

                // A transition time of zero on the line means it was not given, so 0.15 s is used
                // instead.
                if (C.DialogAnimationTransitionTime == 0)
                {
                    C.DialogAnimationTransitionTime = 0.15f;
                }

                // An unknown animation name is logged and replaced by "error". DialogueUpdate
                // checks for that value and stops rebuilding gesture text and animations while it
                // stays set.
                if (!C.animationPlayer.animations.ContainsKey(C.DialogAnimation))
                {
                    C.Engine.AddDevConsoleText("Could not find animation: " + C.DialogAnimation);
                    C.DialogAnimation = "error";
                    return;
                }
                else if (C.DialogAnimationStartFrame > 0 && C.DialogAnimationStartFrame >= C.animationPlayer.animations[C.DialogAnimation].Keyframes.Length)
                {
                    C.DialogAnimationStartFrame = 0;
                    C.Engine.AddDevConsoleText("Start frame higher than key frame count " + C.DialogAnimation);
                }

                if (!string.IsNullOrEmpty(sp.Animation2))
                {
                    // Once the branch's elapsed time passes the time CFunc.GetAnimationTime
                    // returns for the first animation from its start frame, the second animation
                    // takes over from frame 0 with a 0.2 s blend.
                    if (player.branchPlayer.elapsedTime.TotalSeconds > CFunc.GetAnimationTime(C, C.animationPlayer, C.DialogAnimation, C.DialogAnimationStartFrame))
                    {
                        C.DialogAnimation = sp.Animation2;
                        C.DialogAnimationStartFrame = 0;
                        C.DialogAnimationTransitionTime = 0.2f;
                    }
                }

                // Upper-body-only playback needs both animation names to contain "torso", or the
                // second to be empty, and the dialog type must not force full body. Example:
                // "torso-wave" with no second animation plays on the torso only, while
                // "torso-wave" followed by "idle" plays on the full body.
                C.DialogAnimationFullBody = true;
                if ((C.AI_DialogType == null || C.AI_DialogType.FullbodyAnimations == false) && sp.Animation.Contains("torso") && (string.IsNullOrEmpty(sp.Animation2) || sp.Animation2.Contains("torso")))
                {
                    C.DialogAnimationFullBody = false;
                }
            }
            else // No dialog animation
            {
                // A line with no animation of its own falls back to a talking pose, unless the
                // dialog type says NoFocus. Giants use a different pose from everyone else.
                if (C.AI_DialogType != null && C.AI_DialogType.NoFocus == true)
                {
                    C.DialogAnimation = "";
                }
                else if (C.Class.Type == CharacterType.GIANT)
                {
                    C.DialogAnimation = "torso-talk";
                }
                else
                {
                    C.DialogAnimation = "torso-talk-neutral";
                }
            }
        }

        /// <summary>
        /// Clears the dialogue animation so the character stops its talking pose while someone else
        /// speaks.
        /// </summary>
        public static void IdleAnimation(Character C)
        {
            // A dialogue whose partner is gone has no one else to idle.
            if (C != null)
                C.DialogAnimation = "";
        }

        /// <summary>
        /// Rebuilds C's buy list as weapon upgrades the player does not yet have. Only classes with
        /// an upgrade level from 1 up to C's WeaponUpgradeMaxLevel are considered.
        /// </summary>
        public static void RefreshWeaponUpgradeBuy(Character C)
        {
            C.ItemBuys = new List<ItemBuy>();

            Character ply = C.Engine.Player;

            foreach (GameObjectClass cls in Classes.GameObjectClasses.Values)
            {
                if (cls.UpgradeLevel <= 0 || cls.UpgradeLevel > C.Class.WeaponUpgradeMaxLevel)
                    continue;

                bool hasNote = false;

                // An upgrade counts as owned when the player's symbol inventory holds an item of
                // the same upgrade type at this level or higher. Example: owning level 2 skips
                // levels 1 and 2, so only level 3 can be offered.
                foreach (InventorySlot slot in ply.SymbolInventory.InventorySlots)
                {
                    if (slot.Items[0].Item.UpgradeType == cls.UpgradeType)
                    {
                        if (slot.Items[0].Item.UpgradeLevel >= cls.UpgradeLevel)
                        {
                            hasNote = true;
                            break;
                        }
                    }
                }

                if (!hasNote)
                {
                    ItemBuy ibToRemove = null;
                    bool foundSameButHigher = false;

                    // This scan keeps a single entry per upgrade type, the lowest unowned level,
                    // whatever order the class table yields. A higher-level entry already listed
                    // is replaced. If a lower-level entry is already listed, nothing is added.
                    // Example: levels 3 and then 2 both unowned leaves only level 2, and so do
                    // levels 2 and then 3.
                    foreach (ItemBuy ib in C.ItemBuys)
                    {
                        GameObjectClass cls2 = Classes.GameObjectClasses[ib.Classfile];
                        if (cls2.UpgradeType == cls.UpgradeType && cls2.UpgradeLevel > cls.UpgradeLevel)
                        {
                            ibToRemove = ib;
                            break;
                        }
                        else if (cls2.UpgradeType == cls.UpgradeType && cls2.UpgradeLevel < cls.UpgradeLevel)
                        {
                            foundSameButHigher = true;
                        }
                    }

                    if (!foundSameButHigher)
                    {
                        if (ibToRemove != null)
                        {
                            C.ItemBuys.Remove(ibToRemove);
                        }

                        ItemBuy ib = new ItemBuy();
                        ib.Classfile = cls.Classfile;

                        C.ItemBuys.Add(ib);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a list of armor class files using the same lowest-unowned-level rule as
        /// RefreshWeaponUpgradeBuy, grouped by armor type and checked against the player's armor
        /// inventory. A null C removes the cap from ArmorUpgradeMaxLevel. The returned strings are
        /// used as keys into Classes.GameObjectClasses.
        /// </summary>
        public static List<string> GetArmorList(Engine Engine, Character C)
        {
            List<string> Armors = new List<string>();

            Character ply = Engine.Player;

            foreach (GameObjectClass cls in Classes.GameObjectClasses.Values)
            {
                if (cls.ArmorType == ArmorType.None || cls.ArmorLevel == 0)
                    continue;

                if (C != null && cls.ArmorLevel > C.Class.ArmorUpgradeMaxLevel)
                    continue;

                bool hasNote = false;

                foreach (InventorySlot slot in ply.ArmorInventory.InventorySlots)
                {
                    if (slot.Items[0].Item.ArmorType == cls.ArmorType)
                    {
                        if (slot.Items[0].Item.ArmorLevel >= cls.ArmorLevel)
                        {
                            hasNote = true;
                            break;
                        }
                    }
                }

                if (!hasNote)
                {
                    string ibToRemove = null;
                    bool foundSameButHigher = false;

                    foreach (string ib in Armors)
                    {
                        // Entries in Armors are class files, which also serve as the lookup keys
                        // here. Replacing a higher level and refusing to add over a lower one
                        // keeps one entry per armor type.
                        GameObjectClass cls2 = Classes.GameObjectClasses[ib];
                        if (cls2.ArmorType == cls.ArmorType && cls2.ArmorLevel > cls.ArmorLevel)
                        {
                            ibToRemove = ib;
                            break;
                        }
                        else if (cls2.ArmorType == cls.ArmorType && cls2.ArmorLevel < cls.ArmorLevel)
                        {
                            foundSameButHigher = true;
                        }
                    }

                    if (!foundSameButHigher)
                    {
                        if (ibToRemove != null)
                        {
                            Armors.Remove(ibToRemove);
                        }

                        Armors.Add(cls.Classfile);
                    }
                }
            }

            return Armors;
        }

        /// <summary>
        /// Replaces C's buy list with one ItemBuy per armor from GetArmorList. Amount is left at
        /// its default.
        /// </summary>
        public static void RefreshArmorBuy(Character C)
        {
            C.ItemBuys = new List<ItemBuy>();

            List<string> Armors = GetArmorList(C.Engine, C);

            foreach (string Armor in Armors)
            {
                ItemBuy ib = new ItemBuy();
                ib.Classfile = Armor;
                C.ItemBuys.Add(ib);
            }
        }
        /// <summary>
        /// Per-frame dialogue driver for C. The early returns in the end-delay wait and during
        /// custom animations also skip the dialogue player's own Update at the bottom for that
        /// frame.
        /// </summary>
        public static void DialogueUpdate(Character C)
        {
            QuasatiaGame Engine = (QuasatiaGame)C.Engine;

            if (C.InDialog && C.AI_DialogType != null)
            {
                // While the dialogue runs, C, its partner (when the last speaker was ID 1) and
                // every other listed character are told to show all their gesture text. While a
                // branch plays, C's own flag is turned back off further down.
                C.ShowAllGestureText = true;
                if (C.dialogueplayer.LastCharacterID == 1 && C.DialogChar != null)
                {
                    C.DialogChar.ShowAllGestureText = true;
                }

                foreach (string tag in C.AI_DialogType.OtherCharacterIDs)
                {
                    Character ch = C.Engine.EntityByTagOrID(tag) as Character;
                    ch.ShowAllGestureText = true;
                }

                if (C.dialogueplayer.currentState == DialogueSystem.DialoguePlayer.DialogueState.Stopped)
                {
                    // A StopDialogTime of zero means the end delay has not started yet. The first
                    // stopped frame sets it to now plus EndDelay, and teardown only runs once that
                    // time is reached.
                    if (C.StopDialogTime == 0)
                    {
                        C.StopDialogTime = C.Engine.Time + C.AI_DialogType.EndDelay;
                        return;
                    }
                    else if (C.StopDialogTime > C.Engine.Time)
                    {
                        return;
                    }

                    // Teardown: the item menu is closed, the follow-up AI state, gesture delay and
                    // event are taken from AI_DialogType_Last, the partner and any cutscene hold
                    // on the player are released, and AI_DialogType is cleared last so that later
                    // calls take the not-in-dialogue path.
                    C.InDialog = false;
                    Engine.ItemSelect = null;

                    if (C.AI_DialogType_Last != null && C.AI_DialogType_Last.AfterDialogAIState != AIState.NULL)
                    {
                        C.AIState = C.AI_DialogType_Last.AfterDialogAIState;
                        if (C.AIState == AIState.WANDER || C.AIState == AIState.WANDER_RUN || C.AIState == AIState.WANDER_RUN_CONTINUE)
                        {
                            // A wandering state gets its next goal 3 to 10 s from now, so the
                            // character lingers briefly before moving.
                            C.NextGoal = Engine.Time + MiscFunc.RandomBetween(3f, 10f);
                        }
                    }

                    if (C.AI_DialogType_Last != null)
                    {
                        C.AINextGestureTime = Engine.Time + C.AI_DialogType_Last.NextGestureAfter;
                    }

                    if (C.AI_DialogType_Last != null && C.AI_DialogType_Last.AfterDialogEvent != null)
                    {
                        Engine.RunEvent(C, C.AI_DialogType_Last.AfterDialogEvent, false);
                    }

                    if (C.DialogChar != null)
                    {
                        C.DialogChar.InDialog = false;
                        C.DialogChar.DialogEntity = null;
                        C.DialogChar.DialogChar = null;
                        // The partner's NextRoll is pushed half a second ahead, and its focus is
                        // cleared only when it is focused on C.
                        C.DialogChar.NextRoll = C.Engine.Time + 0.5f;
                        if (C.DialogChar.FocusEntity == C)
                        {
                            C.DialogChar.FocusEntity = null;
                        }
                        C.DialogChar = null;
                    }

                    if (C.AI_DialogType_Last != null && C.AI_DialogType_Last.CutScene)
                    {
                        C.Engine.Player.InDialog = false;
                        C.Engine.Player.DialogEntity = null;
                        C.Engine.Player.DialogChar = null;
                        // After a cutscene, the camera is held for one second of real time.
                        C.Engine.DelayCameraRealTime = C.Engine.RealTime + 1.0;
                    }

                    C.DialogEntity = null;

                    C.AI_DialogType_LastUsed = C.AI_DialogType;

                    foreach (string tag in C.AI_DialogType.OtherCharacterIDs)
                    {
                        ((Character)C.Engine.EntityByTagOrID(tag)).InDialog = false;
                    }

                    C.AI_DialogType = null;
                }
                else
                {
                    if (C.dialogueplayer.branchPlayer.State == DialogueSystem.BranchPlayer.BranchPlayerState.Playing)
                    {
                        // Resetting StopDialogTime while a branch plays makes the end delay start
                        // fresh when the dialogue next stops.
                        C.StopDialogTime = 0;
                        Engine.ItemSelect = null;

                        if (C.dialogueplayer.branchPlayer.playingSpeechLine != null)
                        {
                            if (C.DialogChar != null)
                            {
                                // A cutscene locks the player to C and turns off map mode.
                                // Otherwise CutScene is false in this branch, so a partner other
                                // than the player is taken out of InDialog.
                                if (C.AI_DialogType.CutScene)
                                {
                                    C.Engine.Player.InDialog = true;
                                    C.Engine.Player.DialogChar = C;
                                    C.Engine.Player.DialogEntity = C;
                                    C.Engine.LastDialogCutsceneChar = C;
                                    C.Engine.MapMode = false;
                                }
                                else if (C.DialogChar != C.Engine.Player)
                                {
                                    C.DialogChar.InDialog = C.AI_DialogType.CutScene;
                                }

                                if (C.DialogChar.InDialog)
                                {
                                    C.DialogChar.DialogEntity = C;
                                    C.DialogChar.CurrentCharge = 0;
                                    C.DialogChar.ChargeTime = 0;
                                }
                            }

                            Character gestureChar = C;

                            // Gesture text is rebuilt from scratch every frame. C's, the partner's
                            // and the other characters' lists are cleared first, and the other
                            // characters also leave InDialog until a line of theirs sets it again.
                            if (C.DialogAnimation != "error")
                            {
                                C.GestureText.Clear();

                                if (C.DialogChar != null && C.DialogChar.InDialog && C.DialogChar != C.Engine.Player)
                                {
                                    C.DialogChar.GestureText.Clear();
                                }

                                foreach (string tag in C.AI_DialogType.OtherCharacterIDs)
                                {
                                    ((Character)C.Engine.EntityByTagOrID(tag)).InDialog = false;
                                    ((Character)C.Engine.EntityByTagOrID(tag)).GestureText.Clear();
                                }

                                // Every line of the current branch becomes a gesture entry on its
                                // speaker, lasting 2.5 s from now. Because gestureChar carries
                                // over between lines, after the loop it holds the speaker of the
                                // last line in speechLines.
                                foreach (DialoguePipeline.SpeechLine currentSpeechLine in C.dialogueplayer.branchPlayer.speechLines)
                                {
                                    C.dialogueplayer.LastCharacterID = currentSpeechLine.CharacterID;

                                    // CharacterID 1 is the dialog partner. IDs above 1 index
                                    // OtherCharacterIDs from 0, so ID 3 maps to
                                    // OtherCharacterIDs[1]. Other IDs, and 1 with no partner,
                                    // leave the speaker unchanged.
                                    if (currentSpeechLine.CharacterID == 1 && C.DialogChar != null)
                                    {
                                        gestureChar = C.DialogChar;
                                    }
                                    else if (currentSpeechLine.CharacterID > 1)
                                    {
                                        gestureChar = (Character)C.Engine.EntityByTagOrID(C.AI_DialogType.OtherCharacterIDs[currentSpeechLine.CharacterID - 2]);
                                        gestureChar.InDialog = true;
                                        gestureChar.DialogChar = C.DialogChar;
                                    }

                                    C.ShowAllGestureText = false;

                                    GestureText gt = new GestureText();
                                    gt.Time = Engine.Time + 2.5d;
                                    gt.SpeechLine = currentSpeechLine;
                                    gt.Text = currentSpeechLine.Subtitle;
                                    gt.TextAmount = currentSpeechLine.Amount;

                                    // Lines that come before the playing line in the branch get a
                                    // TextAmount of 200 instead of their own Amount.
                                    if (C.dialogueplayer.branchPlayer.speechLines.IndexOf(currentSpeechLine) < C.dialogueplayer.branchPlayer.speechLines.IndexOf(C.dialogueplayer.branchPlayer.playingSpeechLine))
                                    {
                                        gt.TextAmount = 200f;
                                    }

                                    gestureChar.GestureText.Add(gt);

                                    // For a character named "Nymph", speech line "4_1" puts every
                                    // listed other character back into InDialog.
                                    if (C.Name == "Nymph" && currentSpeechLine.SpeechLineID == "4_1")
                                    {
                                        foreach (string tag in C.AI_DialogType.OtherCharacterIDs)
                                        {
                                            ((Character)C.Engine.EntityByTagOrID(tag)).InDialog = true;
                                        }
                                    }
                                }

                                // The dialogue's sound emitter follows the chosen speaker, and
                                // whichever of C and the partner is not that speaker is set idle.
                                C.dialogueplayer.Emitter = gestureChar.Emitter;

                                if (gestureChar == C)
                                {
                                    AIDialog.IdleAnimation(C.DialogChar);
                                    AIDialog.TalkingAnimations(gestureChar, C.dialogueplayer);
                                }
                                else
                                {
                                    AIDialog.IdleAnimation(C);
                                    AIDialog.TalkingAnimations(gestureChar, C.dialogueplayer);
                                }
                            }
                        }
                    }
                    else if (C.dialogueplayer.hubPlayer.State == DialogueSystem.HubPlayer.HubPlayerState.WaitingForInput || C.dialogueplayer.hubPlayer.State == DialogueSystem.HubPlayer.HubPlayerState.Stopped)
                    {
                        // Without an open item menu, the wheel sits 200 scaled pixels above the
                        // bottom edge with no background. With a menu, it drops below the screen
                        // center by 110 plus 25 per item. Example: 4 items put it 210 pixels below
                        // the center.
                        if (Engine.ItemSelect == null)
                        {
                            C.dialogueplayer.hubPlayer.dialogueWheel.Background = false;
                            C.dialogueplayer.hubPlayer.dialogueWheel.Center.Y = C.Engine.ScreenManager.ScreenSize.Y - 200 * Engine.ScreenManager.ScreenScale;
                        }
                        else
                        {
                            C.dialogueplayer.hubPlayer.dialogueWheel.Background = true;
                            C.dialogueplayer.hubPlayer.dialogueWheel.Center.Y = C.Engine.ScreenManager.ScreenCenter.Y + 110 + 25 * Engine.ItemSelectItems.Count;
                        }

                        // The partner, if any, is locked into the dialogue on every hub frame.
                        if (C.DialogChar != null)
                        {
                            C.DialogChar.InDialog = true;
                            C.DialogChar.CurrentCharge = 0;
                            C.DialogChar.ChargeTime = 0;
                            C.DialogChar.DialogEntity = C;
                            C.DialogChar.DialogChar = C;
                        }

                        // The menu is filled only when none is open and the hub was not already
                        // waiting for input on its previous frame. This is the frame the hub
                        // starts waiting, so the list is not rebuilt on every later waiting frame.
                        if (Engine.ItemSelect == null)
                        {
                            if (C.dialogueplayer.hubPlayer.LastState != DialogueSystem.HubPlayer.HubPlayerState.WaitingForInput)
                            {
                                Engine.BuySelection = 0;
                                Engine.SellMode = false;

                                if (C.dialogueplayer.hubPlayer.ItemBuy)
                                {
                                    Engine.ItemSelect = C;

                                    // A black-market vendor offers the stash key (until its
                                    // trigger is set) plus every found black-market item at amount
                                    // 0. Any other vendor's menu shares the C.ItemBuys list
                                    // itself, so the removals below also change C.ItemBuys.
                                    if (C.Class.BlackMarket)
                                    {
                                        Engine.ItemSelectItems = new List<ItemBuy>();

                                        if (C.Engine.IsTriggered("assassin-stash-key") == false)
                                        {
                                            ItemBuy ib = new ItemBuy();
                                            ib.Classfile = "Keys\\assassin-stash-key";
                                            ib.Amount = 1;
                                            Engine.ItemSelectItems.Add(ib);
                                        }

                                        foreach (string FoundBlackmarketItem in Engine.FoundBlackmarketItems)
                                        {
                                            ItemBuy ib = new ItemBuy();
                                            ib.Classfile = FoundBlackmarketItem;
                                            ib.Amount = 0;
                                            Engine.ItemSelectItems.Add(ib);
                                        }
                                    }
                                    else
                                    {
                                        Engine.ItemSelectItems = C.ItemBuys;
                                    }

                                    // The list is walked backwards so that RemoveAt does not shift
                                    // entries that are still waiting to be checked. A missing
                                    // class file gets one load attempt before its entry is
                                    // dropped.
                                    for (int i = Engine.ItemSelectItems.Count - 1; i >= 0; i--)
                                    {
                                        if (Classes.GameObjectClasses.ContainsKey(Engine.ItemSelectItems[i].Classfile) == false)
                                        {
                                            C.Engine.ScreenManager.LoadClasses.LoadGameObjectClassFile(Engine.ItemSelectItems[i].Classfile);
                                        }

                                        if (Classes.GameObjectClasses.ContainsKey(Engine.ItemSelectItems[i].Classfile) == false)
                                        {
                                            Engine.AddDevConsoleText("Can't find Item Buy: " + Engine.ItemSelectItems[i].Classfile);
                                            Engine.ItemSelectItems.RemoveAt(i);
                                            continue;
                                        }

                                        GameObjectClass cls = Classes.GameObjectClasses[Engine.ItemSelectItems[i].Classfile];
                                        if (Engine.ItemSelectItems[i].Recipe)
                                        {
                                            // A recipe the player has already found is dropped
                                            // unless the vendor gives items for free. A recipe
                                            // with ingredients is offered at amount 1.
                                            if (C.Class.FreeItemBuy == false && C.Engine.FoundRecipes.Contains(Engine.ItemSelectItems[i].Classfile))
                                            {
                                                Engine.ItemSelectItems.RemoveAt(i);
                                            }
                                            else if (cls.NeededIngredients != null && cls.NeededIngredients.Count > 0)
                                            {
                                                Engine.ItemSelectItems[i].Amount = 1;
                                            }

                                            continue;
                                        }
                                    }

                                    Engine.ItemSelectItems_Free = C.Class.FreeItemBuy;
                                    // The count is recorded after filtering, so it matches the
                                    // entries that are actually offered.
                                    Engine.ItemSelectItems_OriginalCount = Engine.ItemSelectItems.Count;

                                    if (C.Class.BlackMarket)
                                    {
                                        Engine.ItemSelectItems.Sort(InventoryFunc.SortItemBuyByPrice);
                                    }
                                }
                                else if (C.dialogueplayer.hubPlayer.ItemSell && C.DialogChar != null)
                                {
                                    Engine.ItemSelect = C;

                                    Engine.ItemSelectItems = new List<ItemBuy>();
                                    Engine.ItemSelectItems_Free = false;

                                    // offered counts added entries and is tested after each add, so at
                                    // most 9 are offered.
                                    int offered = 0;

                                    // The sell list comes from the partner's main inventory. It
                                    // skips NoWeapon items, items priced under 3 and NoSell items,
                                    // and offers each remaining slot's whole stack count as its
                                    // amount.
                                    foreach (InventorySlot slot in C.DialogChar.MainInventory.InventorySlots)
                                    {
                                        if (slot.Items[0].Item.NoWeapon)
                                            continue;

                                        if (slot.Items[0].Item.Price < 3)
                                            continue;

                                        if (slot.Items[0].Item.NoSell == true)
                                            continue;

                                        ItemBuy ib = new ItemBuy();
                                        ib.Classfile = slot.Items[0].Item.Classfile;
                                        ib.Amount = slot.Items.Count;
                                        Engine.ItemSelectItems.Add(ib);

                                        offered++;
                                        if (offered > 8)
                                            break;
                                    }

                                    // The same class-file check as the buy list: try to load the
                                    // class once, then drop the entry if it is still unknown.
                                    for (int i = Engine.ItemSelectItems.Count - 1; i >= 0; i--)
                                    {
                                        if (Classes.GameObjectClasses.ContainsKey(Engine.ItemSelectItems[i].Classfile) == false)
                                        {
                                            C.Engine.ScreenManager.LoadClasses.LoadGameObjectClassFile(Engine.ItemSelectItems[i].Classfile);
                                        }

                                        if (Classes.GameObjectClasses.ContainsKey(Engine.ItemSelectItems[i].Classfile) == false)
                                        {
                                            Engine.AddDevConsoleText("Can't find Item Buy: " + Engine.ItemSelectItems[i].Classfile);
                                            Engine.ItemSelectItems.RemoveAt(i);
                                            continue;
                                        }
                                    }

                                    Engine.ItemSelectItems_OriginalCount = Engine.ItemSelectItems.Count;
                                    Engine.SellMode = true;

                                    Engine.ItemSelectItems.Sort(InventoryFunc.SortItemBuyByPrice);
                                }
                                else
                                {
                                    Engine.ItemSelect = null;
                                }
                            }
                        }

                        // At the hub wheel, neither character is speaking, so both are set idle.
                        AIDialog.IdleAnimation(C);
                        AIDialog.IdleAnimation(C.DialogChar);
                    }
                }
            }
            else
            {
                // Outside an active dialogue with a type, the dialogue player is forced into the
                // stopped state.
                if (C.dialogueplayer.currentState != DialogueSystem.DialoguePlayer.DialogueState.Stopped)
                {
                    C.dialogueplayer.currentState = DialogueSystem.DialoguePlayer.DialogueState.Stopped;
                }
            }

            // While a custom animation runs, a cutscene dialogue keeps the player locked to C, and
            // dialogue input and updates wait until the animation ends.
            if (C.CustomAnimationTime > C.Engine.Time)
            {
                if (C.AI_DialogType != null && C.AI_DialogType.CutScene)
                {
                    C.Engine.Player.InDialog = true;
                    C.Engine.Player.DialogChar = C;
                    C.Engine.Player.DialogEntity = C;
                    C.Engine.LastDialogCutsceneChar = C;
                    C.Engine.LastDialogCutsceneChar.DialogEntity = C.Engine.Player;
                    C.Engine.MapMode = false;
                }

                return;
            }

            // Only cutscene dialogues read input here, with the configured HUD offset applied
            // before the input is handled.
            if (C.InDialog && C.AI_DialogType != null && C.AI_DialogType.CutScene)
            {
                C.dialogueplayer.HudOffset = C.Engine.ScreenManager.GameConfig.HudOffset;
                C.dialogueInput.Update();
                C.dialogueplayer.HandleInput(C.dialogueInput);
            }

            C.dialogueplayer.Update(Engine.GameTime);
        }
    }
}
