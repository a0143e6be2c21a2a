/*
 * Measures how many frames are drawn per second and shows that rate, the time per frame and the
 * count of generation-0 garbage collections as shadowed text near the top-left corner. It also
 * declares plain data holders for debug text and circles, saved entity changes, console messages,
 * temporary lights and server and host listings. Draw counts frames. Update turns that count into
 * a rate once a sample span has passed on the stopwatch, restarts the sample and rebuilds the
 * reused text buffer that Draw renders.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Quasatia
{
	public class FrameRateCounter : DrawableGameComponent
	{
        private readonly Stopwatch _stopwatch;
        /// <summary>
        /// Length of one sample: the rate is recomputed only after more than 0.2 s of stopwatch
        /// time, so the text changes about five times a second.
        /// </summary>
        private readonly TimeSpan _sampleSpan = TimeSpan.FromSeconds(0.2f);
        private float _fps;
        private int _frameCounter;
        private readonly System.Text.StringBuilder _fpsText = new System.Text.StringBuilder(24);
        private readonly Vector2 _position = new Vector2(30, 25);
        private readonly Vector2 _shadowPos;
        private ScreenManager _screenManager;

        public FrameRateCounter(ScreenManager screenManager)
            : base(screenManager.Game)
        {
            _shadowPos = _position + Vector2.One;

            _screenManager = screenManager;

            _stopwatch = Stopwatch.StartNew();
        }

        public override void Update(GameTime gameTime)
        {
            // Until the span passes, the previous text stays on screen. Example: 12 frames drawn
            // over 0.25 s give 12 / 0.25 = 48 FPS and 0.25 / 12 * 1000 ≈ 20.83 ms per frame, shown
            // as "FPS: 48.00/20.83".
            if (_stopwatch.Elapsed <= _sampleSpan) return;

            // count frame per second
            var totalSeconds = (float)_stopwatch.Elapsed.TotalSeconds;
            _fps = _frameCounter / totalSeconds;

            // Avoids dividing by zero when no Draw call happened during the sample.
            var msPerFrame = _frameCounter == 0 ? 0 : totalSeconds / _frameCounter * 1000;

            // sample ended, start next sample
            _stopwatch.Restart();
            _frameCounter = 0;

            // The same builder is cleared and refilled, so no new buffer is allocated for each
            // sample.
            _fpsText.Length = 0;
            _fpsText.AppendFormat("FPS: {0:0.00}/{1:0.00}", _fps, Math.Max(0, msPerFrame));

            _frameCounter = 0;
            _fpsText.AppendFormat("\nGen 0 GCs: {0}", GC.CollectionCount(0));
        }

        public override void Draw(GameTime gameTime)
        {
            // Each Draw call counts as one frame. The black copy sits one pixel down and right and
            // is drawn first, so the white text lands on top of it as a shadow.
            _frameCounter++;
            _screenManager.SpriteBatch.Begin();
            _screenManager.SpriteBatch.DrawString(_screenManager.Fonts.TimesNewRoman, _fpsText, _shadowPos, Color.Black);
            _screenManager.SpriteBatch.DrawString(_screenManager.Fonts.TimesNewRoman, _fpsText, _position, Color.White);
            _screenManager.SpriteBatch.End();
        }
    }

	public class DebugText
	{
		public string Text;
		public Vector2 Position;
		public double time = 0;
		public Color Color;
	}

    public class DebugCircle
    {
        public Vector2 Position;
        public float Radius;
        public double time = 0;
        public Color Color = Color.White;
    }

	public class SavedChanges
	{
		public List<Entity> Entities;
		public List<int> AddedEntities;
	}

	public class ConsoleText
	{
		public string Text;
		public double time;
		public float flashalpha;
		public bool flashalphaDown;
		public ConsoleTextType ConsoleTextType;
		public Texture2D Button;
		public string TriggerToRemove;
	}

    public class TempLight
    {
        public Krypton.Lights.Light2D Light;
        public float ShrinkRate;
    }

    public class ServerInfo
    {
		public string IPAddress;
		public int Port;
		public long Id;
		public string Name;
		public string Map;
		public int Players;
		public int MaxPlayers;
        public int Bots;
		public GamemodeOnline GameMode;
		public WeaponsMode WeaponMode;
        public int Ping;
    }

    public class HostInfo
    {
        public long Id;
        public System.Net.IPEndPoint InternalIP;
        public System.Net.IPEndPoint ExternalIP;
        public ServerInfo Info;
        public string Country;
    }
}
