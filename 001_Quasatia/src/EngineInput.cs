using System;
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
            SetControls(Player.Controls, bind => ControlsFunc.IsDown(input, bind));
        }

        /// <summary>
        /// A local player's Controls from the bound buttons of its own gamepad.
        /// </summary>
        public void UpdateLocalPlayerControls(Character C)
        {
            GamePadState pad = input.CurrentGamePadStates[C.GamepadPlayer];
            SetControls(C.Controls, bind => pad.IsButtonDown(bind.Button));
        }

        /// <summary>
        /// Walking, interacting and throwing from which bindings are down.
        /// </summary>
        private void SetControls(Controls controls, Func<KeyBind, bool> Down)
        {
            controls.throwkey = Down(ScreenManager.KeysBinds["Throw"]);
            controls.left = Down(ScreenManager.KeysBinds["Left"]);
            controls.right = Down(ScreenManager.KeysBinds["Right"]);
            controls.up = Down(ScreenManager.KeysBinds["Up"]);
            controls.down = Down(ScreenManager.KeysBinds["Down"]);
            bool interact = Down(ScreenManager.KeysBinds["Interact"]);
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
        /// A menu over the game: Resume goes back to it, Quit to the main menu; a host with bots
        /// can remove one.
        /// </summary>
        public void IngameMenu()
        {
            MenuScreen menu = new MenuScreen("");
            menu.AddMenuItem("Resume", true, EntryType.BackItem);
            if (isHost && BotPlayers.Count > 0)
                menu.AddMenuItem("Remove Bot", true, EntryType.RemoveBot);
            menu.AddMenuItem("Quit", true, EntryType.ExitItem);
            ScreenManager.AddScreen(menu);
        }
    }
}
