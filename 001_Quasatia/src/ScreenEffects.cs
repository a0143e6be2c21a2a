using Microsoft.Xna.Framework;

namespace Quasatia
{
    /// <summary>
    /// The post-processing that Start.Draw drives: the scene is drawn through Bumpmapping's target
    /// and effect. Blur and Bloom hold what the game screen sets for them.
    /// </summary>
    public class ScreenEffects : Bumpmapping
    {
        public bool Visible = true;
        public BlurEffect Blur = new BlurEffect();
        public BloomComponent Bloom = new BloomComponent();

        public ScreenEffects(Game game)
            : base(game)
        {
        }
    }

    public class BlurEffect
    {
        public float dizziness;
    }

    public class BloomComponent
    {
        public float SettingsLerp;
    }
}
