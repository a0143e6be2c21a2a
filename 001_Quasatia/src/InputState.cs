/*
 * Snapshots the keyboard, mouse and up to four gamepads once per frame and keeps the previous
 * frame's copies, so the edge tests (new key press, new button press, new left click, mouse moved)
 * compare the two. Update must run exactly once per frame before those tests. Calling it twice in
 * one frame makes the previous and current states equal and hides presses. Update also maps the
 * mouse into the coordinates of the title-safe render target.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Quasatia
{
    /// <summary>
    /// This frame's and last frame's keyboard, mouse and gamepad states.
    /// </summary>
    public class InputState
    {
        /// <summary>
        /// Sizes both gamepad arrays. The loop casts 0 to 3 to PlayerIndex.
        /// </summary>
        public const int MaxInputs = 4;

        public KeyboardState CurrentKeyboardState;
        public KeyboardState LastKeyboardState;
        public MouseState CurrentMouseState;
        public MouseState LastMouseState;
        public GamePadState[] CurrentGamePadStates = new GamePadState[MaxInputs];
        public GamePadState[] LastGamePadStates = new GamePadState[MaxInputs];
        /// <summary>
        /// The first gamepad's state.
        /// </summary>
        public GamePadState GamePadState;
        /// <summary>
        /// The mouse position on the screens' render target.
        /// </summary>
        public Vector2 Cursor;
        public bool GamepadMode;
        public bool LockCursor;

        public void Update(ScreenManager ScreenManager)
        {
            // Current moves to Last before polling, so on the first call Last holds default states
            // with nothing pressed.
            LastKeyboardState = CurrentKeyboardState;
            LastMouseState = CurrentMouseState;
            CurrentKeyboardState = Keyboard.GetState();
            CurrentMouseState = Mouse.GetState();
            for (int i = 0; i < MaxInputs; i++)
            {
                LastGamePadStates[i] = CurrentGamePadStates[i];
                CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);
            }
            GamePadState = CurrentGamePadStates[0];
            GamepadMode = ScreenManager.GameConfig.GamepadMode;

            // Start.Draw shrinks the render target by TitleSafeRatio around the centre.
            Vector2 size = ScreenManager.ScreenSize;
            Vector2 offset = size * (1 - Start.TitleSafeRatio) / 2;
            // With a 1280x720 screen and a ratio of 0.9, the offset is (64,36). A mouse at (64,36)
            // maps to (0,0), and one at (1216,684) maps to (1280,720).
            Cursor = (new Vector2(CurrentMouseState.X, CurrentMouseState.Y) - offset) / Start.TitleSafeRatio;
        }

        public bool IsNewKeyPress(Keys key)
        {
            return CurrentKeyboardState.IsKeyDown(key) && LastKeyboardState.IsKeyUp(key);
        }

        public bool IsNewButtonPress(Buttons button, int player)
        {
            // player must be 0 to 3, or the array index throws.
            return CurrentGamePadStates[player].IsButtonDown(button) && LastGamePadStates[player].IsButtonUp(button);
        }

        public bool IsNewLeftClick()
        {
            return CurrentMouseState.LeftButton == ButtonState.Pressed && LastMouseState.LeftButton == ButtonState.Released;
        }

        public bool IsMouseMoved()
        {
            return CurrentMouseState.X != LastMouseState.X || CurrentMouseState.Y != LastMouseState.Y;
        }
    }

    /// <summary>
    /// A key or a gamepad button bound to one of the game's controls.
    /// </summary>
    [Serializable]
    public class KeyBind
    {
        public string Name;
        public Keys Key;
        public Buttons Button;

        /// <summary>
        /// The empty constructor lets a serializer create a KeyBind before filling in its fields.
        /// </summary>
        public KeyBind()
        {
        }

        public KeyBind(string Name, Keys Key, Buttons Button)
        {
            this.Name = Name;
            this.Key = Key;
            this.Button = Button;
        }
    }
}
