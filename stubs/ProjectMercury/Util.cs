// Stands in for ProjectMercury.Util of the Mercury particle library: only the members Quasatia and
// its dialogue system call.
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace ProjectMercury
{
    public static class Util
    {
        /// <summary>
        /// The file name of a path, extension kept; both / and \ count as separators.
        /// </summary>
        public static string GetFileName(string path)
        {
            return Path.GetFileName(path.Replace('\\', '/'));
        }

        /// <summary>
        /// The vector turned by the angle, counter-clockwise in radians.
        /// </summary>
        public static Vector2 RotateZ(Vector2 v, float radians)
        {
            float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
            return new Vector2(v.X * cos - v.Y * sin, v.X * sin + v.Y * cos);
        }
    }
}
