/*
 * Shows a vertical list of branch choices, centred horizontally, and lets the player highlight one
 * with the gamepad, mouse hover or the number keys. Entries come in through AddEntry, and Show
 * resets the selection. HandleInput calls SelectBranch, which stores ChosenBranchID, adds the
 * branch to the owner's UsedBranches and hides the wheel; a caller detects a choice by Visible
 * turning false. Draw lays out each entry from Center, one text line apart, and mouse hit testing
 * uses the same layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace DialogueSystem
{
    public class DialogueWheel
    {
        /// <summary>
        /// Entries in display order: index 0 sits at Center and each later entry one text line
        /// lower.
        /// </summary>
        public List<WheelEntry> entries;
        private DialoguePlayer dialoguePlayer;
        /// <summary>
        /// One icon per keyboard slot, six in all, matching keys 1 to 6. Draw takes buttons[i] for
        /// entry i, so keyboard mode relies on there being at most six entries.
        /// </summary>
        public List<Texture2D> buttons;
        public Texture2D GamepadButton;
        public Texture2D Black;
        public bool Visible { get; set; }
        public bool Background = false;
        public Vector2 Center;
        public SpriteFont font;

        public string ChosenBranchID { get; set; }

        public DialogueWheel(DialoguePlayer dialoguePlayer)
        {
            this.dialoguePlayer = dialoguePlayer;
            entries = new List<WheelEntry>();
            Visible = false;
            buttons = new List<Texture2D>();
            buttons.Add(dialoguePlayer.Content.Load<Texture2D>("dialogue-button-1"));
            buttons.Add(dialoguePlayer.Content.Load<Texture2D>("dialogue-button-2"));
            buttons.Add(dialoguePlayer.Content.Load<Texture2D>("dialogue-button-3"));
            buttons.Add(dialoguePlayer.Content.Load<Texture2D>("dialogue-button-4"));
            buttons.Add(dialoguePlayer.Content.Load<Texture2D>("dialogue-button-5"));
            buttons.Add(dialoguePlayer.Content.Load<Texture2D>("dialogue-button-6"));
            // Default anchor; each AddEntry call replaces it.
            Center = new Vector2(dialoguePlayer.Game.GraphicsDevice.Viewport.Width / 2, dialoguePlayer.Game.GraphicsDevice.Viewport.Height - 200);
            GamepadButton = dialoguePlayer.Content.Load<Texture2D>("dialogue-button");
            Black = dialoguePlayer.Content.Load<Texture2D>("black");
        }

        public class WheelEntry
        {
            public string BranchID;
            public string PreviewText;

            public WheelEntry(string Id, string Preview)
            {
                BranchID = Id;
                PreviewText = Preview;
            }
        }

        public void ClearEntries()
        {
            entries.Clear();
        }

        /// <summary>
        /// Inserts at the front, so entries end up in the reverse order of the AddEntry calls. The
        /// anchor rises 20 pixels per entry: with a 720-pixel viewport, HudOffset 100 and three
        /// entries, Center.Y is 720 - 100 - 75 - 60 = 485.
        /// </summary>
        public void AddEntry(WheelEntry entry)
        {
            entries.Insert(0, entry);
            Center = new Vector2(dialoguePlayer.Game.GraphicsDevice.Viewport.Width / 2, dialoguePlayer.Game.GraphicsDevice.Viewport.Height - dialoguePlayer.HudOffset - 75 - entries.Count * 20);
        }

        /// <summary>
        /// Clears any earlier choice and highlights the first entry.
        /// </summary>
        public void Show()
        {
            Visible = true;
            ChosenBranchID = null;
            highlightedChoice = 0;
        }

        public void Hide()
        {
            Visible = false;
        }

        /// <summary>
        /// Index of the highlighted entry, or -1 in mouse mode when the pointer is over no entry;
        /// Show sets it to 0.
        /// </summary>
        public int highlightedChoice = 1;
        public void HandleInput(DialogInputState input)
        {
            if (!Visible) {
                return;
            }
            PlayerIndex playerIndex;
            // On a gamepad each new press moves one step, and the highlight is held within 0 to
            // entries.Count - 1.
            if (dialoguePlayer.Gamepad) {
                if (input.IsNewButtonPress(Buttons.DPadUp, PlayerIndex.One, out playerIndex) || input.IsNewButtonPress(Buttons.LeftThumbstickUp, PlayerIndex.One, out playerIndex)) {
                    if (highlightedChoice > 0) highlightedChoice--;
                } else if (input.IsNewButtonPress(Buttons.DPadDown, PlayerIndex.One, out playerIndex) || input.IsNewButtonPress(Buttons.LeftThumbstickDown, PlayerIndex.One, out playerIndex)) {
                    if (highlightedChoice < entries.Count - 1) highlightedChoice++;
                }
            } else {
                Vector2 mouse = new Vector2(input._currentMouseState.X, input._currentMouseState.Y);
                font = dialoguePlayer.font;
                // *** Hover with mouse
                highlightedChoice = -1;
                for (var i = 0; i < entries.Count; i++) {
                    var size = font.MeasureString(entries[i].PreviewText);
                    var position = Center + new Vector2(0, size.Y * i);
                    if (Math.Abs(mouse.X - position.X) < size.X / 2 && Math.Abs(mouse.Y - position.Y) < size.Y / 2) {
                        highlightedChoice = i;
                    }
                }
            }

            // Choose
            if (highlightedChoice != -1 && highlightedChoice < entries.Count) {
                // A confirm counts only when the highlight points at an existing entry; what
                // counts as a confirm is decided by the input state.
                if (entries[highlightedChoice] != null) {
                    if (input.IsDialogueChooseBranch(null)) {
                        SelectBranch(highlightedChoice);
                    }
                }
            }

            // Keyboard selections
            if (input.IsNewKeyPress(Keys.D1, PlayerIndex.One, out playerIndex)) {
                SelectBranch(0);
            } else if (input.IsNewKeyPress(Keys.D2, PlayerIndex.One, out playerIndex)) {
                SelectBranch(1);
            } else if (input.IsNewKeyPress(Keys.D3, PlayerIndex.One, out playerIndex)) {
                SelectBranch(2);
            } else if (input.IsNewKeyPress(Keys.D4, PlayerIndex.One, out playerIndex)) {
                SelectBranch(3);
            } else if (input.IsNewKeyPress(Keys.D5, PlayerIndex.One, out playerIndex)) {
                SelectBranch(4);
            } else if (input.IsNewKeyPress(Keys.D6, PlayerIndex.One, out playerIndex)) {
                SelectBranch(5);
            }
        }

        /// <summary>
        /// Out-of-range choices are ignored. A chosen branch is added to UsedBranches only once,
        /// and hiding the wheel is the signal the hub waits for.
        /// </summary>
        public void SelectBranch(int Choice)
        {
            if (Choice >= entries.Count) {
                return;
            }
            ChosenBranchID = entries[Choice].BranchID;
            if (dialoguePlayer.UsedBranches != null) {
                if (!dialoguePlayer.UsedBranches.Contains(entries[Choice].BranchID)) {
                    dialoguePlayer.UsedBranches.Add(entries[Choice].BranchID);
                }
            }
            Visible = false;
        }

        /// <summary>
        /// Does no per-frame work beyond the visibility check.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (!Visible)
                return;
        }

        /// <summary>
        /// Runs its own Begin and End on the owner's SpriteBatch, so it must be called outside any
        /// other Begin/End pair on that batch.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            if (!Visible)
                return;
            var spriteBatch = dialoguePlayer.SpriteBatch;
            spriteBatch.Begin();

            font = dialoguePlayer.font;
            for (var i=0; i<entries.Count; ++i) {
                // Null entries and entries with empty preview text draw nothing but keep their
                // slot, which leaves a gap.
                if(entries[i]!=null && entries[i].PreviewText != "") {
                    var size = font.MeasureString(entries[i].PreviewText);
                    var position = Center + new Vector2(0, font.MeasureString(entries[i].PreviewText).Y * i);
                    // Shifts from the centre point to the top-left corner, because text is drawn
                    // from that corner.
                    position -= size / 2;
                    Color color = Color.White;
                    // The highlight colour outranks the grey used for branches already taken.
                    if (i == highlightedChoice) {
                        color = Color.Orange;
                    } else if (dialoguePlayer.UsedBranches != null && dialoguePlayer.UsedBranches.Contains(entries[i].BranchID)) {
                        color = Color.Gray;
                    }
                    // The backing box covers the text and extends one gamepad-icon width to the
                    // left, so it also sits behind the button icon.
                    spriteBatch.Draw(Black, new Rectangle((int)position.X - GamepadButton.Width, (int)position.Y, (int)size.X + GamepadButton.Width, (int)size.Y), new Color(0.85f, 0.85f, 0.85f, 0.85f));
                    // dy is minus a tenth of the line height, so the gamepad icon sits 3 pixels
                    // plus a tenth of a line below the text top, and its width plus 3 pixels to
                    // the left.
                    float dy = font.MeasureString("Y").Y * -0.1f;
                    // In gamepad mode only the highlighted entry gets an icon. In keyboard mode
                    // every entry gets its numbered icon, centred vertically on the line by
                    // offsetting half the line height minus half the icon height.
                    if (dialoguePlayer.Gamepad) {
                        if (i == highlightedChoice) {
                            spriteBatch.Draw(GamepadButton, position - new Vector2(GamepadButton.Width + 3, dy - 3), color);
                        }
                    } else {
                        // Keyboard, so have leading buttons
                        spriteBatch.Draw(buttons[i], position - new Vector2(buttons[i].Width + 3, -((font.MeasureString("Y").Y / 2) - buttons[i].Height / 2)), color);
                    }
                    spriteBatch.DrawString(font, entries[i].PreviewText, position, color);
                }
            }

            spriteBatch.End();
        }
    }
}
