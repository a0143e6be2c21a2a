using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ProjectMercury;
using Quasatia.Physics.Dynamics;
using Quasatia.Play;

namespace Quasatia
{
    public static class MiscFunc
    {
        private static Random _random = new Random();

        public static float RandomBetween(float Min, float Max)
        {
            lock (_random)
                return Min + (float)_random.NextDouble() * (Max - Min);
        }

        /// <summary>
        /// The same seed gives the same value.
        /// </summary>
        public static float RandomBetween(int Seed, float Min, float Max)
        {
            return Min + (float)new Random(Seed).NextDouble() * (Max - Min);
        }

        public static T RandomElement<T>(List<T> List)
        {
            return List[(int)RandomBetween(0, List.Count - 0.001f)];
        }

        public static T RandomElement<T>(List<T> List, int Seed)
        {
            return List[(int)RandomBetween(Seed, 0, List.Count - 0.001f)];
        }

        public static string KeyToString(KeyBind Bind)
        {
            return Bind.Key.ToString();
        }

        /// <summary>
        /// 1st, 2nd, 3rd, 4th ... 11th, 12th, 13th ... 21st.
        /// </summary>
        public static string AddOrdinal(int Number)
        {
            if (Number % 100 >= 11 && Number % 100 <= 13)
                return Number + "th";
            switch (Number % 10)
            {
                case 1: return Number + "st";
                case 2: return Number + "nd";
                case 3: return Number + "rd";
                default: return Number + "th";
            }
        }

        public static Vector2 Lerp(Vector2 a, Vector2 b, float amount)
        {
            return Vector2.Lerp(a, b, amount);
        }
    }

    /// <summary>
    /// Converts between the physics' units and screen pixels.
    /// </summary>
    public static class ConvertUnits
    {
        private static float _displayUnitsToSimUnitsRatio = 100f;
        private static float _simUnitsToDisplayUnitsRatio = 1 / _displayUnitsToSimUnitsRatio;

        public static void SetDisplayUnitToSimUnitRatio(float ratio)
        {
            _displayUnitsToSimUnitsRatio = ratio;
            _simUnitsToDisplayUnitsRatio = 1 / ratio;
        }

        public static float ToDisplayUnits(float v)
        {
            return v * _displayUnitsToSimUnitsRatio;
        }

        public static Vector2 ToDisplayUnits(Vector2 v)
        {
            return v * _displayUnitsToSimUnitsRatio;
        }

        public static Vector3 ToDisplayUnits(Vector3 v)
        {
            return v * _displayUnitsToSimUnitsRatio;
        }

        public static float ToSimUnits(float v)
        {
            return v * _simUnitsToDisplayUnitsRatio;
        }

        public static Vector2 ToSimUnits(Vector2 v)
        {
            return v * _simUnitsToDisplayUnitsRatio;
        }
    }

    public static class InventoryFunc
    {
        /// <summary>
        /// Adds one of the class to the inventory its class belongs in: to the slot of that class
        /// when it has one, else to a new slot at the end. Returns the item added, or null when the
        /// class cannot be found or its slot already holds the class's MaxInventory.
        /// </summary>
        public static InventoryItem AddItem(Character C, string Classfile)
        {
            GameObjectClass Item = C.Engine.ScreenManager.LoadClasses.FindGameObjectClass(Classfile);
            if (Item == null)
            {
                C.Engine.AddDevConsoleText("Can't find item: " + Classfile);
                return null;
            }
            Inventory Inventory = InventoryOf(C, Item);
            InventorySlot Slot;
            if (!Inventory.InventorySlotsDictionary.TryGetValue(Classfile, out Slot))
            {
                Slot = new InventorySlot { Items = new List<InventoryItem>() };
                Inventory.InventorySlots.Add(Slot);
                Inventory.InventorySlotsDictionary[Classfile] = Slot;
            }
            else if (Slot.Items.Count >= Item.MaxInventory)
                return null;
            InventoryItem InvItem = new InventoryItem { Item = Item, Classfile = Classfile, Strength = Item.Strength };
            Slot.Items.Add(InvItem);
            // An armour item, its class's default ones included, adds its ArmorAmount to the armour.
            if (Inventory == C.ArmorInventory)
                C.Armor += Item.ArmorAmount;
            // An empty hand takes the new item, and so does a class that asks to be switched to.
            if (Inventory.CurrentItem == null || Item.ForceSwitchToOnPickup)
                Hold(C, Inventory, Slot);
            return InvItem;
        }

        public static void SwitchToItem(Character C, GameObjectClass Item)
        {
            Inventory Inventory;
            InventorySlot Slot = FindSlot(C, Item, out Inventory);
            if (Slot != null)
                Hold(C, Inventory, Slot);
        }

        /// <summary>
        /// Takes one of the item (the last of its slot) out; an emptied slot goes. If it was the
        /// item in hand, the slot now at the index (the one before, if it was the last) is taken.
        /// </summary>
        public static void RemoveItem(Character C, GameObjectClass Item)
        {
            Inventory Inventory;
            InventorySlot Slot = FindSlot(C, Item, out Inventory);
            if (Slot == null)
                return;
            InventoryItem Removed = Slot.Items[Slot.Items.Count - 1];
            Slot.Items.Remove(Removed);
            if (Slot.Items.Count == 0)
            {
                Inventory.InventorySlots.Remove(Slot);
                Inventory.InventorySlotsDictionary.Remove(Removed.Classfile);
            }
            InventorySlot Current = Inventory.InventorySlots.Find(s => s.Items[0].Item == Inventory.CurrentItem);
            if (Current != null)
                Inventory.InventoryIndex = Inventory.InventorySlots.IndexOf(Current);
            else
                Hold(C, Inventory, Inventory.InventorySlots.Count == 0 ? null : Inventory.InventorySlots[Math.Min(Inventory.InventoryIndex, Inventory.InventorySlots.Count - 1)]);
        }

        public static void GiveCoins(Character C, float Amount)
        {
            // Taking more than the character has leaves it none; coins never go below zero.
            C.Coins = Math.Max(0f, C.Coins + Amount);
        }

        /// <summary>
        /// Cheapest first. The shops load every class they list before sorting.
        /// </summary>
        public static int SortItemBuyByPrice(ItemBuy a, ItemBuy b)
        {
            return Classes.GameObjectClasses[a.Classfile].Price.CompareTo(Classes.GameObjectClasses[b.Classfile].Price);
        }

        /// <summary>
        /// The inventory an item belongs in, as the callers look items up: shields and Items (the
        /// torch) in the offhand, symbols and weapon upgrades in the symbols, armour in the armour,
        /// everything else (weapons, consumables, keys) in the main inventory.
        /// </summary>
        public static Inventory InventoryOf(Character C, GameObjectClass Item)
        {
            string Folder = Item.Classfile != null && Item.Classfile.Contains("\\") ? Item.Classfile.Substring(0, Item.Classfile.IndexOf('\\')) : "";
            if (Folder == "Shields" || Folder == "Items" || Item.ShieldSize != ShieldSize.NONE)
                return C.OffhandInventory;
            if (Folder == "Symbols" || Item.UpgradeLevel > 0)
                return C.SymbolInventory;
            if (Folder == "Armor" || Item.ArmorType != ArmorType.None)
                return C.ArmorInventory;
            return C.MainInventory;
        }

        /// <summary>
        /// The slot of the character's inventories that holds the item, and that inventory; null
        /// when it holds none.
        /// </summary>
        public static InventorySlot FindSlot(Character C, GameObjectClass Item, out Inventory Inventory)
        {
            foreach (Inventory I in new Inventory[] { C.MainInventory, C.OffhandInventory, C.SymbolInventory, C.ArmorInventory })
                foreach (InventorySlot Slot in I.InventorySlots)
                    if (Slot.Items[0].Item == Item)
                    {
                        Inventory = I;
                        return Slot;
                    }
            Inventory = null;
            return null;
        }

        /// <summary>
        /// Puts the slot's first item in hand (none for a null slot), with what the character
        /// reads of it: the main item's animation class, the offhand's shield and its strength.
        /// </summary>
        private static void Hold(Character C, Inventory Inventory, InventorySlot Slot)
        {
            Inventory.InventoryIndex = Slot == null ? 0 : Inventory.InventorySlots.IndexOf(Slot);
            Inventory.CurrentInvItem = Slot == null ? null : Slot.Items[0];
            Inventory.CurrentItem = Slot == null ? null : Slot.Items[0].Item;
            if (Inventory == C.MainInventory)
                C.ItemAnimation = Inventory.CurrentItem == null ? null : Inventory.CurrentItem.AnimationClass;
            else if (Inventory == C.OffhandInventory)
            {
                C.HasShield = Inventory.CurrentItem != null && Inventory.CurrentItem.ShieldSize != ShieldSize.NONE;
                C.OffhandStrength = Inventory.CurrentInvItem == null ? 0f : Inventory.CurrentInvItem.Strength;
            }
        }
    }

    public static class Items
    {
        /// <summary>
        /// The character takes the weapon object into its inventory, at the strength it had in the
        /// world, and holds it; the object leaves the world. Without room for it, it stays.
        /// </summary>
        public static void WeaponPickup(GameObject G, Character C)
        {
            string Classfile = G.Classfile;
            // A pickup object can stand for another class, its PickupItem; one picked up for
            // PickupBaseFile stays its class (the Zeus fight looks for Weapons\thunderbolt-pickup).
            if (!String.IsNullOrEmpty(G.Class.PickupItem))
                Classfile = G.Class.PickupItem;
            InventoryItem Item = InventoryFunc.AddItem(C, Classfile);
            if (Item == null)
                return;
            if (G.Strength > 0)
                Item.Strength = G.Strength;
            InventoryFunc.SwitchToItem(C, Item.Item);
            C.Engine.RemoveEntity(G);
            // A class with a DivineRiseMap starts the rise, which opens that map at its DivineRiseTag.
            if (!String.IsNullOrEmpty(G.Class.DivineRiseMap))
            {
                C.DivineRise = C.Engine.Time;
                C.Engine.DivineRiseMap = G.Class.DivineRiseMap;
                C.Engine.DivineRiseTag = G.Class.DivineRiseTag;
            }
        }
    }

    public static class OFunc
    {
        /// <summary>
        /// A door's Interact: it opens by rising its height, and closes back onto its start. Force
        /// (the level scripts' call) only opens it, and leaves an open door as it is.
        /// </summary>
        public static void DoorInteract(Entity Ent, Character C, GameObjectClass Item, bool Force)
        {
            Vector2 open = Ent.StartPosition - new Vector2(0, Ent.Height);
            if (Force && Ent.Position == open)
                return;
            Ent.Position = Ent.Position == Ent.StartPosition || Force ? open : Ent.StartPosition;
            Ent.Engine.PlaySound("FX_Door_OpenClose", Ent);
        }

        /// <summary>
        /// The stand-in's BreakableBody has no parts to scatter, so the object is marked broken and
        /// goes dark (Apollo breaks the lit objects to darken the room), with its sound and event.
        /// </summary>
        public static void BreakableBodyBreak(GameObject G)
        {
            G.Broken = true;
            G.On = false;
            if (G.LightInfo != null)
                G.LightInfo.IsOn = false;
            if (!String.IsNullOrEmpty(G.Class.BreakSoundEffect))
                G.Engine.PlaySound(G.Class.BreakSoundEffect, G);
            G.Engine.RunEvent(G.LastAttacker, G.Class.BrokenEvent);
        }

        /// <summary>
        /// A spawn type names the class Random\SpawnType, whose RandomObjectsSpawned are what it
        /// drops (as Random\mp-common holds the deathmatch drops): one of them, at its
        /// RandomObjectsProbability, where the character is.
        /// </summary>
        public static void ItemDrop(Character C, string SpawnType, bool Network)
        {
            string Classfile = "Random\\" + SpawnType;
            GameObjectClass Drops = C.Engine.ScreenManager.LoadClasses.FindGameObjectClass(Classfile);
            if (Drops == null)
            {
                C.Engine.AddDevConsoleText("Can't find item spawn type: " + Classfile);
                return;
            }
            if (Drops.RandomObjectsSpawned == null || Drops.RandomObjectsSpawned.Count == 0 || MiscFunc.RandomBetween(0f, 1f) >= Drops.RandomObjectsProbability)
                return;
            // Network goes on to the spawn, as DieDropItems spawns its own drops with true.
            GameObject G = C.Engine.SpawnObject(MiscFunc.RandomElement(Drops.RandomObjectsSpawned), C.Position, Network);
            G.Owner = C;
        }
    }

    public static class AI
    {
        /// <summary>
        /// The game's AI isn't part of it: a character it drives holds still.
        /// </summary>
        public static void Think(Entity Ent)
        {
            Controls controls = ((Character)Ent).Controls;
            controls.left = controls.right = controls.up = controls.down = false;
        }

        /// <summary>
        /// A character with a conversation talks to whoever interacts with it.
        /// </summary>
        public static void Interact(Entity Ent, Character C, GameObjectClass Item, bool Force)
        {
            Character self = (Character)Ent;
            if (self.dialogueplayer != null && !self.InDialog && C == Ent.Engine.Player)
                Ent.Engine.StartDialog(self);
        }

        /// <summary>
        /// A character turns to a sound it hears.
        /// </summary>
        public static void Hear(Entity Ent, Entity Source, Vector2 Position)
        {
            ((Character)Ent).FacingLeft = Position.X < Ent.Position.X;
        }
    }

    /// <summary>
    /// A character's ragdoll: a body for each bone, in BoneBodies by bone name.
    /// </summary>
    public static class BonePhyiscsFunc
    {
        /// <summary>
        /// Each bone's body goes to where the animation has the bone.
        /// </summary>
        public static void PositionBonesToAnimation(Character C, bool Top)
        {
            foreach (KeyValuePair<string, Body> bone in C.BoneBodies)
                bone.Value.Position = CFunc.GetBonePosition(C, bone.Key, Top);
        }

        public static void ToggleBones(Character C, bool On)
        {
            C.BonesOn = On;
            foreach (Body bone in C.BoneBodies.Values)
                bone.Enabled = On;
        }

        /// <summary>
        /// The character follows its ragdoll: it stands where its bones' bodies are, on average.
        /// </summary>
        public static void PositionAnimationToBones(Character C)
        {
            if (C.BoneBodies.Count == 0)
                return;
            Vector2 sum = Vector2.Zero;
            foreach (Body bone in C.BoneBodies.Values)
                sum += bone.Position;
            C.Position = sum / C.BoneBodies.Count;
        }
    }

    public static class ControlsFunc
    {
        /// <summary>
        /// The bound key, or the bound button on the first gamepad, is held.
        /// </summary>
        public static bool IsDown(InputState input, KeyBind Bind)
        {
            return input.CurrentKeyboardState.IsKeyDown(Bind.Key) || input.GamePadState.IsButtonDown(Bind.Button);
        }
    }

    public static class Particles
    {
        /// <summary>
        /// Triggers the effect at every unit along the line.
        /// </summary>
        public static void TriggerLine(Character C, ParticleEffect Effect, Vector2 From, Vector2 To)
        {
            int steps = Math.Max(1, (int)Vector2.Distance(From, To));
            for (int i = 0; i <= steps; i++)
                Effect.Trigger(Vector2.Lerp(From, To, i / (float)steps));
        }

        public static ParticleEffect background_invuln_fire = new ParticleEffect();
        public static ParticleEffect divine_gateopen = new ParticleEffect();
        public static ParticleEffect goddeath_zeus = new ParticleEffect();
        public static ParticleEffect bleed = new ParticleEffect();
        public static ParticleEffect item_midascoins = new ParticleEffect();
        public static ParticleEffect item_forgehammer = new ParticleEffect();
        public static ParticleEffect playerhit_light = new ParticleEffect();
        public static ParticleEffect object_hit_small = new ParticleEffect();
        public static ParticleEffect impact_collision = new ParticleEffect();
        public static ParticleEffect bleed_explosion_feathers = new ParticleEffect();
        public static ParticleEffect bleed_explosion_chunks = new ParticleEffect();
        public static ParticleEffect dust_spawn = new ParticleEffect();
        public static ParticleEffect flora_explosion = new ParticleEffect();
        public static ParticleEffect corpse_dissipate = new ParticleEffect();
        public static ParticleEffect weapontrail_eros = new ParticleEffect();
        public static ParticleEffect weapontrail = new ParticleEffect();
        public static ParticleEffect weapontrail_ghostsmoke = new ParticleEffect();
        public static ParticleEffect throw_spin_trail = new ParticleEffect();
        public static ParticleEffect weapontrail2 = new ParticleEffect();
        public static ParticleEffect divine_glow = new ParticleEffect();
    }
}
