/*
 * Measures 2D vector angles in radians or degrees and tests which side of a directed line a point
 * lies on; the degree methods wrap the radian ones, and a vector shorter than 1E-06 gives an angle
 * of 0.
 */
namespace BelroTo.Mod
{
    using System;

    using global::BelroTo.Sdk.Internals;

    internal static partial class GeomHelper
    {
        #region Public Methods

        public static float Get2DAngleDifferenceInDegrees(this Vector2 aV, Vector2 bV)
        {
            return Mathf.Degrees(Get2DAngleDifference(aV, bV));
        }

        public static float Get2DAngleDifference(Vector2 aV, Vector2 bV)
        {
            // The guard runs before Normalize, so a zero-length input yields 0 instead of an angle
            // built from a zero vector.
            if (Math.Abs(aV.Length()) < 1E-06 || Math.Abs(bV.Length()) < 1E-06)
            {
                return 0;
            }

            return MathHelper.SafeAcos(aV.Normalize().Dot(bV.Normalize()));
        }

        /// <summary>
        /// A positive result means bV lies counterclockwise of aV, since the sign comes from the
        /// cross product.
        /// </summary>
        public static float GetSigned2DAngleDifference(Vector2 aV, Vector2 bV)
        {
            if (Math.Abs(aV.Length()) < 1E-06 || Math.Abs(bV.Length()) < 1E-06)
            {
                return 0;
            }

            // The result lies within -pi..pi. From an angle of 3 to one
            // of -3 it gives about 0.28.
            return (float) Math.Atan2((double) aV.X * bV.Y - (double) aV.Y * bV.X, (double) aV.X * bV.X + (double) aV.Y * bV.Y);
        }

        public static float Get2DAngleFromX(this Vector2 aV)
        {
            return Mathf.Atan2(aV.Y, aV.X);
        }

        public static float Get2DAngleFromY(Vector2 aV)
        {
            return Mathf.Atan2(aV.X, aV.Y);
        }

        public static float Get2DAngleInDegrees(Vector2 xy)
        {
            var angleDegrees = Mathf.Degrees(Get2DAngleFromY(xy));
            // Negative angles get 360 added, so -90 becomes 270 and the result lies in 0..360.
            return angleDegrees < 0 ? angleDegrees + 360 : angleDegrees;
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Uses the Z of the 2D cross product (b-a)×(point-a): a=(0,0), b=(1,0), point=(0,1) gives
        /// 1, so true; collinear points give false.
        /// </summary>
        public static bool IsLeft(Vector2 a, Vector2 b, Vector2 point)
        {
            return (b.X - a.X) * (point.Y - a.Y) - (b.Y - a.Y) * (point.X - a.X) > 0;
        }
        #endregion
    }
}
