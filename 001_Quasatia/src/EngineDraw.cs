using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Quasatia.Play;

namespace Quasatia
{
    /// <summary>
    /// Drawing the level and its HUD.
    /// </summary>
    public partial class Engine
    {
        /// <summary>
        /// With no art, the level shows each entity's box around the player.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            Vector2 center = Player != null ? Player.Position : Camera._currentPosition;
            Spritebatch.Begin();
            foreach (Entity ent in Entities)
            {
                if (ent.Body == null || ent.Body.FixtureList.Count == 0)
                    continue;
                Vector2 half = ent.Body.FixtureList[0].HalfSize;
                Vector2 topLeft = ConvertUnits.ToDisplayUnits(ent.Position - half - center) + ScreenManager.ScreenCenter;
                Vector2 size = ConvertUnits.ToDisplayUnits(half * 2);
                Color color = ent == Player ? Color.Gold : (ent is Character ? Color.IndianRed : Color.SlateGray);
                Spritebatch.Draw(ScreenManager.BlankTexture, new Rectangle((int)topLeft.X, (int)topLeft.Y, (int)size.X, (int)size.Y), color * TransitionAlpha);
            }
            Spritebatch.End();
        }
    }
}
