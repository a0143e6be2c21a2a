using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Demina;
using Quasatia;

namespace Quasatia
{
    /// <summary>
    /// This is the function that determines how the animation cycling is controlled for a given character class,
    /// which primarily determines the order in which animations are non-randomly cycled through.  It gets
    /// passed the controller for the character involved.
    /// </summary>
    /// <param name="Owner">The controller for the character whose animations are being cycled.</param>
    public delegate void AnimationFunc(Controls Owner);
    /// <summary>
    /// UpdateFunc runs each frame for an entity, before its own update.
    /// </summary>
    public delegate void UpdateFunc(Entity Owner);
    /// <summary>
    /// This class holds delegate fields, which XmlSerializer cannot handle, and has no
    /// [Serializable] mark. Its values come through the constructor.
    /// </summary>
    public class CharacterClassProperties
    {
        public String Directory;
        public List<String> Animations;
        public bool AnimationBlend;
        public float Width;
        public float Height;
        public bool RectangleBody;
        public BoneSetupType BoneSetupType;
        public Vector2 HipOffset;
        public bool MinimapHide;
        public AnimationFunc Animation;
        public UpdateFunc Update;
        public bool NoCrouching;

        /// <summary>
        /// Height comes before Width in the parameters, the reverse of the field order. Both are
        /// float, so swapping them at a call site still compiles. Animations and AnimationBlend are
        /// not set here, so Animations stays null until it is assigned.
        /// </summary>
        public CharacterClassProperties(UpdateFunc Update, AnimationFunc Animation, String Directory, float Height, float Width,
                                        BoneSetupType BoneSetupType, Vector2 HipOffset, bool MinimapHide, bool RectangleBody, 
                                        bool NoCrouching)
        {
            this.Update = Update;
            this.Animation = Animation;
            this.Directory = Directory;
            this.Height = Height;
            this.Width = Width;
            this.BoneSetupType = BoneSetupType;
            this.HipOffset = HipOffset;
            this.MinimapHide = MinimapHide;
            this.RectangleBody = RectangleBody;
            this.NoCrouching = NoCrouching;
        }
    }
}
