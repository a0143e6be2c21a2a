using DialogueSystem;
using Quasatia.Play;
using Xunit;

namespace Quasatia.Tests
{
    [Collection("Game")]
    public class ZeusTests
    {
        [Fact]
        public void ZeusHubLoadsItsConversationAndZeusTalk1PlaysBranch1()
        {
            TestGame.NewDataFolder();
            LevelTests.WriteLevel("Zeus-hub", LevelTests.Hero(0));
            TestGame game = TestGame.Shared;
            QuasatiaGame level = LevelTests.StartLevel(game, "Zeus-hub", null);
            Zeus zeus = Assert.IsType<Zeus>(level.CurrentLevelScript);

            game.Run(() => level.AddLevelTrigger("ZeusTalk1"), () => { });

            BranchPlayer branch = zeus.dialogplayer.branchPlayer;
            Assert.Equal(DialoguePlayer.DialogueState.PlayingBranch, zeus.dialogplayer.currentState);
            Assert.Equal("L1", branch.playingSpeechLine.SpeechLineID);
            Assert.Equal("zeus-level-L1", branch.playingSpeechLine.SoundSource);
            Assert.True(branch.currentSound.IsPlaying);
        }
    }
}
