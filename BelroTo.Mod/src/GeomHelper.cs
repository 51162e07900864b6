/*
 * Small helpers: a squared planar distance from raw coordinates, the mean of a point list, and a
 * random point in a circle around a position drawn from the shared _random.
 */
namespace BelroTo.Mod
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using global::BelroTo.Sdk.Internals;

    internal static partial class GeomHelper
    {
        /// <summary>
        /// Returns the squared distance, arguments ordered x1, x2, y1, y2: (0, 3, 0, 4) gives 25.
        /// </summary>
        internal static float GetDistance(float x1, float x2, float y1, float y2)
        {
            // ReSharper disable once PossibleLossOfFraction
            return (x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2);
        }

        internal static Vector3 Vector3Average(List<Vector3> points)
        {
            // An empty list gives Vector3.Zero rather than dividing by a zero count.
            if (points.Count == 0)
            {
                return Vector3.Zero;
            }

            var x = points.Sum(n => n.X) / points.Count;
            var y = points.Sum(n => n.Y) / points.Count;
            var z = points.Sum(n => n.Z) / points.Count;
            return new Vector3(x, y, z);
        }

        internal static Vector3 GetRandomPositionInRadius(Vector3 position, float distance)
        {
            var angle = _random.NextFloat() * (float) Math.PI * 2f;
            // The square root spreads points evenly over the disc's area instead of bunching them
            // near the center; Z stays that of position.
            var dist = Mathf.Sqrt(_random.NextFloat()) * distance;
            // ReSharper disable once RedundantCast
            return position + new Vector3(
                       Vector2.FromPolar(
                           angle,
                           (Vector2) dist),
                       0);
        }
    }
}
