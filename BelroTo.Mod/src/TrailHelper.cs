/*
 * Squared-distance proximity tests for trail points that compare only X and Y. maxDistance is
 * squared so no square root is taken.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod {
    public static class TrailHelper {
        public static bool CloserThanSqr( this Trail.TrailPoint element, Vector3 position, float maxDistance ) {
            return element.CloserThanSqr( position.XY, maxDistance );
        }

        public static bool CloserThanSqr( this Trail.TrailPoint element, Vector2 position, float maxDistance ) {
            return ( element.p - position.XY ).LengthSqr() < maxDistance * maxDistance;
        }
    }
}
