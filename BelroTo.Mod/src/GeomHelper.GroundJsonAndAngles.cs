namespace BelroTo.Mod
{
    using System;

    using Newtonsoft.Json.Linq;

    using global::BelroTo.Sdk.Internals;

    internal static partial class GeomHelper
    {
        #region Static Fields

        private static Random _random = new Random();

        #endregion

        #region Public Methods

        public static bool Vector2InBox(this Vector2 point, Vector2 lowerLeft, Vector2 upperRIght)
        {
            // Strict comparisons, so points on the edge are outside.
            return point.X > lowerLeft.X && point.X < upperRIght.X && point.Y > lowerLeft.Y
                   && point.Y < upperRIght.Y;
        }

        #endregion

        #region Public Methods

        internal static Vector3 ToGround(this Vector3 vector, bool terrainOnly = false)
        {
            return new Vector3(
                vector.X,
                vector.Y,
                TerrainHelper.GetGroundHeight(World.Scene, vector, terrainOnly));
        }

        internal static Vector3 ToGround(this Vector3 vector, PhysicsFilter filter)
        {
            return new Vector3(vector.X, vector.Y, TerrainHelper.GetGroundHeight(World.Scene, vector, filter));
        }

        internal static Vector3 ToGround(this Vector2 vector, bool terrainOnly = false)
        {
            return new Vector3(
                vector.X,
                vector.Y,
                TerrainHelper.GetGroundHeight(World.Scene, vector.XYY, terrainOnly));
        }

        public static Transform TransformFromJToken(this JToken token)
        {
            return new Transform(
                Quaternion.FromVectors(
                    token["Right"].Vector3FromJToken(),
                    token["Forward"].Vector3FromJToken(),
                    token["Up"].Vector3FromJToken()),
                token["Origin"].Vector3FromJToken());
        }

        public static Vector3 Vector3FromJToken(this JToken token)
        {
            return new Vector3
                       {
                           X = token["X"].ToObject<float>(),
                           Y = token["Y"].ToObject<float>(),
                           Z = token["Z"].ToObject<float>()
                       };
        }
        #endregion

        /// <summary>
        /// Expects degrees from -360 to 360. The result is the smaller unsigned gap, from 0 to 180.
        /// For 350 and 10 it gives 20.
        /// </summary>
        public static float AngleDifference(float angleA, float angleB)
        {
            if (angleA < 0)
            {
                angleA += 360;
            }

            if (angleB < 0)
            {
                angleB += 360;
            }

            var difference = Math.Abs(angleA - angleB);

            return difference <= 180f ? difference : 360f - difference;
        }

        /// <summary>
        /// This method will return the angle between 180 and -180
        /// This will tell you the direction you need to turn to get to the desiredAngle
        /// </summary>
        /// <param name="angleA">The angle in degress to turn from</param>
        /// <param name="angleB">The angle to turn to</param>
        /// <returns>the angle to turn to</returns>
        public static float GetAbsoluteAngleDifference(float angleA, float angleB)
        {
            if (angleA < 0)
            {
                angleA += 360;
            }

            if (angleB < 0)
            {
                angleB += 360;
            }

            var angleDiff = angleB - angleA;

            // Exactly opposite angles always give +180, never -180.
            if (Math.Abs(angleDiff) == 180)
            {
                return 180;
            }

            if (Math.Abs(angleDiff) <= 180)
            {
                return angleDiff;
            }
            else
            {
                // Wraps into -180..180. For 10 to 350 the difference is 340, giving -20.
                return angleDiff > 0 ? angleDiff - 360 : 360 + angleDiff;
            }
        }

        public static Vector2 Get2DVectorByAngleInDegrees(float angle)
        {
            // YX swaps the axes so that 0 degrees points along +Y, which matches
            // Get2DAngleInDegrees.
            return Vector2.FromPolar(Mathf.Radians(angle)).YX;
        }

        public static float GetAngleBetweenQuaternionsRadians(Quaternion a, Quaternion b)
        {
            // Get the quaternion representing the rotation that we nned to travel 
            // along to go from quaternion a to b:
            var amb = a.Local(b);
            double ambAngleRad;

            // Rounding can push W slightly past ±1, where Acos would return NaN. Such cases are
            // treated as no rotation.
            if (Math.Abs(amb.W) < 1f)
            {
                ambAngleRad = Math.Acos(amb.W) * 2;
            }
            else ambAngleRad = 0;

            // Keep the angle between 0 and 180 degrees, since quaternions calculate the angles in a 360-degree space
            return (float)(ambAngleRad > Math.PI ? Math.PI * 2 - ambAngleRad : ambAngleRad);
        }
        
        /// <summary>
        /// Gets the normal from side a to side b when facing in the direction a to b
        /// </summary>
        public static Vector2 GetNormal(Vector2 a, Vector2 b)
        {
            // Equal a and b give a zero segment, whose normalization has no direction.
            var segment = b - a;
            segment = segment.Normalize();
            return segment.Rotate90CW();
        }

        /// <summary>
        /// Gets the vertical angle difference between 2 vectors
        /// </summary>
        /// <param name="a">The target that the angle between (Ex: A target)</param>
        /// <param name="b">The source to get the angle difference from (Ex your player)</param>
        public static float GetVerticalAngleDifference(Vector3 a, Vector3 b)
        {
            var bVec = a - b;
            // This point lies at a's position, at b's height, so the angle between the two vectors
            // is the elevation from b to a.
            var straightBelowB = new Vector3(a.X, a.Y, b.Z) - b;
            return GetAngleDifference(bVec, straightBelowB);
        }
    }
}
