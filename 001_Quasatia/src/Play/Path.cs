/*
 * Holds a route's score, last waypoint and waypoint list. Clear empties the existing list, so
 * Waypoints must be assigned first.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Quasatia.Play {
    public class Path {
        public float                Score;
        public GameObject           LastWaypoint;
        public List<GameObject>     Waypoints;

        public void Clear() {
            Score           = 0;
            LastWaypoint    = null;
            Waypoints.Clear();
        }
    }
}
