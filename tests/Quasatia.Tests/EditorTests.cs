/*
 * Drives the editor's layers window with simulated keyboard and mouse input. It opens the editor
 * with F2 while console access is allowed, and ticks option check boxes by moving the cursor onto
 * them with a fresh left press. It then checks that the editor's hidden layers, lighting, screen
 * effects and camera parallax follow those ticks. A second opening must show the layer hidden by
 * the first.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Nuclex.UserInterface.Controls.Desktop;
using Quasatia.Play;
using Xunit;

namespace Quasatia.Tests
{
    /// <summary>
    /// Tests in the "Game" collection never run in parallel in xUnit, which matters because they
    /// all share TestGame.Shared and its screen manager.
    /// </summary>
    [Collection("Game")]
    public class EditorTests
    {
        /// <summary>
        /// A left click at the middle of the option's check box.
        /// </summary>
        private static void Click(TestGame game, Editor editor, string option)
        {
            // Single throws if no option, or more than one, carries this text, so a renamed or
            // duplicated option fails the test here.
            OptionControl control = editor.Layers.Children.Single(o => o.Text == option);
            // Area turns the layers window into a screen rectangle for the current screen size;
            // the control's bounds are relative to it, so both offsets are added below.
            Rectangle window = editor.Layers.Area(game.ScreenManager.ScreenSize);
            Rectangle box = control.Bounds.ToRectangle(new Vector2(window.Width, window.Height));
            InputState input = game.ScreenManager.Input;
            input.Cursor = new Vector2(window.X + box.X + 6, window.Y + box.Y + 8);
            // An empty last state means no button was down the frame before, so the pressed state
            // below reads as a new click rather than a held button.
            input.LastMouseState = new MouseState();
            // Only the left button is pressed and the scroll wheel stays at 0.
            input.CurrentMouseState = new MouseState((int)input.Cursor.X, (int)input.Cursor.Y, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
            editor.HandleInput(input);
        }

        [Fact]
        public void TheLayersWindowShowsAndChangesTheEditorsState()
        {
            // Starts from a new data folder so settings and saves left by earlier tests are not
            // read.
            TestGame.NewDataFolder();
            LevelTests.WriteLevel("test-editor", LevelTests.Hero(0));
            TestGame game = TestGame.Shared;
            QuasatiaGame level = LevelTests.StartLevel(game, "test-editor", null);
            Editor editor = null;
            bool effectsBefore = false;

            // Simulates a fresh F2 press: F2 is down now and was up last frame. Console access is
            // turned on only around HandleInput and off again, so later tests see it off.
            System.Action openEditor = () =>
            {
                Start.AllowConsoleAccess = true;
                game.ScreenManager.Input.CurrentKeyboardState = new KeyboardState(Keys.F2);
                game.ScreenManager.Input.LastKeyboardState = new KeyboardState();
                level.HandleInput(game.ScreenManager.Input);
                Start.AllowConsoleAccess = false;
                // The editor is looked up again after each opening; Single fails unless exactly
                // one editor screen is on the stack.
                editor = game.ScreenManager._screens.OfType<Editor>().Single();
            };
            // The four actions run in order: open, check and untick Background then close with
            // Escape, open again, then check and toggle the remaining options.
            game.Run(openEditor, () =>
            {
                Assert.True(editor.Layers.Children.Single(o => o.Text == "Background").Selected);
                Assert.True(editor.Layers.Children.Single(o => o.Text == "Parallax").Selected);
                Click(game, editor, "Background");
                // Unticking Background leaves exactly that one layer flag set in HideLayers.
                Assert.Equal(Layer.BACKGROUND, editor.HideLayers);
                // Escape is pressed freshly in the same way, which closes the editor so the next
                // openEditor finds a single one.
                game.ScreenManager.Input.CurrentKeyboardState = new KeyboardState(Keys.Escape);
                game.ScreenManager.Input.LastKeyboardState = new KeyboardState();
                editor.HandleInput(game.ScreenManager.Input);
            }, openEditor, () =>
            {
                // Opened again, the window shows the hidden layer unchecked.
                Assert.False(editor.Layers.Children.Single(o => o.Text == "Background").Selected);
                // The visibility is recorded before PostProcessing is toggled, because the test
                // only checks that it flipped.
                effectsBefore = game.ScreenManager.ScreenEffects.Visible;
                Click(game, editor, "Background");
                // Ticking Background again clears every hidden-layer flag.
                Assert.Equal((Layer)0, editor.HideLayers);
                Click(game, editor, "NoLighting");
                Click(game, editor, "PostProcessing");
                Click(game, editor, "Parallax");
            });

            Assert.True(editor.NoLighting);
            Assert.NotEqual(effectsBefore, game.ScreenManager.ScreenEffects.Visible);
            Assert.True(level.Camera.NoParallax);
            // The screen manager is shared across tests, so the effects visibility is put back as
            // it was.
            game.ScreenManager.ScreenEffects.Visible = effectsBefore;
        }
    }
}
