
namespace Quasatia.Play
{
    internal partial class CFunc
    {
        /// <summary>
        /// Plays the animation; CustomAnimationTime is when it ends.
        /// </summary>
        public static void SetCustomAnimation(Character C, string Animation)
        {
            C.animationPlayer.TransitionToAnimation(Animation, 0, false);
            C.CustomAnimationTime = C.Engine.Time + GetAnimationTime(C, C.animationPlayer, Animation);
        }

        /// <summary>
        /// The character joins as a local player on that gamepad, no longer driven by the AI.
        /// </summary>
        public static void SetLocalPlayer(Character C, int GamepadPlayer)
        {
            C.Player = true;
            C.GamepadPlayer = GamepadPlayer;
            C.Control -= AI.Think;
            C.Interact -= AI.Interact;
            C.HearSound -= AI.Hear;
            C.Engine.PossiblePlayers.Remove(C);
            C.Engine.LocalPlayers.Add(C);
        }

        /// <summary>
        /// The character can take the object's Pickup: it is not held off, and the character's
        /// slot of that class holds fewer than the class's MaxInventory.
        /// </summary>
        public static bool CheckPickup(Character C, GameObject G)
        {
            if (G.NoPickUpTime > C.Engine.Time)
                return false;
            if (G.Class.NoPickupWhenOn && G.On)
                return false;
            Inventory Inventory;
            InventorySlot Slot = InventoryFunc.FindSlot(C, G.Pickup, out Inventory);
            return Slot == null || Slot.Items.Count < G.Pickup.MaxInventory;
        }

        // Animation names are built as name + SEP + variant, as GetAnimationTime does with "-".
        public const string SEP = "-";
        public const string COMBAT = SEP + "combat";
        public const string COWER = SEP + "cower";
        public const string CROUCH = "crouch";
    }
}
