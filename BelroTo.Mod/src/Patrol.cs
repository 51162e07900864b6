/*
 * Builds patrol routes from world props named with a shared base name plus a letter suffix, and
 * answers index queries on the route. FindPatrol tries the suffixes in array order, stops at the
 * first one with no matching prop, and returns null if even the first is missing. The patrol state
 * then calls FindClosestPatrolPoint to choose where to start and NextPatrolPoint to walk the route
 * as a loop.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// One waypoint of a route. FindPatrol fills each one with the prop's position, a wait range of
    /// 1 to 2, and an empty animation name.
    /// </summary>
    internal class PatrolPoint
    {
        public Vector3  Location        { get; set; }
        public float    WaitMin         { get; set; }
        public float    WaitMax         { get; set; }
        public string   Animation       { get; set; }
    }

    internal class Patrol
    {
        //  ---------------------------------------------------------------------------------------
        public List<PatrolPoint> PatrolPoints
        {
            get { return _PatrolPoints; }
        }

        //  ---------------------------------------------------------------------------------------
        public int FindClosestPatrolPoint(Vector3 location)
        {
            // Squared distances keep the same ordering as real distances without needing a square
            // root. The strict comparison means ties keep the earlier index. An empty list returns
            // 0.
            int     closestIndex    = 0;
            float   closestDist     = float.MaxValue;

            for (int i = 0; i < PatrolPoints.Count; ++i)
            {
                float dist = (PatrolPoints[i].Location - location).LengthSqr();
                if (dist < closestDist)
                {
                    closestIndex        = i;
                    closestDist         = dist;
                }
            }

            return closestIndex;
        }

        //  ---------------------------------------------------------------------------------------
        public int NextPatrolPoint(int currentPatrolPoint)
        {
            // Wraps around the end of the route: with four points, index 3 is followed by 0.
            return (currentPatrolPoint + 1) % PatrolPoints.Count;
        }

        //  ---------------------------------------------------------------------------------------
        public static Patrol FindPatrol(string name)
        {
            Patrol patrol = new Patrol();

            //  ---------------------------------------------------------------------------------------
            for (int i = 0; i < s_PatrolSuffixes.Length; ++i)
            {
                // For the name "guard_patrol_1", this looks for props named exactly
                // "guard_patrol_1a", then "guard_patrol_1b", and so on.
                IEnumerable<Prop> props = World.Props.Where(x => Helper.Name(x) == name + s_PatrolSuffixes[i]);

                if (props.Count() <= 0)
                {
                    // This breaks instead of skipping, so a gap ends the route: props with
                    // suffixes a, b and d give a two-point route.
                    break;
                }

                // If several props share the name, only the first one found becomes the waypoint.
                Prop prop = props.First();
                if (prop == null)
                {
                    break;
                }

                patrol.PatrolPoints.Add
                (
                    new PatrolPoint
                    {
                        Location = prop.Position.Translation,
                        WaitMin = 1.0f,
                        WaitMax = 2.0f,
                        Animation = ""
                    }
                );
            }

            // Returning null instead of an empty route is what the patrol state's null check
            // relies on.
            if (patrol.PatrolPoints.Count == 0)
            {
                return null;
            }

            return patrol;
        }

        //  ---------------------------------------------------------------------------------------
        //  Internal
        //  ---------------------------------------------------------------------------------------
        List<PatrolPoint>       _PatrolPoints               = new List<PatrolPoint>();
        /// <summary>
        /// The order of this array sets the route order and caps a route at nine points.
        /// </summary>
        static string[]         s_PatrolSuffixes            = new string[] { "a", "b", "c", "d", "e", "f", "g", "h", "i" };
    }
}
