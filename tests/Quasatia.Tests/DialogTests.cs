/*
 * Plays conversations inside a running level. Each test writes a level with the hero and one
 * talking character, starts it, swaps in a small hand-built Dialogue and makes the player
 * interact. It then steps the game frame by frame, acting on the hub's wheel once it shows. The
 * tests check that talking starts the right line, that a finished conversation can start again,
 * and that killing the speaker ends the talk. They also check that a hub ID can open a shop whose
 * purchase takes coins. Outer loops cap how many batches of frames a test waits for its condition
 * before asserting.
 */
using System.Collections.Generic;
using System.Linq;
using DialoguePipeline;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Quasatia.Play;
using Xunit;

namespace Quasatia.Tests
{
    [Collection("Game")]
    public class DialogTests
    {
        [Fact]
        public void TalkingToACharacterPlaysItsConversation()
        {
            TestGame.NewDataFolder();
            // The class is registered straight into the static registry under the name the
            // character's Classname uses, so no class file is read.
            Classes.CharacterClasses["test-talker"] = new CharacterClass
            {
                Health = 10,
                DialogType = new DialogType { Dialog = "conversations/zeus/zeus-level", StartingBranch = "2", OtherCharacterIDs = new List<string>() },
            };
            Character talker = new Character { Classname = "test-talker", Height = 2, Position = new Vector2(2, 0) };
            LevelTests.WriteLevel("test-talk", LevelTests.Hero(0), talker);
            TestGame game = TestGame.Shared;
            QuasatiaGame level = LevelTests.StartLevel(game, "test-talk", null);
            Character npc = null;

            game.Run(() =>
            {
                npc = (Character)level.Entities.Find(e => e != level.Player && e is Character);
                // E is held and the controls updated, then UpdateFocus picks the character beside
                // the player as its focus.
                game.ScreenManager.Input.CurrentKeyboardState = new KeyboardState(Keys.E);
                level.UpdatePlayerControls();
                level.UpdateFocus();
                // DrawInteract names the interaction while drawing the cursor.
                level.Player.InteractType = InteractType.TALK;
                level.Interact();
            }, () => { }, () => { });

            Assert.Same(npc, level.Player.FocusEntity);
            Assert.True(npc.InDialog && level.Player.InDialog);
            Assert.Equal("L2", npc.dialogueplayer.branchPlayer.playingSpeechLine.SpeechLineID);
        }

        [Fact]
        public void AConversationRunsToItsEndAndTheNextTalkPlaysItAgain()
        {
            TestGame.NewDataFolder();
            Classes.CharacterClasses["test-again"] = new CharacterClass
            {
                Health = 10,
                DialogType = new DialogType { Dialog = "conversations/zeus/zeus-level", OtherCharacterIDs = new List<string>() },
            };
            LevelTests.WriteLevel("test-again", LevelTests.Hero(0), new Character { Classname = "test-again", Height = 2, Position = new Vector2(2, 0) });
            TestGame game = TestGame.Shared;
            QuasatiaGame level = LevelTests.StartLevel(game, "test-again", null);
            Character npc = null;
            bool ended = false;

            game.Run(() =>
            {
                npc = (Character)level.Entities.Find(e => e != level.Player && e is Character);
                // One line of a second, with no sound and no hub after it (an empty NextHubID, as a file has).
                Dialogue dialogue = new Dialogue { StartingBranchID = "1" };
                dialogue.SpeechLines["X1"] = new SpeechLine { SpeechLineID = "X1", Subtitle = "Hail." };
                dialogue.DialogueBranches["1"] = new DialogueBranch { DialogueBranchID = "1", SpeechLineIDs = { "X1" }, NextHubID = "" };
                npc.AI_DialogType.DialogFile = dialogue;
                // Its after-talk event plays a second-long animation as the conversation ends.
                npc.AI_DialogType.AfterDialogEvent = new Event { SetCustomAnimation = "bow" };
                // One keyframe is needed because the animation player reads the first keyframe's
                // bones when it switches; FrameTime 1 makes the animation a second long.
                npc.animationPlayer.animations["bow"] = new Demina.Animation { Keyframes = new[] { new Demina.Keyframe { FrameTime = 1 } } };
                level.UpdateFocus();
                level.Player.InteractType = InteractType.TALK;
                level.Interact();
            });
            // At most 40 batches of 10 frames, leaving as soon as the character has left its
            // dialog.
            for (int i = 0; i < 40 && !ended; i++)
                game.Run(Enumerable.Repeat<System.Action>(() => ended = ended || !npc.InDialog, 10).ToArray());
            // A drawn frame later the talk prompt is back, and interact talks again.
            game.Run(Enumerable.Repeat<System.Action>(() => { }, 31).ToArray());
            // The prompt is read before interacting, because the new conversation can change it.
            InteractType prompt = level.Player.InteractType;
            game.Run(() => level.Interact());

            Assert.True(ended);
            // The level is still the top screen, so nothing replaced it when the conversation
            // ended.
            Assert.Same(level, game.ScreenManager._screens.Last());
            Assert.Equal(InteractType.TALK, prompt);
            Assert.True(npc.InDialog && level.Player.InDialog);
        }

        [Fact]
        public void ATalkerKilledWhileItsChoicesWaitEndsItsConversation()
        {
            TestGame.NewDataFolder();
            Classes.CharacterClasses["test-victim"] = new CharacterClass
            {
                Health = 10,
                BodyRemoveTime = 30,
                DialogType = new DialogType { Dialog = "conversations/zeus/zeus-level", OtherCharacterIDs = new List<string>() },
            };
            LevelTests.WriteLevel("test-victim", LevelTests.Hero(0), new Character { Classname = "test-victim", Height = 2, Position = new Vector2(2, 0) });
            TestGame game = TestGame.Shared;
            QuasatiaGame level = LevelTests.StartLevel(game, "test-victim", null);
            Character npc = null;
            bool ended = false;

            game.Run(() =>
            {
                npc = (Character)level.Entities.Find(e => e != level.Player && e is Character);
                // A greeting, then a choice whose line the partner speaks.
                Dialogue dialogue = new Dialogue { StartingBranchID = "1" };
                dialogue.SpeechLines["L1"] = new SpeechLine { SpeechLineID = "L1", Subtitle = "Hail." };
                // CharacterID 1 gives the line to the player's side of the conversation.
                dialogue.SpeechLines["L2"] = new SpeechLine { SpeechLineID = "L2", CharacterID = 1, Subtitle = "Farewell." };
                dialogue.DialogueBranches["1"] = new DialogueBranch { DialogueBranchID = "1", SpeechLineIDs = { "L1" }, NextHubID = "H1" };
                dialogue.DialogueBranches["2"] = new DialogueBranch { DialogueBranchID = "2", SpeechLineIDs = { "L2" }, NextHubID = "", PreviewText = "Bye" };
                // One choice with preview text makes the wheel show, unlike a lone choice with
                // none, so there is a visible wheel to be killed under.
                dialogue.DialogueHubs["H1"] = new DialogueHub { DialogueHubID = "H1", Branches = { { BranchPosition.UpRight, "2" } } };
                npc.AI_DialogType.DialogFile = dialogue;
                level.UpdateFocus();
                level.Player.InteractType = InteractType.TALK;
                level.Interact();
            });
            // Killed as its choices show, then its choice is taken.
            System.Action step = () =>
            {
                DialogueSystem.HubPlayer hub = npc.dialogueplayer.hubPlayer;
                // On the first frame the wheel shows, the talker dies. On later frames, while the
                // wheel is still up, D1 is pressed to take the choice.
                if (npc.State != CharacterState.DEAD && hub.dialogueWheel.Visible)
                    npc.Health = 0;
                else if (npc.State == CharacterState.DEAD && hub.dialogueWheel.Visible)
                {
                    // An empty last state with D1 in the current state makes a fresh key-down for
                    // the first player.
                    npc.dialogueInput.LastKeyboardStates[0] = new KeyboardState();
                    npc.dialogueInput.CurrentKeyboardStates[0] = new KeyboardState(Keys.D1);
                    npc.dialogueplayer.HandleInput(npc.dialogueInput);
                }
                ended = ended || !npc.InDialog;
            };
            // At most 24 batches of 25 frames, that is 600 frames.
            for (int i = 0; i < 24 && !ended; i++)
                game.Run(Enumerable.Repeat(step, 25).ToArray());

            // The level stays among the screens, so the death during the choice threw nothing that
            // replaced it.
            Assert.Contains(level, game.ScreenManager._screens);
            Assert.True(ended);
        }

        /// <summary>
        /// A greeting, then a hub with one choice, "Buy", whose branch leads to the shop's hub.
        /// </summary>
        private static Dialogue ShopConversation()
        {
            Dialogue dialogue = new Dialogue { StartingBranchID = "1" };
            dialogue.SpeechLines["L1"] = new SpeechLine { SpeechLineID = "L1", CharacterID = 1, Subtitle = "Welcome." };
            dialogue.DialogueBranches["1"] = new DialogueBranch { DialogueBranchID = "1", SpeechLineIDs = { "L1" }, NextHubID = "H1" };
            // Branch 2 repeats the greeting line and leads to the ITEMBUY hub, which has no
            // branches; reaching that hub is what opens the shop.
            dialogue.DialogueBranches["2"] = new DialogueBranch { DialogueBranchID = "2", SpeechLineIDs = { "L1" }, NextHubID = "ITEMBUY", PreviewText = "Buy" };
            dialogue.DialogueHubs["H1"] = new DialogueHub { DialogueHubID = "H1", Branches = { { BranchPosition.UpRight, "2" } } };
            dialogue.DialogueHubs["ITEMBUY"] = new DialogueHub { DialogueHubID = "ITEMBUY" };
            return dialogue;
        }

        [Fact]
        public void ALinePrintsAndAChoiceOpensTheShopWhoseListSellsForCoins()
        {
            TestGame.NewDataFolder();
            // At a price of 10 and a purse of 15, one purchase leaves 5 coins.
            Classes.GameObjectClasses[@"Consumables\test-nectar"] = new GameObjectClass { Classfile = @"Consumables\test-nectar", Price = 10 };
            Classes.CharacterClasses["test-shopkeeper"] = new CharacterClass
            {
                Health = 10,
                CharIcon = CharIconType.SHOP,
                DialogType = new DialogType { Dialog = "conversations/zeus/zeus-level", OtherCharacterIDs = new List<string>() },
            };
            Character keeper = new Character { Classname = "test-shopkeeper", Height = 2, Position = new Vector2(2, 0) };
            keeper.ItemBuys = new List<ItemBuy> { new ItemBuy { Classfile = @"Consumables\test-nectar", Amount = 1 } };
            LevelTests.WriteLevel("test-shopkeeper", LevelTests.Hero(0), keeper);
            TestGame game = TestGame.Shared;
            QuasatiaGame level = LevelTests.StartLevel(game, "test-shopkeeper", null);
            Character npc = null;
            bool choicesShown = false, printed = false, bought = false;

            game.Run(() =>
            {
                npc = (Character)level.Entities.Find(e => e != level.Player && e is Character);
                npc.AI_DialogType.DialogFile = ShopConversation();
                level.Player.Coins = 15;
                level.UpdateFocus();
                // The interaction type is set by hand, the shop prompt the shopkeeper's class
                // would lead to.
                level.Player.InteractType = InteractType.STORE_ITEMS;
                level.Interact();
            });
            System.Action step = () =>
            {
                DialogueSystem.HubPlayer hub = npc.dialogueplayer.hubPlayer;
                if (!choicesShown && hub.State == DialogueSystem.HubPlayer.HubPlayerState.WaitingForInput && hub.dialogueWheel.Visible)
                {
                    // The greeting has printed over its speaker, and the first choice is taken
                    // with its number key.
                    choicesShown = true;
                    // L1 is spoken by CharacterID 1, so its text is looked for over the player. It
                    // counts as printed only when the revealed amount covers the whole text.
                    printed = level.Player.GestureText.Exists(g => g.Text == "Welcome." && g.TextAmount >= g.Text.Length);
                    npc.dialogueInput.LastKeyboardStates[0] = new KeyboardState();
                    npc.dialogueInput.CurrentKeyboardStates[0] = new KeyboardState(Keys.D1);
                    npc.dialogueplayer.HandleInput(npc.dialogueInput);
                }
                else if (!bought && level.ItemSelect == npc)
                {
                    bought = true;
                    game.ScreenManager.Input.CurrentKeyboardState = new KeyboardState(Keys.E);
                    level.UpdatePlayerControls();
                    level.UpdateItemBuy();
                }
            };
            // The lines and the hub's pause take some seconds of frames.
            for (int i = 0; i < 24 && !bought; i++)
                game.Run(Enumerable.Repeat(step, 50).ToArray());

            Assert.True(choicesShown);
            Assert.True(printed);
            Assert.True(bought);
            Assert.Equal(5, level.Player.Coins);
            // The shop's list and the coin box drew without a crash notice in place of the game.
            Assert.Contains(level, game.ScreenManager._screens);
            // The bought item may land in either the main or the offhand inventory.
            Assert.True(level.Player.MainInventory.InventorySlotsDictionary.ContainsKey(@"Consumables\test-nectar")
                || level.Player.OffhandInventory.InventorySlotsDictionary.ContainsKey(@"Consumables\test-nectar"));
        }

        [Fact]
        public void ABlackMarketShopOpensAndOffersTheStashKey()
        {
            TestGame.NewDataFolder();
            Classes.CharacterClasses["test-fence"] = new CharacterClass
            {
                Health = 10,
                BlackMarket = true,
                DialogType = new DialogType { Dialog = "conversations/zeus/zeus-level", OtherCharacterIDs = new List<string>() },
            };
            LevelTests.WriteLevel("test-fence", LevelTests.Hero(0), new Character { Classname = "test-fence", Height = 2, Position = new Vector2(2, 0) });
            TestGame game = TestGame.Shared;
            QuasatiaGame level = LevelTests.StartLevel(game, "test-fence", null);
            Character npc = null;

            game.Run(() =>
            {
                npc = (Character)level.Entities.Find(e => e != level.Player && e is Character);
                npc.AI_DialogType.DialogFile = ShopConversation();
                level.UpdateFocus();
                // STORE_BLACKMARKET is set by hand, as the fence's BlackMarket class would lead
                // to.
                level.Player.InteractType = InteractType.STORE_BLACKMARKET;
                level.Interact();
            });
            // The "Buy" choice is taken once the hub waits for it.
            System.Action step = () =>
            {
                DialogueSystem.HubPlayer hub = npc.dialogueplayer.hubPlayer;
                // Checking ItemSelect for null stops the key presses once the shop is open.
                if (level.ItemSelect == null && hub.State == DialogueSystem.HubPlayer.HubPlayerState.WaitingForInput && hub.dialogueWheel.Visible)
                {
                    npc.dialogueInput.LastKeyboardStates[0] = new KeyboardState();
                    npc.dialogueInput.CurrentKeyboardStates[0] = new KeyboardState(Keys.D1);
                    npc.dialogueplayer.HandleInput(npc.dialogueInput);
                }
            };
            for (int i = 0; i < 24 && level.ItemSelect != npc; i++)
                game.Run(Enumerable.Repeat(step, 50).ToArray());

            // No crash notice took the game screen's place.
            Assert.Contains(level, game.ScreenManager._screens);
            Assert.Same(npc, level.ItemSelect);
            // The fence was given no ItemBuys, yet its list offers exactly one item, the stash
            // key.
            Assert.Equal(@"Keys\assassin-stash-key", level.ItemSelectItems.Single().Classfile);
        }
    }
}
