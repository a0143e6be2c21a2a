using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Demina;
using ProjectMercury;
using Krypton.Lights;
using Quasatia.Physics.Dynamics;
using Quasatia.Physics.Dynamics.Joints;
using DialoguePipeline;
using DialogueSystem;

namespace Quasatia.Play
{
    internal partial class CFunc
    {
        /// <summary>
        /// Plays the animation; CustomAnimationTime is when it ends.
        /// </summary>
        public static void SetCustomAnimation(Character C, string Animation)
        {
            C.animationPlayer.TransitionToAnimation(Animation, 0, false);
            C.CustomAnimationTime = C.Engine.Time + GetAnimationTime(C, C.animationPlayer, Animation);
        }

        public static void SetLocalPlayer(Character C, int GamepadPlayer)
        {
            // TODO(issue 6)
        }

        public static bool CheckPickup(Character C, GameObject G)
        {
            // TODO(issue 6)
            throw new NotImplementedException();
        }

        // Animation names are built as name + SEP + variant, as GetAnimationTime does with "-".
        public const string SEP = "-";
        public const string COMBAT = SEP + "combat";
        public const string COWER = SEP + "cower";
        public const string CROUCH = "crouch";
    }
}
