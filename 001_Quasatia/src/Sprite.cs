/*
 * Pairs a texture with an origin point, which is either given explicitly or defaults to the
 * texture's centre.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Quasatia {
    public struct Sprite {
        public Vector2      Origin;
        public Texture2D    Texture;

        public Sprite(Texture2D texture, Vector2 origin) {
            this.Texture    = texture;
            this.Origin     = origin;
        }

        public Sprite(Texture2D sprite) {
            this.Texture    = sprite;
            // This centres the origin: a 64x32 texture gives (32, 16).
            this.Origin     = new Vector2(sprite.Width / 2f, sprite.Height / 2f);
        }
    }
}
