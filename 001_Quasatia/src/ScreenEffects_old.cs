/*
 * An older screen-effect component that renders a frame through offscreen targets. BeginDraw saves
 * the current render targets and redirects drawing to MainScreen. Draw then fills HudOverlayTarget
 * with the overlay texture and clears Bumpmapped. It restores the saved targets and draws
 * MainScreen with ScreenManager's sprite batch, which it also ends. Last, it runs ScreenShader
 * over a unit quad with the overlay as input. ScreenManager must be assigned before LoadContent
 * runs, and BeginDraw must come before Draw, since Draw restores the targets saved there.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Krypton;

namespace Quasatia
{
	public class ScreenEffects_old : DrawableGameComponent
	{
		SpriteBatch spriteBatch;
		RenderTargetBinding[] OriginalRenderTargets;

		public ScreenManager ScreenManager;
		public Vector2 LightPosition;
		public Texture2D HudOverlay, HudOverlayDialogue;
		public Effect ScreenShader;
		/// <summary>
		/// All three targets match the back buffer's size, format, depth format and multisample
		/// count.
		/// </summary>
		public RenderTarget2D MainScreen, Bumpmapped, HudOverlayTarget;

		public ScreenEffects_old(Game game)
			: base(game)
		{
			if (game == null)
				throw new ArgumentNullException("game");
		}

		protected override void LoadContent()
		{
			spriteBatch = new SpriteBatch(GraphicsDevice);

			PresentationParameters pp = GraphicsDevice.PresentationParameters;
			int width = pp.BackBufferWidth;
			int height = pp.BackBufferHeight;
			SurfaceFormat format = pp.BackBufferFormat;

			this.MainScreen = new RenderTarget2D(GraphicsDevice, width, height, false, format, pp.DepthStencilFormat, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);


			LightPosition = new Vector2(width / 2, height / 2);

			ScreenShader = ScreenManager.Content.Load<Effect>("ScreenShader");

			// Current targets are saved so the default targets come back after clearing
			// Bumpmapped.
			RenderTargetBinding[] OriginalRenderTargets = GraphicsDevice.GetRenderTargets();
			Bumpmapped = new RenderTarget2D(GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, false,
				pp.BackBufferFormat, pp.DepthStencilFormat, pp.MultiSampleCount,
				RenderTargetUsage.DiscardContents);
						
			GraphicsDevice.SetRenderTarget(Bumpmapped);
			// The clear colour (0.5, 0.5, 1) is the usual normal-map encoding of a surface facing
			// straight out.
			GraphicsDevice.Clear(new Color(0.5f, 0.5f, 1, 1));
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearWrap, DepthStencilState.Default, RasterizerState.CullNone);
			
			spriteBatch.End();
			GraphicsDevice.SetRenderTargets(OriginalRenderTargets);

			HudOverlay = ScreenManager.Content.Load<Texture2D>("UI\\hud-overlay");
			HudOverlayTarget = new RenderTarget2D(ScreenManager.GraphicsDevice, width, height, false, format, pp.DepthStencilFormat, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
			HudOverlayDialogue = ScreenManager.Content.Load<Texture2D>("UI\\dialogue-overlay");

		}

		/// <summary>
		/// Textures and the effect come from the content manager, which owns them, so only the
		/// batch and the targets created here are disposed.
		/// </summary>
		protected override void UnloadContent()
		{
			spriteBatch.Dispose();
			MainScreen.Dispose();
			Bumpmapped.Dispose();
			HudOverlayTarget.Dispose();
		}

		public void BeginDraw()
		{
			OriginalRenderTargets = GraphicsDevice.GetRenderTargets();
			GraphicsDevice.SetRenderTarget(MainScreen);
			GraphicsDevice.Clear(Color.Black);
		}

		public override void Draw(GameTime gameTime)
		{

			ScreenManager.GraphicsDevice.SetRenderTarget(HudOverlayTarget);
			// The overlay target starts white and gets the HUD overlay stretched over the full
			// back buffer.
			ScreenManager.GraphicsDevice.Clear(Color.White);
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearWrap, null, null);


			spriteBatch.Draw(HudOverlay, new Rectangle(0,0,
				ScreenManager.GraphicsDevice.PresentationParameters.BackBufferWidth,
				ScreenManager.GraphicsDevice.PresentationParameters.BackBufferHeight),
				Color.White);


			spriteBatch.End();






			GraphicsDevice.SetRenderTarget(Bumpmapped);
			GraphicsDevice.Clear(new Color(0.5f, 0.5f, 1, 1));
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearWrap, DepthStencilState.Default, RasterizerState.CullNone);

			spriteBatch.End();
			GraphicsDevice.SetRenderTargets(OriginalRenderTargets);

			//Draw MainScreen to BackBufer
			ScreenManager.GraphicsDevice.Textures[1] = Bumpmapped;
			ScreenManager.SpriteBatch.Draw(MainScreen, Vector2.Zero, Color.White);
			// This ends ScreenManager's sprite batch, so the caller must have begun it before
			// Draw.
			ScreenManager.SpriteBatch.End();



			//Draw HudOverlay on top of backbuffer
			ScreenShader.Parameters["Texture0"].SetValue(HudOverlayTarget);

			ScreenShader.CurrentTechnique = ScreenShader.Techniques["Technique1"];

			foreach (EffectPass pass in ScreenShader.CurrentTechnique.Passes)
			{
				pass.Apply();

				// Each pass of "Technique1" draws two triangles from the unit quad with the
				// overlay set as Texture0.
				ScreenManager.GraphicsDevice.DrawUserPrimitives<VertexPositionTexture>(
					PrimitiveType.TriangleList, KryptonRenderHelper.UnitQuad, 0, 2);
			}
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
		}
	}
}
