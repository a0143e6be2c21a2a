/*
 * Holds the plain data records for a character: a potion taking effect, inventory items grouped
 * into slots, the per-frame control flags, and the player's saved item lists. Every type except
 * PotionInUse is marked Serializable, so slots, items, controls and settings can be written to
 * disk while a running potion cannot. Live object references (an item's GameObjectClass and the
 * Controls owner) are excluded from both binary and XML serialization. A saved item therefore
 * keeps only its Classfile string, ID and numeric values, and anything that reads Item or Owner
 * after loading must cope with them being null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Demina;
using Demina.DataTypes.IO;
using Demina.Core.IO;
using Quasatia;

namespace Quasatia
{
    // ====================================================================================================================
    // Inventory
    // ====================================================================================================================

    public class PotionInUse
    {
        /// <summary>
        /// Runtime reference only; the class is not Serializable, so a potion in progress is not
        /// carried through a save.
        /// </summary>
        public GameObjectClass ItemClass;
        public PotionType Type;
        public double Time;
        public double TotalTime;
    }

    // ===============================================================================
    // This is an inventory item, has the classfile and the object strength on hand.
    // ===============================================================================

    [Serializable]
    public class InventoryItem
    {
        /// <summary>
        /// Neither formatter writes Item, so it is null after a load; Classfile below is the
        /// persisted field that identifies the item.
        /// </summary>
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        public GameObjectClass Item;
        public int ID;
        public string Classfile;
        /// <summary>
        /// A float that is copied as-is by serialization; no range is enforced here.
        /// </summary>
        public float Strength;
        public string SelectedRandomTexture;
        public double RemoveTime;
    }

    // ===============================================================================
    // This is a character inventory slot with its items.
    // ===============================================================================

    [Serializable]
    public class InventorySlot
    {
        public double AIFiringTime;
        public double AINextFiringTime;
        public int AIFiringNumber;
        /// <summary>
        /// Not initialised here, so a new slot has a null list until one is assigned, and
        /// serialization writes it as it stands.
        /// </summary>
        public List<InventoryItem> Items;
    }

    // ===============================================================================
    // This is its controls to map input devices to... AI inputs use these as well.
    // ===============================================================================

    [Serializable]
    public class Controls
    {
        /// <summary>
        /// Kept out of serialization so the saved controls hold no reference back to their
        /// Character; it is null after deserializing until reassigned.
        /// </summary>
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        public Character Owner;

        public bool IsAnimReleaseTime;

        /// <summary>
        /// CursorX and CursorY are serialized with the rest of the control state.
        /// </summary>
        public float CursorX;
        public float CursorY;

        // --- MOVEMENT STATE

        public bool up;
        public bool down;
        public bool right;
        public bool left;
        public bool getup;
        public bool jump;
        public bool jump_key;
        public bool walking;
        public bool sprinting;
        public bool crouching;
        public bool forcedcrouch;
        public bool forcedlimp;

        // -- FIRING STATE

        public bool firing;
        public bool firing_release;
        public bool firing_client_ischarging;
        public bool firing_new;
        public bool firing_secondary; // ranged attack
        public bool firing_throwmode;
        public bool throwkey;
        public bool shieldup;
        public bool shieldup_new;
        public bool cancelattack;

        // -- INTERACT STATE

        public bool interact;
        public bool interact_new;

        // -- OTHER

        public bool right_new;
        public bool left_new;
        public bool RollRight;
        public bool RollLeft;
        public bool MeleeUp;
        public bool MeleeDown;
        public bool MainSwitching;
        public bool OffHandSwitching;
        public bool ArmorSwitching;
        public bool IsRollingRight;
        public bool IsRollingLeft;
        public bool BlockStun;
        public bool Gesture;
        public bool OffHandAttacking;
        public bool UseItem;

        public bool HoldJump;
        public bool FiringSecondary; // bow arrow, special shooting VS light shoot?
        public bool GamepadAiming;
    }

    // ===============================================================================
    // Settings for Player
    // ===============================================================================

    [Serializable]
    public class PlayerSettings
    {
        /// <summary>
        /// Null until assigned, like SpecialSavedObjects below; both are lists of the serializable
        /// InventoryItem type.
        /// </summary>
        public List<InventoryItem> StartingObjects; // this is share between saved games
        public List<InventoryItem> SpecialSavedObjects; // changes based on current savedslot
    }
}
