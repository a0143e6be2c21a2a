/*
 * Tests what characters drop and what the inventory does. Dying characters drop weapons and loot
 * according to their class, and a thrown weapon sticks in its target and is removed. A prefixed
 * trigger still removes a quest item, shop items sort by price, and a purchase depends on the
 * player's coins. Each level test registers its own classes in the shared static class tables
 * before writing and starting the level.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Quasatia.Play;
using Xunit;

namespace Quasatia.Tests
{
    /// <summary>
    /// Shares TestGame.Shared with the other "Game" tests, so xUnit runs them one at a time.
    /// </summary>
    [Collection("Game")]
    public class InventoryTests
    {
        [Fact]
        public void ADyingCharacterDropsItsWeaponUnlessItsClassSaysNoWeaponDrop()
        {
            TestGame.NewDataFolder();
            // The dropper's loot class is spawned at a drop rate of 1, and its BodyRemoveTime of
            // 0.1 is short enough for the corpse to go within the ten frames run below.
            Classes.CharacterClasses["test-dropper"] = new CharacterClass { Health = 10, WeaponDrop = true, ItemSpawnType = "test-loot", ItemSpawnTypeDropRate = 1, BodyRemoveTime = 0.1 };
            // NoWeaponDrop is set along with WeaponDrop, and the test expects NoWeaponDrop to win.
            Classes.CharacterClasses["test-keeper"] = new CharacterClass { Health = 10, WeaponDrop = true, NoWeaponDrop = true };
            Classes.GameObjectClasses[@"Weapons\test-sword"] = new GameObjectClass { Classfile = @"Weapons\test-sword", Width = 1, Height = 1 };
            Classes.GameObjectClasses[@"Shields\test-shield"] = new GameObjectClass { Classfile = @"Shields\test-shield", ShieldSize = ShieldSize.SMALL, Strength = 50 };
            // A random class listing a single potion makes the spawned loot predictable.
            Classes.GameObjectClasses[@"Random\test-loot"] = new GameObjectClass { RandomObjectsSpawned = new List<string> { @"Consumables\PotionHealth" } };
            LevelTests.WriteLevel("test-drops", LevelTests.Hero(0),
                new Character { Tag = "dropper", Classname = "test-dropper", Height = 2, Position = new Vector2(10, 0) },
                new Character { Tag = "keeper", Classname = "test-keeper", Height = 2, Position = new Vector2(20, 0) });
            TestGame game = TestGame.Shared;
            QuasatiaGame level = LevelTests.StartLevel(game, "test-drops", null);
            Character dropper = null, keeper = null;

            game.Run(() =>
            {
                dropper = (Character)level.EntityByTagOrID("dropper");
                keeper = (Character)level.EntityByTagOrID("keeper");
                // Both characters get the same sword and shield and drop to zero health in the
                // same frame.
                foreach (Character C in new[] { dropper, keeper })
                {
                    InventoryFunc.AddItem(C, @"Weapons\test-sword");
                    InventoryFunc.AddItem(C, @"Shields\test-shield");
                    C.Health = 0;
                }
                // The loot drop asserted at the end depends on the player being the last attacker.
                dropper.LastAttacker = level.Player;
            }, () => { });
            // The colour is sampled after that frame but before the ten further frames in which
            // the corpse is removed.
            byte alpha = dropper.Color.A;
            game.Run(Enumerable.Repeat<System.Action>(() => { }, 10).ToArray());

            // The corpse fades out and goes at its class's BodyRemoveTime.
            Assert.True(alpha < 255);
            Assert.DoesNotContain(dropper, level.Entities);

            // Only the weapon is dropped: the dropper still has its shield.
            Assert.True(dropper.HasShield);
            Assert.Equal(CharacterState.DEAD, keeper.State);
            // The dropped sword keeps the dead character as its Owner, which is how it is told
            // apart from the keeper's.
            Assert.Single(level.GameObjectsList, g => g.Classfile == @"Weapons\test-sword" && g.Owner == dropper);
            // The keeper drops nothing at all, not even loot, since it had no attacker set.
            Assert.DoesNotContain(level.GameObjectsList, g => g.Owner == keeper);
            // Killed by the player, the dropper also drops from its class's spawn type.
            Assert.Single(level.GameObjectsList, g => g.Classfile == @"Consumables\PotionHealth" && g.Owner == dropper);
        }

        [Fact]
        public void ACharacterWithNothingInItsOffHandDropsItsWeaponWhereItDies()
        {
            TestGame.NewDataFolder();
            Classes.CharacterClasses["test-guard"] = new CharacterClass { Health = 10, WeaponDrop = true };
            // The guard holds a weapon and nothing else, with no shield in its off hand.
            Classes.GameObjectClasses[@"Weapons\test-sword"] = new GameObjectClass { Classfile = @"Weapons\test-sword", Width = 1, Height = 1 };
            LevelTests.WriteLevel("test-guard", LevelTests.Hero(0), new Character { Tag = "guard", Classname = "test-guard", Height = 2, Position = new Vector2(10, 0) });
            TestGame game = TestGame.Shared;
            QuasatiaGame level = LevelTests.StartLevel(game, "test-guard", null);
            Character guard = null;

            game.Run(() =>
            {
                guard = (Character)level.EntityByTagOrID("guard");
                InventoryFunc.AddItem(guard, @"Weapons\test-sword");
                guard.Health = 0;
            }, () => { });

            Assert.Equal(CharacterState.DEAD, guard.State);
            // No other screen has been pushed over the level by the death.
            Assert.Same(level, game.ScreenManager._screens.Last());
            // The guard stood at (10, 0), so the sword lies at its death position.
            Assert.Equal(new Vector2(10, 0), level.GameObjectsList.Single(g => g.Owner == guard).Position);
        }

        [Fact]
        public void AThrownWeaponPassesItsThrowerSticksInWhatItHitsAndGoes()
        {
            TestGame.NewDataFolder();
            Classes.CharacterClasses["test-target"] = new CharacterClass { Health = 10 };
            // RemoveAfterThrown of 0.3 removes the spear within the 30 frames run below.
            Classes.GameObjectClasses[@"Weapons\test-spear"] = new GameObjectClass { Classfile = @"Weapons\test-spear", Width = 0.5f, Height = 0.5f, RemoveAfterThrown = 0.3 };
            LevelTests.WriteLevel("test-throw", LevelTests.Hero(0),
                new Character { Tag = "target", Classname = "test-target", Height = 2, Position = new Vector2(3, 0) });
            TestGame game = TestGame.Shared;
            QuasatiaGame level = LevelTests.StartLevel(game, "test-throw", null);
            GameObject spear = null;
            Character target = null;

            game.Run(() =>
            {
                target = (Character)level.EntityByTagOrID("target");
                InventoryFunc.AddItem(level.Player, @"Weapons\test-spear");
                // The spear is thrown from the player at x = 0 toward the target at x = 3 and is
                // then found by its classfile.
                level.Throw(level.Player, target.Position);
                spear = level.GameObjectsList.Find(g => g.Classfile == @"Weapons\test-spear");
            });
            Physics.Dynamics.Joints.WeldJoint stuck = null;
            // The ?? keeps the first non-null weld joint, since the joint is gone from the world
            // by the time the spear is removed.
            game.Run(Enumerable.Repeat<System.Action>(() => { stuck = stuck ?? spear.WeldJoint; }, 30).ToArray());

            // Throwing takes the spear out of the player's hand.
            Assert.Null(level.Player.MainInventory.CurrentItem);
            Assert.NotNull(stuck);
            Assert.Same(target.Body, stuck.BodyB);
            // The hit list holds only the target, so the thrower the spear passed is not in it.
            Assert.Equal(new[] { target }, spear.Projectile_HitList);
            Assert.DoesNotContain(spear, level.Entities);
            // Removing the spear also removes its weld joint from the physics world.
            Assert.DoesNotContain(stuck, level.World.JointList);
        }

        [Fact]
        public void ATriggerUnderTheAchievementPrefixStillTakesItsQuestItem()
        {
            TestGame.NewDataFolder();
            // The class removes the item on the trigger "remove-sheaf"; the test fires it under
            // the "achi-" prefix.
            Classes.GameObjectClasses[@"Keys\test-sheaf"] = new GameObjectClass { Classfile = @"Keys\test-sheaf", RemoveFromInventoryOnTrigger = "remove-sheaf" };
            LevelTests.WriteLevel("test-quest", LevelTests.Hero(0));
            TestGame game = TestGame.Shared;
            QuasatiaGame level = LevelTests.StartLevel(game, "test-quest", null);

            game.Run(() =>
            {
                InventoryFunc.AddItem(level.Player, @"Keys\test-sheaf");
                level.AddLevelTrigger("achi-remove-sheaf");
            });

            // The whole inventory slot for the item is gone, not just its count lowered.
            Assert.False(level.Player.MainInventory.InventorySlotsDictionary.ContainsKey(@"Keys\test-sheaf"));
        }

        /// <summary>
        /// Needs no level or data folder: it only sorts with the price comparison.
        /// </summary>
        [Fact]
        public void AShopListsItsItemsCheapestFirst()
        {
            Classes.GameObjectClasses["test-dear"] = new GameObjectClass { Price = 90 };
            Classes.GameObjectClasses["test-cheap"] = new GameObjectClass { Price = 5 };
            Classes.GameObjectClasses["test-middle"] = new GameObjectClass { Price = 40 };
            List<ItemBuy> buys = new[] { "test-dear", "test-cheap", "test-middle" }.Select(c => new ItemBuy { Classfile = c }).ToList();

            // With prices 90, 5 and 40, an ascending sort gives 5, 40, 90.
            buys.Sort(InventoryFunc.SortItemBuyByPrice);

            Assert.Equal(new[] { "test-cheap", "test-middle", "test-dear" }, buys.Select(b => b.Classfile));
        }

        [Fact]
        public void APurchaseWithoutEnoughCoinsIsRefused()
        {
            TestGame.NewDataFolder();
            Classes.GameObjectClasses[@"Consumables\test-nectar"] = new GameObjectClass { Classfile = @"Consumables\test-nectar", Price = 10 };
            LevelTests.WriteLevel("test-shop", LevelTests.Hero(0));
            TestGame game = TestGame.Shared;
            QuasatiaGame level = LevelTests.StartLevel(game, "test-shop", null);
            ItemBuy nectar = new ItemBuy { Classfile = @"Consumables\test-nectar", Amount = 1 };
            // The results start as the opposite of what is expected, so an action that never ran
            // fails the asserts.
            bool poor = true, rich = false;

            game.Run(() =>
            {
                level.Player.Coins = 5;
                // Five coins are short of the price of 10, so the first purchase is refused.
                poor = level.BuyItem(nectar);
                level.Player.Coins = 25;
                rich = level.BuyItem(nectar);
            });

            Assert.False(poor);
            Assert.True(rich);
            // 25 coins less the price of 10 leaves 15; a single item shows the refused purchase
            // added nothing.
            Assert.Equal(15, level.Player.Coins);
            Assert.Single(level.Player.MainInventory.InventorySlotsDictionary[@"Consumables\test-nectar"].Items);
        }
    }
}
