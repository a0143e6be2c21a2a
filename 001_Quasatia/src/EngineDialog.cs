using DialoguePipeline;
using DialogueSystem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Quasatia.Play;

namespace Quasatia
{
    /// <summary>
    /// Conversations with characters, and what the player's interact does with what it focuses.
    /// </summary>
    public partial class Engine
    {
        /// <summary>
        /// How far, in physics units, the player reaches to focus an entity.
        /// </summary>
        public const float InteractReach = 4f;
        public bool ItemSelectItems_Free;
        public int BuySelection;
        public bool SellMode;

        /// <summary>
        /// A character whose class gives it a DialogType, and a player, gets its own dialogue
        /// player and input, wired as Zeus's is, with its conversation loaded.
        /// </summary>
        public void SetupDialog(Character C)
        {
            C.AI_DialogType = C.Class.DialogType;
            DialoguePlayer player = new DialoguePlayer(ScreenManager.Game, ScreenManager.dialogContent);
            player.DialogSoundCueList = ScreenManager.DialogSoundCueList;
            player.branchPlayer.WaveBank = ScreenManager.WaveBank_dialog;
            player.branchPlayer.SoundBank = ScreenManager.SoundBank_dialog;
            // Its choices are written, and picked by the pointer, in the dialogue font.
            player.font = ScreenManager.dialogContent.Load<SpriteFont>("dialogueFont");
            player.CheckValidBranch = ((QuasatiaGame)this).CheckIfValidBranch;
            // Commands go where an event's ConsoleCommand goes.
            player.ExecCommand = ScreenManager.console.AddText;
            player.AddToConsole = AddDevConsoleText;
            C.dialogueplayer = player;
            C.dialogueInput = new DialogInputState();
            if (C.AI_DialogType != null)
                C.AI_DialogType.DialogFile = ScreenManager.dialogContent.Load<Dialogue>(C.AI_DialogType.Dialog);
        }

        /// <summary>
        /// The player talks to the character: its conversation starts at the dialog type's
        /// starting branch, or the file's.
        /// </summary>
        public void StartDialog(Character C)
        {
            DialogType type = C.AI_DialogType;
            C.AI_DialogType_Last = type;
            // An upgrade or armour shop offers what the player can have now.
            if (C.Class.CharIcon == CharIconType.UPGRADE)
                AIDialog.RefreshWeaponUpgradeBuy(C);
            else if (C.Class.CharIcon == CharIconType.ARMOR)
                AIDialog.RefreshArmorBuy(C);
            RunEvent(C, type.BeforeDialogEvent);
            C.InDialog = true;
            C.DialogChar = Player;
            C.StopDialogTime = 0;
            Player.InDialog = true;
            Player.DialogChar = C;
            C.dialogueplayer.Start(type.DialogFile, type.Dialog, type.StartingBranch ?? type.DialogFile.StartingBranchID, type.RandomBranch, type.GlobalBranchMin, Time);
        }

        /// <summary>
        /// Each conversation in progress takes its input, plays on, and runs AIDialog's update.
        /// </summary>
        public void UpdateDialogs(GameTime gameTime)
        {
            foreach (Character C in CharacterList.ToArray())
            {
                // A player's own dialogue player (no dialog type) runs its object dialogs in
                // QuasatiaGame's update.
                if (C.dialogueplayer == null || !C.InDialog || C.AI_DialogType == null)
                    continue;
                C.dialogueInput.Update();
                C.dialogueplayer.HandleInput(C.dialogueInput);
                C.dialogueplayer.Update(gameTime);
                AIDialog.DialogueUpdate(C);
            }
        }

        /// <summary>
        /// While a shop is open (ItemSelect), up and down choose among ItemSelectItems and
        /// interact buys the chosen one; the shop closes with its conversation.
        /// </summary>
        public void UpdateItemBuy()
        {
            Character shop = ItemSelect as Character;
            if (shop == null || !shop.InDialog)
            {
                ItemSelect = null;
                return;
            }
            int count = ItemSelectItems.Count;
            if (count == 0)
                return;
            if (input.IsNewKeyPress(Keys.Up) || input.IsNewButtonPress(Buttons.DPadUp, 0))
                BuySelection = (BuySelection + count - 1) % count;
            if (input.IsNewKeyPress(Keys.Down) || input.IsNewButtonPress(Buttons.DPadDown, 0))
                BuySelection = (BuySelection + 1) % count;
            if (Player.Controls.interact_new)
                BuyItem(ItemSelectItems[BuySelection]);
        }

        /// <summary>
        /// The player buys the item for its class's price (nothing in a free shop); without the
        /// coins, or without room for it, nothing changes hands.
        /// </summary>
        public bool BuyItem(ItemBuy Item)
        {
            int price = ItemSelectItems_Free ? 0 : Classes.GameObjectClasses[Item.Classfile].Price;
            if (Player.Coins < price)
            {
                AddConsoleText("Not enough coins");
                return false;
            }
            if (InventoryFunc.AddItem(Player, Item.Classfile) == null)
                return false;
            InventoryFunc.GiveCoins(Player, -price);
            return true;
        }

        /// <summary>
        /// The player focuses the nearest other character or object within reach.
        /// </summary>
        public void UpdateFocus()
        {
            Entity focus = null;
            float nearest = InteractReach;
            foreach (Entity ent in Entities)
            {
                // A spawnpoint, where the player stands at the start, offers nothing.
                if (ent == Player || ent.Disabled || !(ent is Character || ent is GameObject) || Spawnpoints.Contains(ent as GameObject))
                    continue;
                float distance = Vector2.Distance(ent.Position, Player.Position);
                if (distance <= nearest)
                {
                    nearest = distance;
                    focus = ent;
                }
            }
            Player.FocusEntity = focus;
            // A conversation's end clears a character's dialog type, which the game's AI would
            // give back; it comes back from its class when the player next comes to it.
            Character talker = focus as Character;
            if (talker != null && talker.AI_DialogType == null && !talker.InDialog)
                talker.AI_DialogType = talker.Class.DialogType;
            // The cursor: none with empty hands (DrawCharge reads the item in hand), else talk over
            // someone to talk to, else the held weapon's, the range one for a weapon that is thrown.
            GameObjectClass weapon = Player.MainInventory.CurrentItem;
            if (weapon == null)
                Player.CursorType = CursorType.NONE;
            else if (talker != null && talker.AI_DialogType != null && !talker.InDialog)
                Player.CursorType = CursorType.TALK;
            else
                Player.CursorType = weapon.ThrowOnUse ? CursorType.THROW : CursorType.MELEE;
        }

        /// <summary>
        /// Interact acts on the focus as DrawInteract named it in Player.InteractType.
        /// </summary>
        public void Interact()
        {
            Entity focus = Player.FocusEntity;
            GameObject G = focus as GameObject;
            switch (Player.InteractType)
            {
                case InteractType.TALK:
                case InteractType.STORE_WEAPONS:
                case InteractType.STORE_POTION:
                case InteractType.STORE_ARMOUR:
                case InteractType.STORE_TRAINER:
                case InteractType.STORE_BLACKMARKET:
                case InteractType.STORE_ITEMS:
                    StartDialog((Character)focus);
                    break;
                case InteractType.DOOR:
                    // A lockbox shows the door prompt too, and has no Interact of its own.
                    if (G.Interact != null)
                        G.Interact(G, Player, null, false);
                    break;
                case InteractType.PICKUP:
                    // A client's pickup is its host's, which its E reaches with its controls.
                    if (!isClient)
                        Items.WeaponPickup(G, Player);
                    break;
                case InteractType.SWITCH:
                    G.On = !G.On;
                    RunEvent(Player, G.Class.UseEvent);
                    break;
                case InteractType.FOUNTAIN:
                    Player.Health = Player.MaxHealth;
                    break;
                case InteractType.LEVELDOOR:
                    Switchmap(G.ToLevelname, G.DoorID, true);
                    break;
            }
        }
    }
}
