/*
 * Runs a popup editor screen over the game that sends mouse input to its Layers window and draws
 * that window. LoadContent creates the window, so HandleInput and Draw rely on it having run
 * first. Escape exits before any mouse handling. A new left click records whether it landed on the
 * title bar and then passes the click on. While the button stays held after such a press, each
 * frame's mouse movement moves the window through Drag.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Quasatia.Edit;

namespace Quasatia
{
    /// <summary>
    /// The level editor's state, which its windows work on, shown over the running game; its one
    /// window is Layers. Escape closes it.
    /// </summary>
    public class Editor : GameScreen
    {
        public Layer HideLayers;
        public bool NoLighting;
        public bool OverlayLayer_Lightmap;
        public Camera2D Camera;
        public Layers Layers;
        /// <summary>
        /// True from a left press on the title bar until the button is released. It gates the Drag
        /// branch.
        /// </summary>
        private bool _dragging;

        public Editor(Engine Engine)
        {
            IsPopup = true;
            Camera = Engine.Camera;
        }

        public override void LoadContent()
        {
            Layers = new Layers(this);
        }

        public override void HandleInput(InputState input)
        {
            if (input.IsNewKeyPress(Keys.Escape))
            {
                ExitScreen();
                return;
            }
            Vector2 screen = ScreenManager.ScreenSize;
            if (input.IsNewLeftClick())
            {
                // Set before Click runs, so the drag test uses the press position. A press
                // anywhere else clears dragging at once.
                _dragging = Layers.OnTitleBar(input.Cursor, screen);
                Layers.Click(input.Cursor, screen);
            }
            else if (_dragging && input.CurrentMouseState.LeftButton == ButtonState.Pressed)
                Layers.Drag(new Vector2(input.CurrentMouseState.X - input.LastMouseState.X, input.CurrentMouseState.Y - input.LastMouseState.Y));
            else
                _dragging = false;
        }

        public override void Draw(GameTime gameTime)
        {
            ScreenManager.SpriteBatch.Begin();
            Layers.Draw(ScreenManager.SpriteBatch, ScreenManager.Fonts.TimesNewRoman12, ScreenManager.BlankTexture, ScreenManager.ScreenSize);
            ScreenManager.SpriteBatch.End();
        }
    }
}
