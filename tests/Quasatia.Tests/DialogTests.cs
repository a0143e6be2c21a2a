using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Quasatia;
using Quasatia.Play;
using Xunit;

namespace Quasatia.Tests
{
    [Collection("Game")]
    public class DialogTests
    {
        [Fact]
        public void TalkingToACharacterPlaysItsConversation()
        {
            TestGame.NewDataFolder();
            Classes.CharacterClasses["test-talker"] = new CharacterClass
            {
                Health = 10,
                DialogType = new DialogType { Dialog = "conversations/zeus/zeus-level", StartingBranch = "2", OtherCharacterIDs = new List<string>() },
            };
            Character talker = new Character { Classname = "test-talker", Height = 2, Position = new Vector2(2, 0) };
            LevelTests.WriteLevel("test-talk", LevelTests.Hero(0), talker);
            TestGame game = TestGame.Shared;
            QuasatiaGame level = LevelTests.StartLevel(game, "test-talk", null);
            Character npc = null;

            game.Run(() =>
            {
                npc = (Character)level.Entities.Find(e => e != level.Player && e is Character);
                game.ScreenManager.Input.CurrentKeyboardState = new KeyboardState(Keys.E);
                level.UpdatePlayerControls();
                level.UpdateFocus();
                // DrawInteract names the interaction while drawing the cursor.
                level.Player.InteractType = InteractType.TALK;
                level.Interact();
            }, () => { }, () => { });

            Assert.Same(npc, level.Player.FocusEntity);
            Assert.True(npc.InDialog && level.Player.InDialog);
            Assert.Equal("L2", npc.dialogueplayer.branchPlayer.playingSpeechLine.SpeechLineID);
        }
    }
}
