/*
 * Renders a scene through a bump-mapping shader in two passes. BeginDraw redirects drawing into
 * RenderTarget1. Draw then switches back to the caller's render target and draws that captured
 * image through BumpmappingEffect, with the Bumpmap target bound as the second texture.
 * LoadContent must run first, because it fetches the graphics device and the effect that Reload
 * uses to size both targets to the back buffer. Update eases the light toward LightPositionNew and
 * marks it dirty, so Draw writes the shader parameter only when the light has moved.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Quasatia
{
    public class Bumpmapping
    {
        public RenderTarget2D RenderTarget1;
        public RenderTarget2D Bumpmap;
        /// <summary>
        /// Not created in this class; it must be assigned before Draw is first called.
        /// </summary>
        public SpriteBatch SpriteBatch;
        public Effect BumpmappingEffect;

        public Vector2 LightPositionNew = Vector2.Zero;
        public Vector3 LightPosition = Vector3.Zero;

        private GraphicsDevice GraphicsDevice;
        private RenderTarget2D _prevRenderTarget;
        /// <summary>
        /// Set by BeginDraw and never cleared here, so Draw is skipped only until the first
        /// BeginDraw.
        /// </summary>
        private bool DrawBegin;
        private Game Game;
        private EffectParameter _lightPosParam;
        /// <summary>
        /// Starts true so the first Draw pushes the initial LightPosition to the shader.
        /// </summary>
        private bool _lightPosDirty = true;

        public Bumpmapping(Game game)
        {
            Game = game;
        }

        public void LoadContent()
        {
            GraphicsDevice = Game.GraphicsDevice;
            BumpmappingEffect = Game.Content.Load<Effect>("Bumpmapping");
            Reload();

            // Integer halves of the back buffer, e.g. 1280x720 gives (640, 360); LightPosition
            // still starts at zero, so Update glides the light in from (0, 0).
            LightPositionNew = new Vector2(GraphicsDevice.PresentationParameters.BackBufferWidth / 2,
                                            GraphicsDevice.PresentationParameters.BackBufferHeight / 2);
        }

        /// <summary>
        /// Can run again after the back buffer changes: it disposes the old targets before making
        /// new ones, resets the screen size parameters from the viewport and recaches the
        /// lightPosition handle.
        /// </summary>
        public void Reload()
        {
            PresentationParameters pps = GraphicsDevice.PresentationParameters;

            if (RenderTarget1 != null)
                RenderTarget1.Dispose();

            RenderTarget1 = new RenderTarget2D(GraphicsDevice,
                                      pps.BackBufferWidth, pps.BackBufferHeight,
                                      false, pps.BackBufferFormat, pps.DepthStencilFormat,
                                      pps.MultiSampleCount, RenderTargetUsage.DiscardContents);

            if (Bumpmap != null)
                Bumpmap.Dispose();

            Bumpmap = new RenderTarget2D(GraphicsDevice,
                                      pps.BackBufferWidth, pps.BackBufferHeight,
                                      false, pps.BackBufferFormat, pps.DepthStencilFormat,
                                      pps.MultiSampleCount, RenderTargetUsage.DiscardContents);

            BumpmappingEffect.Parameters["screenWidth"].SetValue((float)GraphicsDevice.Viewport.Width);
            BumpmappingEffect.Parameters["screenHeight"].SetValue((float)GraphicsDevice.Viewport.Height);

            _lightPosParam = BumpmappingEffect.Parameters["lightPosition"];
        }


        public void BeginDraw(RenderTarget2D prevRT)
        {
            _prevRenderTarget = prevRT;
            GraphicsDevice.SetRenderTarget(RenderTarget1);
            DrawBegin = true;
        }

        public void Update(GameTime gameTime)
        {
            // Z is pinned at 900, so only X and Y follow the target, blended by MiscFunc.Lerp with
            // factor 0.1 on each call.
            Vector3 lightPosition = new Vector3(MiscFunc.Lerp(new Vector2(LightPosition.X, LightPosition.Y),
                                                                   LightPositionNew, 0.1f),
                                                 900);

            // Unchanged positions leave the dirty flag clear, so Draw avoids a redundant SetValue.
            if (lightPosition == LightPosition) return;
            LightPosition = lightPosition;
            _lightPosDirty = true;
        }

        public void Draw(GameTime gameTime)
        {
            if (!DrawBegin) return;
            // Restores the caller's target first, so the shaded result lands there rather than in
            // RenderTarget1, which is the texture being read.
            GraphicsDevice.SetRenderTargets(_prevRenderTarget);

            if (_lightPosDirty)
            {
                _lightPosParam.SetValue(LightPosition);
                _lightPosDirty = false;
            }

            // SpriteBatch fills slot 0 with the sprite texture, so the bump map goes in slot 1 for
            // the effect to sample.
            GraphicsDevice.Textures[1] = Bumpmap;

            // Begin drawing the normal map as if it's a regular texture.
            // We will use it's colors to produce our bumpmapping effect.
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearWrap, null, RasterizerState.CullNone, BumpmappingEffect); ;
            SpriteBatch.Draw(RenderTarget1, Vector2.Zero, Color.White);

            // Finish drawing sprites to RenderTarget
            SpriteBatch.End();
        }
    }
}
