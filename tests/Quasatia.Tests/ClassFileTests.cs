/*
 * Loads game class files inside the shared running test game and checks the static Classes
 * registry they fill. A file is stored under the backslash path it was loaded by. A class takes
 * its values from its base file while keeping its own path. Loaded armor reaches the list that the
 * game's dialog code builds. Every load runs inside game.Run, and the assertions read the registry
 * after it returns.
 */
using System.Collections.Generic;
using Quasatia.Play;
using Xunit;

namespace Quasatia.Tests
{
    /// <summary>
    /// The xUnit collection keeps these tests from running in parallel with others that share the
    /// one TestGame and the static Classes registry.
    /// </summary>
    [Collection("Game")]
    public class ClassFileTests
    {
        [Fact]
        public void ClassFilesAreLoadedByTheirBackslashNames()
        {
            TestGame game = TestGame.Shared;
            game.Run(() =>
            {
                game.ScreenManager.LoadClasses.LoadCharacterFile(@"zeus\guard-flying-end");
                game.ScreenManager.LoadClasses.LoadGameObjectClassFile(@"Shields\Aspis");
            });

            // The key is exactly the path passed to the loader, backslash included, and Health is
            // read from the file.
            Assert.Equal(40, Classes.CharacterClasses[@"zeus\guard-flying-end"].Health);
            GameObjectClass aspis = Classes.GameObjectClasses[@"Shields\Aspis"];
            Assert.Equal(ShieldSize.MEDIUM, aspis.ShieldSize);
            Assert.Equal(@"Shields\Aspis", aspis.Classfile);
            Assert.Equal("Aspis", aspis.Classname);
        }

        [Fact]
        public void AClassStartsFromItsBaseFile()
        {
            TestGame game = TestGame.Shared;
            game.Run(() => game.ScreenManager.LoadClasses.LoadGameObjectClassFile(@"Weapons\thunderbolt-pickup"));

            GameObjectClass pickup = Classes.GameObjectClasses[@"Weapons\thunderbolt-pickup"];
            // The display name comes from the base file, while Classfile still names the pickup's
            // own file.
            Assert.Equal("Thunderbolt", pickup.Displayname);
            Assert.True(pickup.PickupBaseFile);
            Assert.Equal(@"Weapons\thunderbolt-pickup", pickup.Classfile);
        }

        [Fact]
        public void LoadedArmorIsOfferedByGetArmorList()
        {
            TestGame game = TestGame.Shared;
            List<string> armors = null;
            game.Run(() =>
            {
                game.ScreenManager.LoadClasses.LoadArmorClasses();
                QuasatiaGame engine = new QuasatiaGame("test", false);
                engine.Player = new Character();
                engine.Player.ArmorInventory = new Inventory();
                engine.Player.ArmorInventory.InventorySlots = new List<InventorySlot>();
                // AIDialog is internal to the game.
                armors = (List<string>)typeof(QuasatiaGame).Assembly.GetType("Quasatia.Play.AIDialog")
                    .GetMethod("GetArmorList").Invoke(null, new object[] { engine, null });
            });

            Assert.Contains(@"Armor\bronze-helmet", armors);
            Assert.Contains(@"Armor\bronze-cuirass", armors);
        }
    }
}
