// Stand-in for the Demina skeletal animation library: a small replacement holding the player's
// state as the game reads and writes it. No animation files ship, so a character has no
// animations unless a test gives it some.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Demina
{
    public class TextureBounds
    {
        public Rectangle Location;
        public Vector2 Original;

        public int Width
        {
            get { return Location.Width; }
        }

        public int Height
        {
            get { return Location.Height; }
        }
    }

    public class TextureEntry
    {
        public string Name;
        public TextureBounds TextureBounds;
    }

    public class Bone
    {
        public string Name;
        public int TextureIndex;
    }

    public class Keyframe
    {
        public float FrameTime;
        public List<Bone> Bones = new List<Bone>();
    }

    public class Animation
    {
        public Keyframe[] Keyframes;
        public List<TextureEntry> Textures = new List<TextureEntry>();
    }

    public struct BoneTransformation
    {
        public Vector2 Position;
        public float Rotation;
    }

    public class AnimationPlayer
    {
        public Dictionary<string, Animation> animations = new Dictionary<string, Animation>();
        public Dictionary<string, TextureEntry> SkinReplacements = new Dictionary<string, TextureEntry>();
        public string currentAnimation = "";
        public string transitionAnimation;
        public string BlendedAnimation;
        public Animation currentAnim;
        public int currentKeyframeIndex;
        public double currentAnimationTime;
        public bool transitioning;
        public double transitionTime;
        public double transitionTotalTime;
        public bool transitionBackwards;
        public BoneTransformation[] BoneTransformations = new BoneTransformation[0];
        public float HeadRotation;
        public float TorsoRotation;
        public float HipRotation;
        public float BicepRotation;
        public float Bicep2Rotation;
        public bool NoShield;
        public bool NoWeapon;

        public string CurrentAnimation
        {
            get { return currentAnimation; }
        }

        /// <summary>
        /// Starts blending towards the animation; Update switches to it once the time is up.
        /// </summary>
        public void TransitionToAnimation(string animation, float time, bool backwards)
        {
            transitionAnimation = animation;
            transitionTotalTime = time;
            transitionTime = 0;
            transitionBackwards = backwards;
            transitioning = true;
            if (time <= 0)
                Update(0);
        }

        /// <summary>
        /// Only moves the clock and finishes a pending transition; it never steps keyframes or
        /// fills BoneTransformations with positions, unlike Demina's player, which interpolates
        /// bone positions and rotations between keyframes on each update.
        /// </summary>
        public void Update(double elapsed)
        {
            currentAnimationTime += elapsed;
            if (!transitioning)
                return;
            transitionTime += elapsed;
            if (transitionTime < transitionTotalTime)
                return;
            transitioning = false;
            currentAnimation = transitionAnimation;
            transitionAnimation = null;
            animations.TryGetValue(currentAnimation, out currentAnim);
            currentKeyframeIndex = 0;
            currentAnimationTime = 0;
            BoneTransformations = new BoneTransformation[currentAnim != null && currentAnim.Keyframes.Length > 0 ? currentAnim.Keyframes[0].Bones.Count : 0];
        }

        /// <summary>
        /// The bone's index in the current animation's keyframes, or -1.
        /// </summary>
        public int GetBoneTransformIndex(string BoneName)
        {
            if (currentAnim == null || currentAnim.Keyframes.Length == 0)
                return -1;
            return currentAnim.Keyframes[currentKeyframeIndex].Bones.FindIndex(b => b.Name == BoneName);
        }
    }
}

namespace Demina.DataTypes.IO
{
}

namespace Demina.Core.IO
{
}
