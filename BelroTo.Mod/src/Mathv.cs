/*
 * Applies each Mathf function to X, Y and Z separately and returns a new vector. Clamp uses
 * per-axis bounds, so (5,-5,0.5) clamped between (0,0,0) and (1,1,1) gives (1,0,0.5).
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// Per-component versions of Mathf for vectors.
    /// </summary>
    public static class Mathv
    {
        public static Vector3 Clamp(Vector3 value, Vector3 min, Vector3 max)
        {
            return new Vector3(Mathf.Clamp(value.X, min.X, max.X), Mathf.Clamp(value.Y, min.Y, max.Y), Mathf.Clamp(value.Z, min.Z, max.Z));
        }

        public static Vector3 Radians(Vector3 degrees)
        {
            return new Vector3(Mathf.Radians(degrees.X), Mathf.Radians(degrees.Y), Mathf.Radians(degrees.Z));
        }

        public static Vector3 Round(Vector3 value)
        {
            return new Vector3(Mathf.Round(value.X), Mathf.Round(value.Y), Mathf.Round(value.Z));
        }
    }
}
