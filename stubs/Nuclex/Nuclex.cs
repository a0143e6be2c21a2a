// Stand-in for the Nuclex.UserInterface and Nuclex.Input libraries: a small replacement with the
// controls the game builds, holding their state, drawn plainly with SpriteBatch; a click toggles
// an option.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Nuclex.UserInterface
{
    /// <summary>
    /// A coordinate as a fraction of the parent's size plus an offset in pixels.
    /// </summary>
    public struct UniScalar
    {
        public float Fraction;
        public float Offset;

        /// <summary>
        /// The pixels this gives within a parent of the size.
        /// </summary>
        public float ToOffset(float ParentSize)
        {
            return Fraction * ParentSize + Offset;
        }

        public UniScalar(float fraction, float offset)
        {
            Fraction = fraction;
            Offset = offset;
        }

        public static implicit operator UniScalar(float offset)
        {
            return new UniScalar(0, offset);
        }
    }

    public struct UniRectangle
    {
        public UniScalar X;
        public UniScalar Y;
        public UniScalar Width;
        public UniScalar Height;

        public UniRectangle(UniScalar x, UniScalar y, UniScalar width, UniScalar height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// The rectangle in pixels within a parent of the size.
        /// </summary>
        public Rectangle ToRectangle(Vector2 ParentSize)
        {
            return new Rectangle((int)X.ToOffset(ParentSize.X), (int)Y.ToOffset(ParentSize.Y), (int)Width.ToOffset(ParentSize.X), (int)Height.ToOffset(ParentSize.Y));
        }
    }
}

namespace Nuclex.UserInterface.Controls.Desktop
{
    /// <summary>
    /// A check box: a click toggles Selected and raises Changed.
    /// </summary>
    public class OptionControl
    {
        public UniRectangle Bounds;
        public string Text;
        public bool Selected;
        public event EventHandler Changed;

        public void Toggle()
        {
            Selected = !Selected;
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A window of options on the screen; it can be dragged by its title bar when EnableDragging
    /// is set.
    /// </summary>
    public class WindowControl
    {
        public const int TitleHeight = 20;
        public UniRectangle Bounds;
        public string Title;
        public bool EnableDragging;
        public List<OptionControl> Children = new List<OptionControl>();

        public Rectangle Area(Vector2 ScreenSize)
        {
            return Bounds.ToRectangle(ScreenSize);
        }

        /// <summary>
        /// The option under the point, in the window's own coordinates.
        /// </summary>
        public OptionControl OptionAt(Vector2 Point, Vector2 ScreenSize)
        {
            Rectangle area = Area(ScreenSize);
            Vector2 size = new Vector2(area.Width, area.Height);
            foreach (OptionControl option in Children)
            {
                Rectangle box = option.Bounds.ToRectangle(size);
                box.Offset(area.X, area.Y);
                if (box.Contains(Point))
                    return option;
            }
            return null;
        }

        /// <summary>
        /// A click on an option toggles it; true when the click fell in the window.
        /// </summary>
        public bool Click(Vector2 Point, Vector2 ScreenSize)
        {
            OptionControl option = OptionAt(Point, ScreenSize);
            if (option != null)
                option.Toggle();
            return Area(ScreenSize).Contains(Point);
        }

        public bool OnTitleBar(Vector2 Point, Vector2 ScreenSize)
        {
            Rectangle area = Area(ScreenSize);
            return new Rectangle(area.X, area.Y, area.Width, TitleHeight).Contains(Point);
        }

        public void Drag(Vector2 Moved)
        {
            if (!EnableDragging)
                return;
            Bounds.X.Offset += Moved.X;
            Bounds.Y.Offset += Moved.Y;
        }

        public void Draw(SpriteBatch SpriteBatch, SpriteFont Font, Texture2D Blank, Vector2 ScreenSize)
        {
            Rectangle area = Area(ScreenSize);
            Vector2 size = new Vector2(area.Width, area.Height);
            SpriteBatch.Draw(Blank, area, Color.Black * 0.75f);
            SpriteBatch.Draw(Blank, new Rectangle(area.X, area.Y, area.Width, TitleHeight), Color.DimGray);
            SpriteBatch.DrawString(Font, Title ?? "", new Vector2(area.X + 4, area.Y + 2), Color.White);
            foreach (OptionControl option in Children)
            {
                Rectangle box = option.Bounds.ToRectangle(size);
                box.Offset(area.X, area.Y);
                Rectangle check = new Rectangle(box.X, box.Y + 2, 12, 12);
                SpriteBatch.Draw(Blank, check, Color.Gray);
                if (option.Selected)
                    SpriteBatch.Draw(Blank, new Rectangle(check.X + 3, check.Y + 3, 6, 6), Color.White);
                SpriteBatch.DrawString(Font, option.Text ?? "", new Vector2(box.X + 16, box.Y), Color.White);
            }
        }
    }
}

namespace Nuclex.UserInterface.Controls
{
}

namespace Nuclex.UserInterface.Input
{
}

namespace Nuclex.UserInterface.Visuals
{
}

namespace Nuclex.UserInterface.Visuals.Flat
{
}

namespace Nuclex.Input
{
}

namespace Nuclex.Input.Devices
{
}
