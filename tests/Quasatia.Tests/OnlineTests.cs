/*
 * Drives the shared test game through its menus to host a level with two spawn points on a free
 * loopback port, then starts second games with the connect switch that join it, and checks what
 * each side sees. Host prepares a fresh data folder, a spawn-point class and the level. Inside one
 * Run it walks Main menu, Online and Host, and returns the single game screen. The tests then
 * alternate Run calls on host and client; the empty actions only give the games further steps, so
 * messages can cross before the assertions. The static class table and the shared game carry over
 * between tests in the collection.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Quasatia.Play;
using Xunit;

namespace Quasatia.Tests
{
    [Collection("Game")]
    public class OnlineTests
    {
        /// <summary>
        /// True only when some console line equals the text exactly, so a line with extra words
        /// does not count.
        /// </summary>
        private static bool Shows(QuasatiaGame game, string text)
        {
            return game.ConsoleTexts.Any(t => t.Text == text);
        }

        /// <summary>
        /// The shared game hosts a level with two spawn points from the Online menu, and gives its
        /// game screen.
        /// </summary>
        private static QuasatiaGame Host()
        {
            TestGame.NewDataFolder();
            // Registers the class in the static table, where it stays for later tests; its
            // SPAWNPOINT type makes the two objects written next the level's spawn points, 80
            // units apart.
            Classes.GameObjectClasses["test-spawn"] = new GameObjectClass { Type = GameObjectType.SPAWNPOINT };
            LevelTests.WriteLevel("net-test", new GameObject { Classfile = "test-spawn", Position = new Vector2(-40, 0) },
                new GameObject { Classfile = "test-spawn", Position = new Vector2(40, 0) });
            TestGame host = TestGame.Shared;
            QuasatiaGame server = null;
            host.Run(() =>
            {
                host.Game.MainMenu();
                host.MainMenu.SelectEntry(TestGame.Entry(host.MainMenu, "Online"));
                // Selecting Online pushes its menu, so that menu is the last screen.
                MenuScreen online = (MenuScreen)host.ScreenManager._screens.Last();
                host.ScreenManager.GameConfig.OnlineLevel = "net-test";
                // A free port of this machine; Host saves it with the settings the client reads.
                System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                // Binding port 0 lets the system choose a free port; the listener is stopped right
                // after, so the host can bind the same number.
                probe.Start();
                host.ScreenManager.GameConfig.Port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                online.SelectEntry(TestGame.Entry(online, "Host"));
                // Single fails the test unless hosting left exactly one game screen.
                server = host.ScreenManager._screens.OfType<QuasatiaGame>().Single();
            });
            return server;
        }

        [Fact]
        public void AClientJoinsAHostWithBotsAndHearsOfARemovedBot()
        {
            TestGame host = TestGame.Shared;
            QuasatiaGame server = Host();
            Assert.Equal("Quasatia - Server", host.Game.Window.Title);
            Assert.Equal(2, server.BotPlayers.Count);
            Assert.Equal("DMPlayer", server.Player.Classname);
            Assert.Equal("Player", server.Player.Name);
            Assert.Equal(host.ScreenManager.GameConfig.TeamColor, server.Player.CharacterColorName);
            // The two bots need distinct names, since later steps find characters on the client by
            // name.
            Assert.NotEqual(server.BotPlayers[0].Name, server.BotPlayers[1].Name);
            Assert.EndsWith("-Bot", server.BotPlayers[0].Name);

            // A second game started with the connect switch and the loopback address, so it joins
            // the host on the port saved by Host.
            TestGame joining = new TestGame("+connect", "127.0.0.1");
            joining.Run();
            QuasatiaGame client = joining.ScreenManager._screens.OfType<QuasatiaGame>().Single();
            Assert.Equal("Quasatia - Client", joining.Game.Window.Title);

            // The client gets the level and the host's characters, and its controls move its own
            // on the host.
            host.Run(() => { });
            // The first step presses right on the client; the second gives it time to send the
            // input.
            joining.Run(() => client.Player.Controls.right = true, () => { });
            Character mine = server.NetPlayers.Single();
            // The host-side x of the client's character before the host runs on the input; it must
            // grow once the host applies it.
            float x = mine.Position.X;
            host.Run(() => { }, () => { });
            Assert.Equal("net-test", client.Levelname);
            Assert.Equal(server.FragLimit, client.FragLimit);
            // Both sides must list the same character names in the same order.
            Assert.Equal(server.CharacterList.Select(c => c.Name), client.CharacterList.Select(c => c.Name));
            Assert.Equal("Player", client.Player.Name);
            Assert.True(mine.Position.X > x);

            // The host removes a bot from its menu over the game.
            Character bot = server.BotPlayers[1];
            host.Run(() => { }, () =>
            {
                server.IngameMenu();
                MenuScreen menu = (MenuScreen)host.ScreenManager._screens.Last();
                menu.SelectEntry(TestGame.Entry(menu, "Remove Bot"));
            });
            // One client step to receive the removal.
            joining.Run(() => { });

            Assert.True(Shows(server, "Player joined game"));
            Assert.True(Shows(server, bot.Name + " removed from game"));
            Assert.True(Shows(client, bot.Name + " removed from game"));
            Assert.DoesNotContain(client.CharacterList, c => c.Name == bot.Name);
            Assert.Equal(1, server.BotPlayers.Count);

            // The host's player kills a bot: the client hears of it and sees the frag; the host
            // brings the bot back.
            Character left = server.BotPlayers[0];
            host.Run(() =>
            {
                // Setting the attacker credits the kill to the host's player; health 0 makes the
                // bot die on the update.
                left.LastAttacker = server.Player;
                left.Health = 0;
            }, () => server.Time += Engine.RespawnDelay, () => { });
            joining.Run(() => { });
            Assert.True(Shows(client, "Player killed " + left.Name));
            // The client has two characters named Player, its own and the host's; !c.Player picks
            // the host's, whose score counts the frag.
            Assert.Equal(1, client.CharacterList.Single(c => c.Name == "Player" && !c.Player).Score);
            Assert.Equal(1, client.CharacterList.Single(c => c.Name == left.Name).Deaths);
            Assert.Equal(1, left.RespawnCount);
            Assert.Equal(left.MaxHealth, left.Health);

            // The time limit's end shows the scoreboard. The online HUD drew without a crash
            // notice, which would have replaced the screens.
            host.Run(() =>
            {
                // A MapTime of 60 against a time limit of 1 ends the match on the next update,
                // which both EndedGame flags confirm.
                server.TimeLimit = 1;
                server.MapTime = 60;
            }, () => { }, () => { });
            joining.Run(() => { });
            Assert.True(server.EndedGame && client.EndedGame);
            Assert.Contains(server, host.ScreenManager._screens);
        }

        [Fact]
        public void AClientPicksUpAndThrowsThroughItsHost()
        {
            // A spear class and a pickup class whose PickupItem names it; both stay in the static
            // table.
            Classes.GameObjectClasses[@"Weapons\test-spear"] = new GameObjectClass { Classfile = @"Weapons\test-spear", Width = 0.5f, Height = 0.5f };
            Classes.GameObjectClasses[@"Weapons\test-spear-pickup"] = new GameObjectClass { PickupItem = @"Weapons\test-spear", Width = 0.5f, Height = 0.5f };
            QuasatiaGame server = Host();
            TestGame joining = new TestGame("+connect", "127.0.0.1");
            joining.Run();
            QuasatiaGame client = joining.ScreenManager._screens.OfType<QuasatiaGame>().Single();
            Character mine = null;
            TestGame.Shared.Run(() =>
            {
                mine = server.NetPlayers.Single();
                // Away from the spawn points, where the others stand.
                mine.Position = Vector2.Zero;
                // The pickup lies one unit right of the client's character, close enough for
                // interact to reach it.
                server.SpawnObject(@"Weapons\test-spear-pickup", new Vector2(1, 0), false);
            }, () => { });

            // The client sees the host's new object, and presses E by it: the host picks it up.
            joining.Run(() => { }, () => client.Player.Controls.interact = true, () => { });
            Assert.Single(client.GameObjectsList, g => g.Classfile == @"Weapons\test-spear-pickup");
            // The host performs the pickup, then the client learns that the pickup is gone and the
            // spear is in its hand.
            TestGame.Shared.Run(() => { });
            joining.Run(() => { });
            Assert.Equal(@"Weapons\test-spear", mine.MainInventory.CurrentInvItem.Classfile);
            Assert.DoesNotContain(server.GameObjectsList, g => g.Classfile == @"Weapons\test-spear-pickup");
            Assert.DoesNotContain(client.GameObjectsList, g => g.Classfile == @"Weapons\test-spear-pickup");
            Assert.Equal(@"Weapons\test-spear", client.Player.MainInventory.CurrentInvItem.Classfile);

            // The client presses Throw aiming straight up from its character: the host throws,
            // and the client sees its spear fly.
            joining.Run(() =>
            {
                client.Player.Controls.throwkey = true;
                // Only CursorY is set; the host-side check below expects a throw of exactly (0,
                // -ThrowSpeed), straight up.
                client.Player.Controls.CursorY = -10;
            }, () => { });
            TestGame.Shared.Run(() => { });
            joining.Run(() => { });

            GameObject spear = server.GameObjectsList.Single(g => g.Classfile == @"Weapons\test-spear");
            // On the host the spear's owner is the client's character.
            Assert.Same(mine, spear.Owner);
            Assert.Equal(new Vector2(0, -Engine.ThrowSpeed), spear.Body.LinearVelocity);
            GameObject seen = client.GameObjectsList.Single(g => g.Classfile == @"Weapons\test-spear");
            // On the client the same spear belongs to the client's own player, and only its upward
            // direction is checked, not its speed.
            Assert.Same(client.Player, seen.Owner);
            Assert.True(seen.Body.LinearVelocity.Y < 0);
            // Throwing leaves the client's hand empty.
            Assert.Null(client.Player.MainInventory.CurrentItem);
        }

        [Fact]
        public void AWeaponThatKillsLiesOnAClientWhereItStuckOnTheHost()
        {
            // MaxDamage 1000 makes one hit fatal.
            Classes.GameObjectClasses[@"Weapons\test-spear"] = new GameObjectClass { Classfile = @"Weapons\test-spear", Width = 0.5f, Height = 0.5f, MaxDamage = 1000 };
            QuasatiaGame server = Host();
            TestGame joining = new TestGame("+connect", "127.0.0.1");
            joining.Run();
            QuasatiaGame client = joining.ScreenManager._screens.OfType<QuasatiaGame>().Single();
            // A bot of another colour, so the hit is not spared as a team mate's.
            Character bot = server.BotPlayers.First(b => b.CharacterColorName != server.Player.CharacterColorName);
            GameObject spear = null;

            // The host's player throws at a bot beside it, and the spear kills it before the client
            // hears of the throw: the client's copy of the bot is dead before its spear gets there.
            TestGame.Shared.Run(() =>
            {
                // The client's character is moved 20 units down, out of the spear's way.
                server.NetPlayers.Single().Position = new Vector2(0, 20);
                server.Player.Position = Vector2.Zero;
                bot.Position = new Vector2(3, 0);
                InventoryFunc.AddItem(server.Player, @"Weapons\test-spear");
                // The player now holds the spear and throws it at the bot 3 units to its right.
                server.Throw(server.Player, bot.Position);
                spear = server.GameObjectsList.Single(g => g.Classfile == @"Weapons\test-spear");
            });
            // Ten host steps let the spear hit and stick; twenty client steps let the client catch
            // up.
            TestGame.Shared.Run(Enumerable.Repeat<System.Action>(() => { }, 10).ToArray());
            joining.Run(Enumerable.Repeat<System.Action>(() => { }, 20).ToArray());

            Assert.Equal(CharacterState.DEAD, bot.State);
            GameObject seen = client.GameObjectsList.Single(g => g.Classfile == @"Weapons\test-spear");
            // The client's spear must lie within 1 unit of where it stuck on the host, even though
            // the client's bot was already dead.
            Assert.True(Vector2.Distance(spear.Position, seen.Position) < 1);
        }

        [Fact]
        public void QuitThenHostAgainHosts()
        {
            TestGame host = TestGame.Shared;
            QuasatiaGame first = Host();
            host.Run(() =>
            {
                first.IngameMenu();
                MenuScreen menu = (MenuScreen)host.ScreenManager._screens.Last();
                // Quit leaves the game for the main menu, where Online and Host are chosen again
                // in the same step.
                menu.SelectEntry(TestGame.Entry(menu, "Quit"));
                host.MainMenu.SelectEntry(TestGame.Entry(host.MainMenu, "Online"));
                MenuScreen online = (MenuScreen)host.ScreenManager._screens.Last();
                online.SelectEntry(TestGame.Entry(online, "Host"));
            });

            // Hosting again must make a new game screen, not keep the first one.
            Assert.NotSame(first, host.ScreenManager._screens.OfType<QuasatiaGame>().Single());
        }
    }
}
