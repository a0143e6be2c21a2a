/*
 * Builds bare QuasatiaGame engines and characters without running the game, and checks single
 * rules: friendly fire, damage from a team mate's throw, spawn point choice, automatic team choice
 * and who counts as an attacker. Each test sets only the fields the rule reads, such as network
 * mode, game mode, spawn points and the character list. It then calls the rule directly and
 * compares the result with fixed numbers.
 */
using Quasatia.Play;
using Xunit;

namespace Quasatia.Tests
{
    [Collection("Game")]
    public class RuleTests
    {
        /// <summary>
        /// Asks CFunc.isFriendlyFire, found by reflection and invoked as a static method with no
        /// target, about two characters of the given colours and team numbers in one engine.
        /// </summary>
        private static bool FriendlyFire(QuasatiaType mode, GamemodeOnline gamemode, string colorA, string colorB, int teamA, int teamB)
        {
            QuasatiaGame engine = new QuasatiaGame("rules", false) { QuasatiaNetworkMode = mode, Gamemode = gamemode };
            Character a = new Character { Engine = engine, CharacterColorName = colorA, Team = teamA };
            Character b = new Character { Engine = engine, CharacterColorName = colorB, Team = teamB };
            return (bool)typeof(QuasatiaGame).Assembly.GetType("Quasatia.Play.CFunc").GetMethod("isFriendlyFire").Invoke(null, new object[] { a, b });
        }

        [Fact]
        public void FriendlyFireOnlineGoesByTeamColourInTeamModesAndOfflineByTeam()
        {
            // Online in a team mode the colours decide: same colour on different teams is friendly
            // fire, and in online deathmatch nothing is. Offline the team numbers decide:
            // different colours on team 2 is friendly fire, while the same colour on teams 1 and 2
            // is not.
            Assert.True(FriendlyFire(QuasatiaType.ONLINE, GamemodeOnline.Team_Deathmatch, "Red", "Red", 0, 1));
            Assert.False(FriendlyFire(QuasatiaType.ONLINE, GamemodeOnline.DeathMatch, "Red", "Red", 0, 0));
            Assert.True(FriendlyFire(QuasatiaType.OFFLINE, GamemodeOnline.Team_Deathmatch, "Red", "Blue", 2, 2));
            Assert.False(FriendlyFire(QuasatiaType.OFFLINE, GamemodeOnline.Team_Deathmatch, "Red", "Red", 1, 2));
        }

        /// <summary>
        /// The health left to a Red character of 100 in a team deathmatch, after a weapon of
        /// MaxDamage 50 that another Red player threw reaches it.
        /// </summary>
        private static float HealthAfterATeamMatesThrow(QuasatiaType mode)
        {
            QuasatiaGame engine = new QuasatiaGame("rules", false) { QuasatiaNetworkMode = mode, Gamemode = GamemodeOnline.Team_Deathmatch };
            Character thrower = new Character { Engine = engine, CharacterColorName = "Red" };
            // The mate needs a body with a fixture in the engine's world, and must be in the
            // character list, for the hit to reach it.
            Character mate = new Character { Engine = engine, CharacterColorName = "Red", Health = 100, Body = new Physics.Dynamics.Body(engine.World) };
            new Physics.Dynamics.Fixture(mate.Body, 1, 2);
            GameObject weapon = new GameObject { Owner = thrower, Class = new GameObjectClass { MaxDamage = 50 }, Body = new Physics.Dynamics.Body(engine.World) };
            new Physics.Dynamics.Fixture(weapon.Body, 1, 1);
            engine.CharacterList.Add(mate);
            engine.ProjectileHit(weapon);
            return mate.Health;
        }

        [Fact]
        public void OnlineInATeamModeAThrownWeaponSparesATeamMateButOfflineItHurts()
        {
            // Online the mate keeps all 100; offline it loses the full MaxDamage of 50, ending at
            // 50.
            Assert.Equal(100, HealthAfterATeamMatesThrow(QuasatiaType.ONLINE));
            Assert.Equal(50, HealthAfterATeamMatesThrow(QuasatiaType.OFFLINE));
        }

        /// <summary>
        /// A spawn point of the given type at x on the horizontal axis.
        /// </summary>
        private static GameObject SpawnPoint(GameObjectType type, float x)
        {
            return new GameObject { Class = new GameObjectClass { Type = type }, Position = new Microsoft.Xna.Framework.Vector2(x, 0) };
        }

        [Fact]
        public void EliminationSwapsTheSidesSpawnAreasEachRound()
        {
            QuasatiaGame engine = new QuasatiaGame("rules", false) { Gamemode = GamemodeOnline.Elimination };
            engine.Spawnpoints.Add(SpawnPoint(GameObjectType.SPAWNPOINT_RED, -100));
            engine.Spawnpoints.Add(SpawnPoint(GameObjectType.SPAWNPOINT_BLUE, 100));
            // A neutral point at 0, which both assertions rule out.
            engine.Spawnpoints.Add(SpawnPoint(GameObjectType.SPAWNPOINT, 0));

            // In the odd round Red spawns on the Blue side at x 100; in the even round it spawns
            // on its own side at -100.
            engine.Elimination_RoundNumber = 1;
            float oddRound = engine.SelectSpawnpoint("Red").X;
            engine.Elimination_RoundNumber = 2;
            float evenRound = engine.SelectSpawnpoint("Red").X;

            Assert.True(oddRound > 90);
            Assert.True(evenRound < -90);
        }

        [Fact]
        public void OutsideEliminationAColourIsOnlyTurnedAwayFromTheOtherTeamsSpawn()
        {
            QuasatiaGame engine = new QuasatiaGame("rules", false) { Gamemode = GamemodeOnline.DeathMatch };
            engine.Spawnpoints.Add(SpawnPoint(GameObjectType.SPAWNPOINT_RED, -100));
            engine.Spawnpoints.Add(SpawnPoint(GameObjectType.SPAWNPOINT_BLUE, 100));

            // Five calls, so a choice that differs between calls would still be caught; Blue must
            // always get its own point at 100, never Red's at -100.
            for (int i = 0; i < 5; i++)
                Assert.True(engine.SelectSpawnpoint("Blue").X > 90);
        }

        [Fact]
        public void InTeamModesASpawnNearAnEnemyIsTurnedAwayButOneNearATeammateOnlyAtFirst()
        {
            QuasatiaGame engine = new QuasatiaGame("rules", false) { Gamemode = GamemodeOnline.Team_Deathmatch };
            engine.Spawnpoints.Add(SpawnPoint(GameObjectType.SPAWNPOINT, 0));
            engine.Spawnpoints.Add(SpawnPoint(GameObjectType.SPAWNPOINT, 100));
            // A Blue character stands on the spawn at 0 and a Red one on the spawn at 100.
            engine.CharacterList.Add(new Character { CharacterColorName = "Blue", Position = new Microsoft.Xna.Framework.Vector2(0, 0) });
            engine.CharacterList.Add(new Character { CharacterColorName = "Red", Position = new Microsoft.Xna.Framework.Vector2(100, 0) });

            // Each colour is turned away from the point where the enemy stands and gets the one by
            // its team mate: Red gets 100, Blue gets 0.
            Assert.True(engine.SelectSpawnpoint("Red").X > 90);
            Assert.True(engine.SelectSpawnpoint("Blue").X < 10);
        }

        [Fact]
        public void AutoSelectTeamGivesATieToRed()
        {
            QuasatiaGame engine = new QuasatiaGame("rules", false);
            // With one Red and one Blue the tie goes to Red; a second Red makes Blue the smaller
            // side.
            engine.CharacterList.Add(new Character { CharacterColorName = "Red" });
            engine.CharacterList.Add(new Character { CharacterColorName = "Blue" });
            Assert.Equal("Red", engine.AutoSelectTeam());
            engine.CharacterList.Add(new Character { CharacterColorName = "Red" });
            Assert.Equal("Blue", engine.AutoSelectTeam());
        }

        [Fact]
        public void InLocalDeathmatchEveryOtherCharacterIsAnAttacker()
        {
            QuasatiaGame engine = new QuasatiaGame("rules", false) { LocalDMMode = true, StartedGame = true };
            Character one = new Character { Engine = engine, Class = new CharacterClass() };
            // Two is dead, yet in local deathmatch it still counts as an attacker.
            Character two = new Character { Engine = engine, Class = new CharacterClass(), State = CharacterState.DEAD };
            engine.CharacterList.Add(one);
            engine.CharacterList.Add(two);

            QuasatiaGame.GetAttackers(one);
            Assert.Contains(two, one.CombatAttackers);

            // Turning local deathmatch off on the same engine leaves one with no attackers.
            engine.LocalDMMode = false;
            QuasatiaGame.GetAttackers(one);
            Assert.Empty(one.CombatAttackers);
        }
    }
}
