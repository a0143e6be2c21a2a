using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Quasatia
{
    /// <summary>
    /// The player's input: its Controls from the bound keys, and the in-game menu.
    /// </summary>
    public partial class Engine
    {
        public Editor Editor;

        /// <summary>
        /// The player's Controls from the keys (or the first gamepad's buttons) bound to them.
        /// </summary>
        public void UpdatePlayerControls()
        {
            Controls controls = Player.Controls;
            controls.left = ControlsFunc.IsDown(input, ScreenManager.KeysBinds["Left"]);
            controls.right = ControlsFunc.IsDown(input, ScreenManager.KeysBinds["Right"]);
            controls.up = ControlsFunc.IsDown(input, ScreenManager.KeysBinds["Up"]);
            controls.down = ControlsFunc.IsDown(input, ScreenManager.KeysBinds["Down"]);
            bool interact = ControlsFunc.IsDown(input, ScreenManager.KeysBinds["Interact"]);
            controls.interact_new = interact && !controls.interact;
            controls.interact = interact;
        }

        /// <summary>
        /// A local player's Controls from the bound buttons of its own gamepad.
        /// </summary>
        public void UpdateLocalPlayerControls(Character C)
        {
            GamePadState pad = input.CurrentGamePadStates[C.GamepadPlayer];
            Controls controls = C.Controls;
            controls.left = pad.IsButtonDown(ScreenManager.KeysBinds["Left"].Button);
            controls.right = pad.IsButtonDown(ScreenManager.KeysBinds["Right"].Button);
            controls.up = pad.IsButtonDown(ScreenManager.KeysBinds["Up"].Button);
            controls.down = pad.IsButtonDown(ScreenManager.KeysBinds["Down"].Button);
            bool interact = pad.IsButtonDown(ScreenManager.KeysBinds["Interact"].Button);
            controls.interact_new = interact && !controls.interact;
            controls.interact = interact;
        }

        public override void HandleInput(InputState input)
        {
            if (input.IsNewKeyPress(Keys.Escape) || input.IsNewButtonPress(Buttons.Start, 0))
                IngameMenu();
            // The editor's windows are a developer tool: F2 opens them with -dev, on the state
            // they were left in.
            if (Start.AllowConsoleAccess && input.IsNewKeyPress(Keys.F2))
            {
                if (Editor == null)
                    Editor = new Editor(this);
                ScreenManager.AddScreen(Editor);
            }
        }

        /// <summary>
        /// A menu over the game: Resume goes back to it, Quit to the main menu.
        /// </summary>
        public void IngameMenu()
        {
            MenuScreen menu = new MenuScreen("");
            menu.AddMenuItem("Resume", true, EntryType.BackItem);
            menu.AddMenuItem("Quit", true, EntryType.ExitItem);
            ScreenManager.AddScreen(menu);
        }
    }
}
