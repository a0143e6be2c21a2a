/*
 * Drives the dialogue previewer through small conversations and checks its state machine: which
 * line plays, when the hub's wheel shows and what it offers, how a key or click picks a branch,
 * and when playback stops. Each test builds a Dialogue, either from the sample file or from helper
 * calls, and starts a player. It then advances the player by simulated seconds, sometimes with
 * keys held, and asserts on the branch player, the hub player and the wheel between runs. One
 * DialogInputState is reused across those runs, so a keyless run is what releases a key between
 * two presses.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DialoguePipeline;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Intermediate;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static DialogueSystem.Tests.Preview;

namespace DialogueSystem.Tests
{
    public class DialoguePlayerTests
    {
        [Fact]
        public void PreviewerPlaysTheSampleUpToItsChoices()
        {
            Dialogue d;
            using (XmlReader reader = XmlReader.Create("Samples/sample.xml"))
                d = IntermediateSerializer.Deserialize<Dialogue>(reader, null);
            var player = Start(d, "Samples/sample.xml", "sample-L2");
            var input = new DialogInputState();

            // Half a second into L1 its subtitle is only partly revealed, so Amount lies strictly
            // between none and the whole text.
            Run(player, input, 0.5);
            SpeechLine first = player.branchPlayer.playingSpeechLine;
            Assert.Equal("L1", first.SpeechLineID);
            Assert.InRange(first.Amount, 1, first.Subtitle.Length - 1);

            // The second line's cue is the file's name joined to the line ID with a dash, the name
            // that was handed to Start.
            Run(player, input, 3);
            Assert.Equal("sample-L2", player.branchPlayer.playingSpeechLine.SoundSource);

            // Once the branch ends, the player is in the hub, but the wheel stays hidden for a
            // pause before the choices appear.
            Run(player, input, 3);
            Assert.Equal(DialoguePlayer.DialogueState.Hub, player.currentState);
            Assert.False(player.hubPlayer.dialogueWheel.Visible);
            Run(player, input, 1.1);
            // The wheel lists the hub's branches in the sample's order.
            Assert.Equal(new[] { "Journey", "Forge", "Leave" }, player.hubPlayer.dialogueWheel.entries.Select(e => e.BranchID));
            // A default GameTime is enough to check that drawing the shown wheel does not throw.
            player.Draw(new GameTime());
        }

        [Fact]
        public void ChosenBranchPlaysAndABranchWithNoHubStops()
        {
            Dialogue d = Talk();
            Branch(d, "Start", "Hub", "", "S1");
            Branch(d, "A", "", "Ask A", "A1");
            Branch(d, "B", "", "Ask B", "B1");
            Hub(d, "Hub", "A", "B");
            var player = Start(d);
            var input = new DialogInputState();

            // 2.3 seconds covers S1 and the hub's pause, so the wheel is up before the key is
            // pressed.
            Run(player, input, 2.3);
            Assert.True(player.hubPlayer.dialogueWheel.Visible);
            // D2 picks the wheel's second entry, B; the keyless run after it lets the chosen
            // branch start.
            Run(player, input, 0.1, Keys.D2);
            Run(player, input, 0.1);
            Assert.Equal(DialoguePlayer.DialogueState.PlayingBranch, player.currentState);
            Assert.Equal("B1", player.branchPlayer.playingSpeechLine.SpeechLineID);
            Assert.Contains("B", player.UsedBranches);

            // B's empty NextHubID sends the player to Stopped after B1 instead of back to a hub.
            Run(player, input, 1.1);
            Assert.Equal(DialoguePlayer.DialogueState.Stopped, player.currentState);
        }

        [Fact]
        public void HubOfOneBranchWithoutPreviewTextChoosesIt()
        {
            Dialogue d = Talk();
            Branch(d, "Start", "Hub", "", "S1");
            Branch(d, "Next", "", "", "N1");
            Hub(d, "Hub", "Next");
            var player = Start(d);
            var input = new DialogInputState();

            // A single branch with no preview text gives nothing to show, so the hub takes it
            // itself and waits in WaitingForNext.
            Run(player, input, 1.1);
            Assert.Equal(HubPlayer.HubPlayerState.WaitingForNext, player.hubPlayer.State);
            Assert.Equal("Next", player.hubPlayer.ChosenBranch);
            Run(player, input, 1.2);
            Assert.False(player.hubPlayer.dialogueWheel.Visible);
            Assert.Equal("N1", player.branchPlayer.playingSpeechLine.SpeechLineID);
        }

        [Fact]
        public void UsedAndInvalidBranchesAreLeftOffTheWheel()
        {
            Dialogue d = Talk();
            Branch(d, "Start", "", "", "S1");
            foreach (string id in new[] { "A", "B", "C" })
                Branch(d, id, "", "Ask " + id, id + "1");
            Hub(d, "Hub", "A", "B", "C");
            var player = Start(d);
            // Two filters apply together: CheckValidBranch drops B and UsedBranches drops A, so of
            // A, B and C only C is left.
            player.CheckValidBranch = id => id != "B";
            player.UsedBranches.Add("A");

            // The hub is played directly, skipping the Start branch, so only the filtering is
            // tested.
            player.hubPlayer.Play(d, "Hub");

            Assert.Equal("C", player.hubPlayer.dialogueWheel.entries.Single().BranchID);
        }

        [Fact]
        public void SecondSkipPressRunsTheCommandsOfTheRemainingLines()
        {
            Dialogue d = Talk();
            Branch(d, "Start", "", "", "L1", "L2", "L3");
            var player = Start(d);
            var commands = new List<string>();
            player.ExecCommand = c => commands.Add(c);
            var input = new DialogInputState();

            // Every line's command reaches ExecCommand. This run lets L1 begin, so the Space that
            // follows is a fresh key-down.
            Run(player, input, 0.1);
            Run(player, input, 0.1, Keys.Space);
            Assert.True(player.DrawFaded);
            Assert.Equal(new[] { "run L1" }, commands);
            // A keyless run releases Space. Held instead, the next run would count as the same
            // press, as HeldKeyCountsAsOnePress shows.
            Run(player, input, 0.1);
            Run(player, input, 0.1, Keys.Space);

            // L1's command ran when L1 started, and runs no second time.
            Assert.Equal(new[] { "run L1", "run L2", "run L3" }, commands);
            Assert.Equal(DialoguePlayer.DialogueState.Stopped, player.currentState);
        }

        [Fact]
        public void CueNamesAreFoundByFileIdThenFileUnderscoreIdThenLowerCase()
        {
            Dialogue d = Talk();
            Branch(d, "Start", "", "", "L1", "L2", "L3", "L4");
            // Each line is reachable under one name only. L1 uses the dash form, L2 the underscore
            // form, and L3 the file name lower-cased with the dash form. L4 is back to the dash
            // form, which checks that the lower-casing does not carry over.
            var player = Start(d, "conversations/Hephaestus.xml", "Hephaestus-L1", "Hephaestus_L2", "hephaestus-L3", "Hephaestus-L4");
            var input = new DialogInputState();

            Run(player, input, 0.1);
            // Three skips move through L2, L3 and L4, so every line has its cue looked up.
            player.branchPlayer.SkipLine();
            player.branchPlayer.SkipLine();
            player.branchPlayer.SkipLine();

            // A lower-cased find is for its own line: the next is looked up as given again.
            Assert.Equal(new[] { "Hephaestus-L1", "Hephaestus_L2", "hephaestus-L3", "Hephaestus-L4" }, d.SpeechLines.Values.Select(l => l.SoundSource));
        }

        [Fact]
        public void HeldKeyCountsAsOnePress()
        {
            Dialogue d = Talk();
            Branch(d, "Start", "", "", "L1", "L2");
            var player = Start(d);
            var input = new DialogInputState();

            Run(player, input, 0.1);
            // Space held across half a second of updates is one press: L1 fades but stays the
            // playing line.
            Run(player, input, 0.5, Keys.Space);

            Assert.True(player.DrawFaded);
            Assert.Equal("L1", player.branchPlayer.playingSpeechLine.SpeechLineID);
        }

        [Fact]
        public void ClickOnTheLastRowOfASixChoiceHubPicksIt()
        {
            Dialogue d = Talk();
            Branch(d, "Start", "", "", "S1");
            foreach (string id in new[] { "A", "B", "C", "D", "E", "F" })
                Branch(d, id, "", "Ask " + id, id + "1");
            Hub(d, "Hub", "A", "B", "C", "D", "E", "F");
            var player = Start(d);
            // A font of rows 40 px apart, as a game may give.
            player.font = new ContentManager(Preview.Game.Services, "Dialog").Load<SpriteFont>("dialogueFont");
            // With a 40-pixel line spacing the rows are spread far enough apart that a click on
            // the last row falls outside rows placed by the default spacing.
            player.font.LineSpacing = 40;
            player.hubPlayer.Play(d, "Hub");
            var wheel = player.hubPlayer.dialogueWheel;
            wheel.Show();

            // The pointer on the middle of row 6 as Draw places it.
            Vector2 row = wheel.Center + new Vector2(0, player.font.MeasureString("Ask F").Y * 5);
            var input = new DialogInputState();
            // The left button is down on that point; one HandleInput call reads the click.
            input._currentMouseState = new MouseState((int)row.X, (int)row.Y, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
            wheel.HandleInput(input);

            Assert.Equal("F", wheel.ChosenBranchID);
        }
    }
}
