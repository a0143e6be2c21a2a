using Quasatia;
using Quasatia.Play;
using Xunit;

namespace Quasatia.Tests
{
    [Collection("Game")]
    public class RuleTests
    {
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
            Assert.True(FriendlyFire(QuasatiaType.ONLINE, GamemodeOnline.Team_Deathmatch, "Red", "Red", 0, 1));
            Assert.False(FriendlyFire(QuasatiaType.ONLINE, GamemodeOnline.DeathMatch, "Red", "Red", 0, 0));
            Assert.True(FriendlyFire(QuasatiaType.OFFLINE, GamemodeOnline.Team_Deathmatch, "Red", "Blue", 2, 2));
            Assert.False(FriendlyFire(QuasatiaType.OFFLINE, GamemodeOnline.Team_Deathmatch, "Red", "Red", 1, 2));
        }
    }
}
