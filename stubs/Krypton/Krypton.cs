// Stand-in for the Krypton 2D lighting library: a renderer, so plain. Lights and hulls only hold
// the state the game sets; nothing is lit or shadowed.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Krypton
{
    public class ShadowHull
    {
    }

    public static class KryptonRenderHelper
    {
        /// <summary>
        /// A quad covering clip space, two triangles.
        /// </summary>
        public static VertexPositionTexture[] UnitQuad = new VertexPositionTexture[]
        {
            new VertexPositionTexture(new Vector3(-1, 1, 0), new Vector2(0, 0)),
            new VertexPositionTexture(new Vector3(1, 1, 0), new Vector2(1, 0)),
            new VertexPositionTexture(new Vector3(-1, -1, 0), new Vector2(0, 1)),
            new VertexPositionTexture(new Vector3(1, 1, 0), new Vector2(1, 0)),
            new VertexPositionTexture(new Vector3(1, -1, 0), new Vector2(1, 1)),
            new VertexPositionTexture(new Vector3(-1, -1, 0), new Vector2(0, 1)),
        };
    }
}

namespace Krypton.Lights
{
    public class Light2D
    {
        public bool IsOn = true;
    }
}

namespace Krypton.Processing
{
}
