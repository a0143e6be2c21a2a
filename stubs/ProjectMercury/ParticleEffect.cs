// Stand-in for the ProjectMercury particle library's effects and emitters: a renderer, so plain.
// An effect holds its emitters and their release settings; triggering one releases nothing.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ProjectMercury.Emitters;

namespace ProjectMercury
{
    public class ParticleEffect : List<Emitter>
    {
        /// <summary>
        /// The emitter of that name; no effect files ship, so an effect gets each emitter the
        /// game asks for.
        /// </summary>
        public Emitter this[string Name]
        {
            get
            {
                Emitter emitter = Find(e => e.Name == Name);
                if (emitter == null)
                    Add(emitter = new Emitter { Name = Name });
                return emitter;
            }
        }

        public void Trigger(Vector2 Position)
        {
        }

        public void Trigger(Vector2 Position, int ID)
        {
        }
    }
}

namespace ProjectMercury.Emitters
{
    public class Emitter
    {
        public string Name;
        public Vector2 ReleaseImpulse;
        public float ReleaseRotation;
    }
}

namespace ProjectMercury.Renderers
{
    // Named only in using lines: an empty declaration keeps the namespace.
    internal static class NamespaceMarker
    {
    }
}

namespace ProjectMercury.Modifiers
{
    // Named only in using lines: an empty declaration keeps the namespace.
    internal static class NamespaceMarker
    {
    }
}

namespace ProjectMercury.Controllers
{
    // Named only in using lines: an empty declaration keeps the namespace.
    internal static class NamespaceMarker
    {
    }
}

namespace ProjectMercury.Triggers
{
    // Named only in using lines: an empty declaration keeps the namespace.
    internal static class NamespaceMarker
    {
    }
}
