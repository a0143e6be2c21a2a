using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Demina;
using ProjectMercury;
using Krypton.Lights;
using Quasatia.Physics.Dynamics;
using Quasatia.Physics.Dynamics.Joints;
using DialoguePipeline;
using DialogueSystem;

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
        public static void AddItem(Character C, string Classfile)
        {
            // TODO(issue 6)
        }

        public static void SwitchToItem(Character C, GameObjectClass Item)
        {
            // TODO(issue 6)
        }

        public static void RemoveItem(Character C, GameObjectClass Item)
        {
            // TODO(issue 6)
        }

        public static void GiveCoins(Character C, float Amount)
        {
            // TODO(issue 6)
        }

        public static int SortItemBuyByPrice(ItemBuy a, ItemBuy b)
        {
            // TODO(issue 6)
            throw new NotImplementedException();
        }
    }

    public static class Items
    {
        public static void WeaponPickup(GameObject G, Character C)
        {
            // TODO(issue 6)
        }
    }

    public static class OFunc
    {
        public static void BreakableBodyBreak(GameObject G)
        {
            // TODO(issue 6)
        }

        public static void ItemDrop(Character C, string SpawnType, bool b)
        {
            // TODO(issue 6)
        }
    }

    public static class AI
    {
        public static void Think(Entity Ent)
        {
            // TODO(issue 6)
        }

        public static void Interact(Entity Ent, Character C, GameObjectClass Item, bool Force)
        {
            // TODO(issue 6)
        }

        public static void Hear(Entity Ent, Entity Source, Vector2 Position)
        {
            // TODO(issue 6)
        }
    }

    public static class BonePhyiscsFunc
    {
        public static void PositionBonesToAnimation(Character C, bool b)
        {
            // TODO(issue 6)
        }

        public static void ToggleBones(Character C, bool On)
        {
            // TODO(issue 6)
        }

        public static void PositionAnimationToBones(Character C)
        {
            // TODO(issue 6)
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
