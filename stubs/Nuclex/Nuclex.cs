// Stand-in for the Nuclex.UserInterface and Nuclex.Input libraries: a small replacement with the
// controls the game builds, holding their state.
using System;
using System.Collections.Generic;

namespace Nuclex.UserInterface
{
    /// <summary>
    /// A coordinate as a fraction of the parent's size plus an offset in pixels.
    /// </summary>
    public struct UniScalar
    {
        public float Fraction;
        public float Offset;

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
    }
}

namespace Nuclex.UserInterface.Controls.Desktop
{
    public class OptionControl
    {
        public UniRectangle Bounds;
        public string Text;
        public bool Selected;
        public event EventHandler Changed;
    }

    public class WindowControl
    {
        public UniRectangle Bounds;
        public string Title;
        public bool EnableDragging;
        public List<OptionControl> Children = new List<OptionControl>();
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
