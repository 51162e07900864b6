using System;
using System.Linq;

using BelroTo.Common.HexagonMap;
using BelroTo.Sdk.Internals;
using System.Collections.Generic;

namespace BelroTo.Mod
{
    internal static class TransformHelper
    {
        #region Fields

        /// <summary>
        /// A shared Random instance. System.Random is not thread-safe, so calls must stay on one
        /// thread.
        /// </summary>
        private static Random _random = new Random();

        #endregion Fields

        #region Methods

        public static Transform AlignPosToGround(Transform initialPos, Blueprint blueprint)
        {
            //Turn position upright first
            Transform upright = TurnPositionUpright(initialPos);

            Vector3 backLowerLeft = upright.ParentPos(blueprint.PhysicsBoundingVolume.BackLowerLeft);
            Vector3 backLowerRight = upright.ParentPos(blueprint.PhysicsBoundingVolume.BackLowerRight);
            Vector3 frontLowerLeft = upright.ParentPos(blueprint.PhysicsBoundingVolume.FrontLowerLeft);
            Vector3 frontLowerRight = upright.ParentPos(blueprint.PhysicsBoundingVolume.FrontLowerRight);

            //Align bounding corners with ground
            backLowerLeft.Z = TerrainHelper.GetGroundHeight(World.Scene, backLowerLeft, true);
            backLowerRight.Z = TerrainHelper.GetGroundHeight(World.Scene, backLowerRight, true);
            frontLowerLeft.Z = TerrainHelper.GetGroundHeight(World.Scene, frontLowerLeft, true);
            frontLowerRight.Z = TerrainHelper.GetGroundHeight(World.Scene, frontLowerRight, true);

            //Gets vectors from corner to corner on both axes
            Vector3 a = frontLowerLeft - backLowerRight;
            Vector3 b = backLowerLeft - frontLowerRight;

            //Get Z-axis
            Vector3 forward = b.Cross(a).Normalize();

            //Get X-axis
            Vector3 right = forward.Cross(backLowerRight - backLowerLeft).Normalize();

            //Get Y-axis
            Vector3 up = right.Cross(forward).Normalize();

            //Creates new rotation based on center of all corners
            return new Transform(
                Quaternion.FromVectors(
                    up,
                    right,
                    forward),
                    upright.Translation,
                    upright.Scaling);
        }

        public static Transform GetTransform(this EdgeCoordinates coords, float forward = 0)
        {
            Transform edgeTransform;

            //Get directional rotation
            Transform transform = Transform.Identity;
            // The base turn is -π/6 (30°) and each hex edge direction adds -π/3 (60°). Direction
            // 2, for example, gives -150°.
            transform = transform.RotateUp(-1f * Mathf.Pi * 0.5f / 3f);
            edgeTransform = transform.RotateUp(-1f * Mathf.Pi / 3f * coords.Direction);

            if (forward != 0)
            {
                // Translate is applied after rotation, so the move follows the rotated facing
                // direction.
                edgeTransform = edgeTransform.Translate(edgeTransform.Forward * forward);
            }

            return edgeTransform;
        }

        public static float AlignZPosToGround(Transform initialPos, Blueprint blueprint)
        {
            //Turn position upright first
            Transform upright = TurnPositionUpright(initialPos);

            Vector3 backUpperRight = upright.ParentPos(blueprint.PhysicsBoundingVolume.FrontUpperLeft);
            Vector3 backUpperLeft = upright.ParentPos(blueprint.PhysicsBoundingVolume.BackUpperRight);
            Vector3 frontLowerRight = upright.ParentPos(blueprint.PhysicsBoundingVolume.FrontLowerRight);
            Vector3 frontLowerLeft = upright.ParentPos(blueprint.PhysicsBoundingVolume.BackLowerLeft);

            // The lowest of the four corner ground heights is used, so on a slope the object rests
            // at its lowest corner and its uphill side sinks into the terrain.
            float height = new[] {
                TerrainHelper.GetGroundHeight(World.Scene, backUpperRight, false),
                TerrainHelper.GetGroundHeight(World.Scene, backUpperLeft, false),
                TerrainHelper.GetGroundHeight(World.Scene, frontLowerRight, false),
                TerrainHelper.GetGroundHeight(World.Scene, frontLowerLeft, false)
        }.Min();
            return height;
        }

        /// <summary>
        /// Removes pitch and roll and keeps only the heading around world Up, along with
        /// translation and scale.
        /// </summary>
        public static Transform TurnPositionUpright(this Transform pos)
        {
            Vector3 forward = pos.Forward;
            Vector3 right = pos.Right;
            Vector3 up = Vector3.Up;

            // A forward vector pointing straight up or down has no horizontal heading. Right is
            // flattened instead, and the cross product rebuilds forward, which avoids normalizing
            // a zero vector. If both are vertical, the result is NaN.
            if (forward.X != 0 || forward.Y != 0)
            {
                forward.Z = 0;
                forward = forward.Normalize();
                right = forward.Cross(up);
            }
            else
            {
                right.Z = 0;
                right = right.Normalize();
                forward = right.Cross(up);
            }


            return new Transform(
                Quaternion.FromVectors(
                    right,
                    forward,
                    up),
                pos.Translation,
                pos.Scaling);
        }

        public static Transform GetAlignedToGround(this Transform pos, bool terrainOnly = true)
        {
            Quaternion rot = pos.Rotation;
            Vector3 loc = pos.Translation;

            return new Transform(rot,
                new Vector3(loc.XY, TerrainHelper.GetGroundHeight(World.Scene, pos.Translation, terrainOnly)),
                pos.Scaling);
        }

        /// <summary>
        /// The angle from the heading of a to the direction toward b, in degrees, in the XY plane
        /// only. The result can fall anywhere in (-360, 360) because the two atan2 results are not
        /// wrapped. b defaults to the origin.
        /// </summary>
        public static float GetZAngle(Transform a, Vector3 b = default(Vector3))
        {
            float angle = Mathf.Degrees((float)(Math.Atan2(
                a.Translation.Y + a.Forward.Y - a.Translation.Y,
                a.Translation.X + a.Forward.X - a.Translation.X)
                - Math.Atan2(b.Y - a.Translation.Y, b.X - a.Translation.X)));

            return angle;
        }

        /// <summary>
        /// Any direction value other than 1 or 2, including the 3 used below, compares forward
        /// vectors.
        /// </summary>
        public static double GetAngleDifference(Transform a, Transform b, int direction)
        {
            //up = 1; right = 2; otherwise forward
            Vector3 dirA, dirB;

            if (direction == 1)
            {
                dirA = a.Up;
                dirB = b.Up;
            }
            else if (direction == 2)
            {
                dirA = a.Right;
                dirB = b.Right;
            }
            else
            {
                dirA = a.Forward;
                dirB = b.Forward;
            }

            double result = GeomHelper.GetAngleDifferenceInDegrees(dirA, dirB);

            return result;
        }

        public static double GetZAngleDifference(Transform a, Transform b)
        {
            return GetAngleDifference(a, b, 3);
        }

        /// <summary>
        /// Gets the distance between two transforms.
        /// </summary>
        /// <param name="a">The first transform (or position).</param>
        /// <param name="b">The second transform (or position).</param>
        /// <param name="ignoreZ">If set to <c>true</c> the findings Z-distance is considered to 0.</param>
        /// <returns>Distance between the two transforms/positions</returns>
        public static float GetDistance(this Transform a, Transform b, bool ignoreZ = false)
        {
            return GeomHelper.GetDistance(a.Translation, b.Translation, ignoreZ);
        }

        /// <summary>
        /// Gets the distance between two transforms.
        /// </summary>
        /// <param name="a">The first transform (or position).</param>
        /// <param name="b">The second transform (or position).</param>
        /// <param name="ignoreZ">If set to <c>true</c> the findings Z-distance is considered to 0.</param>
        /// <returns>Distance between the two transforms/positions</returns>
        public static float GetDistance(this Transform a, Vector3 b, bool ignoreZ = false)
        {
            return GeomHelper.GetDistance(a.Translation, b, ignoreZ);
        }

        /// <summary>
        /// Gets the distance between two transforms.
        /// </summary>
        /// <param name="a">The first transform (or position).</param>
        /// <param name="b">The second transform (or position).</param>
        /// <param name="ignoreZ">If set to <c>true</c> the findings Z-distance is considered to 0.</param>
        /// <returns>Distance between the two transforms/positions</returns>
        public static float GetDistance(Vector3 a, Transform b, bool ignoreZ = false)
        {
            return GeomHelper.GetDistance(a, b.Translation, ignoreZ);
        }

        /// <summary>
        /// Move transform/position to local direction of another
        /// </summary>
        /// <param name="a">The base coordinate transform</param>
        /// <param name="b">The offset relative to the base coordinate transform</param>
        /// <param name="ignoreZ">If set to <c>true</c> the z-Axis is ignored; no change to the z-Axis of the base coordinates.</param>
        /// <returns>The moved transform</returns>
        public static Transform MoveLocal(Transform a, Transform b, bool ignoreZ = false)
        {
            return MoveLocal(a, b.Translation, ignoreZ);
        }

        /// <summary>
        /// Move transform/position to local direction of another
        /// </summary>
        /// <param name="a">The base coordinate transform</param>
        /// <param name="b">The offset relative to the base coordinate transform</param>
        /// <param name="ignoreZ">If set to <c>true</c> the z-Axis is ignored; no change to the z-Axis of the base coordinates.</param>
        /// <returns>The moved transform</returns>
        public static Transform MoveLocal(Transform a, Vector3 b, bool ignoreZ = false)
        {
            // Each step uses the current axes of a. Translate does not rotate, so the axes stay
            // the same and the order of steps does not change the result.
            a = a.Translate(a.Right * b.X);
            a = a.Translate(a.Forward * b.Y);
            if (!ignoreZ)
            {
                a = a.Translate(a.Up * b.Z);
            }

            return a;
        }

        /// <summary>
        /// Move a position to a location relative to the base position
        /// </summary>
        /// <param name="basePosition">The base position to move from.</param>
        /// <param name="offset">The offset relative to the base position.</param>
        /// <returns>the moved position</returns>
        public static Transform ToGlobal(Transform basePosition, Vector3 offset)
        {
            return MoveLocal(basePosition, offset, false);
        }

        /// <summary>
        /// Move a position to a location relative to the base position
        /// </summary>
        /// <param name="basePosition">The base position to move from.</param>
        /// <param name="offsetPosition">The offset relative to the base position.</param>
        /// <returns>the moved position</returns>
        public static Transform ToLocal(Transform basePosition, Transform offsetPosition)
        {
            // The offset is negated and applied along the axes of the base, so the output is the
            // base moved by -offset and not a true inverse transform.
            offsetPosition = MoveLocal(basePosition, offsetPosition.Translation * -1.0f, false);
            return offsetPosition;
        }

        /// <summary>
        /// If the rotation is not finite then return the same position without rotation.
        /// </summary>
        /// <param name="addPos">the position</param>
        /// <returns>cleaned position</returns>
        internal static Transform CleanPosition(this Transform addPos)
        {
            if (!addPos.Rotation.IsFinite)
            {
                return new Transform(addPos.Translation);
            }
            return addPos.FaceForward(addPos.Forward);
        }

        /// <summary>
        /// Changes for a given preobject position the calculation order of the coordinate vectors
        /// </summary>
        /// <param name="transform">the transform which coordinates should be changed</param>
        /// <param name="x">value of new vector x</param>
        /// <param name="y">value of new vector y</param>
        /// <param name="z">value of new vector z</param>
        /// <returns>changed position</returns>
        public static Transform ChangeForwardDirection(this Transform transform, int x, int y, int z)
        {
            //Direction Calculation

            //set Vector.X
            Vector3 vx;
            if(x == 0)
                vx = transform.Right;
            else if (x == 1)
                vx = transform.Forward;
            else if (x == 2)
                vx = transform.Up;
            else
                throw new InvalidOperationException();

            //set Vector.Y
            Vector3 vy;
            if (y == 0)
                vy = transform.Right;
            else if (y == 1)
                vy = transform.Forward;
            else if (y == 2)
                vy = transform.Up;
            else
                throw new InvalidOperationException();

            //set Vector.Z
            Vector3 vz;
            if (z == 0)
                vz = transform.Right;
            else if (z == 1)
                vz = transform.Forward;
            else if (z == 2)
                vz = transform.Up;
            else
                throw new InvalidOperationException();

            return new Transform(Quaternion.FromVectors(vx, vy, vz), transform.Translation, transform.Scaling);
        }

        public static Vector3 Vectors(this Transform transform, int axisIndex)
        {
            if (axisIndex == 0)
                return transform.Right;
            else if (axisIndex == 1)
                return transform.Forward;
            else if (axisIndex == 2)
                return transform.Up;
            else
                throw new Exception("invalid axis: " + axisIndex);
        }

        internal static Vector3 GetGroundAlignment(Transform position, float forward, float side)
        {
            position = TransformHelper.TurnPositionUpright(position);

            // Corners are lifted 1 unit along Up before sampling, but Z is overwritten by the
            // ground height right after. In effect only the XY offsets of forward and side matter.
            Vector3 vectorBehindLeft = position.Translation - position.Forward * forward - position.Right * side + position.Up * 1f;
            Vector3 vectorBehindRight = position.Translation - position.Forward * forward + position.Right * side + position.Up * 1f;
            Vector3 vectorFrontLeft = position.Translation + position.Forward * forward - position.Right * side + position.Up * 1f;
            Vector3 vectorFrontRight = position.Translation + position.Forward * forward + position.Right * side + position.Up * 1f;

            vectorBehindLeft.Z = TerrainHelper.GetGroundHeight(World.Scene, vectorBehindLeft, false);
            vectorBehindRight.Z = TerrainHelper.GetGroundHeight(World.Scene, vectorBehindRight, false);
            vectorFrontLeft.Z = TerrainHelper.GetGroundHeight(World.Scene, vectorFrontLeft, false);
            vectorFrontRight.Z = TerrainHelper.GetGroundHeight(World.Scene, vectorFrontRight, false);

            // The sum of the cross products of consecutive corners, taken around the loop, is a
            // polygon area normal (Newell's method). It stays stable when the four sampled ground
            // points are not coplanar.
            return (vectorBehindLeft.Cross(vectorBehindRight) +
                vectorBehindRight.Cross(vectorFrontRight) +
                vectorFrontRight.Cross(vectorFrontLeft) +
                vectorFrontLeft.Cross(vectorBehindLeft)).Normalize();
        }

        internal static Transform GetAgentAlignmentToGround(Agent agent, float forward, float side)
        {
            Transform turnedAgent = agent.CleanPos();

            Vector3 groundVector = GetGroundAlignment(turnedAgent, forward, side);

            Vector3 forwardNew, rightNew;

            Vector3 interim = turnedAgent.Forward;

            // forward × groundNormal gives the new right axis, and normal × right gives a forward
            // lying in the ground plane. This keeps the agent's heading while tilting it onto the
            // slope. It fails (NaN) if the forward vector is parallel to the ground normal.
            interim = interim.Cross(groundVector);

            rightNew = interim.Normalize();

            interim = groundVector.Cross(rightNew);

            forwardNew = interim.Normalize();

            // The result is the aligned rotation expressed relative to the agent's upright pose,
            // with translation cleared, so it is a pure tilt delta.
            return turnedAgent.Local(turnedAgent.ReplaceRotation(Quaternion.FromVectors(rightNew, forwardNew, groundVector))).ClearTranslation();
        }

        internal static Transform GetAgentAlignmentToGround(Agent agent, float forwardDistance)
        {
            Transform turnedAgent = agent.CleanPos();

            Transform result = turnedAgent;

            Vector3 backUpperRight = turnedAgent.Translation - turnedAgent.Forward * forwardDistance + turnedAgent.Up * 1f;
            Vector3 frontLowerLeft = turnedAgent.Translation + turnedAgent.Forward * forwardDistance + turnedAgent.Up * 1f;

            backUpperRight.Z = TerrainHelper.GetGroundHeight(World.Scene, backUpperRight, false);
            frontLowerLeft.Z = TerrainHelper.GetGroundHeight(World.Scene, frontLowerLeft, false);

            // LookAt from the rear ground point to the front one pitches along the slope only;
            // there is no side roll. As above, the result is a local rotation delta without
            // translation.
            Transform rearGround = turnedAgent.ReplaceTranslation(backUpperRight);
            result = result.Local(rearGround.LookAt(frontLowerLeft));

            return result.ClearTranslation();
        }

        public static Transform CleanPos(this Agent agent)
        {
            return agent.Position.LookTo(agent.LookDir).TurnPositionUpright();
        }

        internal static Transform MergeTransform(this Transform pos1, Transform pos2, float percentage)
        {
            if (percentage <= 0)
                return pos1;

            if (percentage >= 1)
                return pos2;

            // NLerp interpolates rotation linearly and then normalizes, which is not constant
            // angular speed. Percentages outside [0, 1] are clamped by the early returns.
            Quaternion rot = pos1.Rotation.NLerp(pos2.Rotation, percentage);
            Vector3 loc = pos1.Translation.Lerp(pos2.Translation, percentage);
            Vector3 scale = pos1.Scaling.Lerp(pos2.Scaling, percentage);
            return new Transform(rot, loc, scale);
        }
    

        /// <summary>
        /// Given an array of transforms and an array of weights
        /// evaluate a weighted average position.
        /// </summary>
        /// <param name="pos">The transforms.</param>
        /// <param name="weight">Float-array of the same size as pos</param>
        /// <returns>A weighted average position</returns>
        internal static Transform MergeTransform(Transform[] pos, float[] weight)
        {
            Quaternion rot = new Quaternion();
            Vector3 loc = new Vector3();
            Vector3 scale = new Vector3();

            //normalize weights
            weight = weight.Select(x => x / weight.Sum()).ToArray();

            // pos and weight must have the same length; a shorter weight array throws
            // IndexOutOfRange. Quaternions are summed component-wise and only renormalized by
            // CleanPosition. This averages well only when the rotations are close and lie on the
            // same hemisphere.
            for (int i = 0; i < pos.Length; i++)
            {
                loc += pos[i].Translation * weight[i];
                rot += pos[i].Rotation * weight[i];
                scale += pos[i].Scaling * weight[i];
            }

            // The weighted quaternion sum is not unit length. A non-finite one collapses to
            // translation only, otherwise FaceForward rebuilds a rotation from the forward vector.
            return CleanPosition(new Transform(rot,loc,scale));
        }

        /// <summary>
        /// Given an array of transforms
        /// evaluate a weighted average position.
        /// </summary>
        /// <param name="pos">The transforms.</param>
        /// <returns>A weighted average position</returns>
        internal static Transform MergeTransform(Transform[] pos)
        {
            Quaternion rot = new Quaternion();
            Vector3 loc = new Vector3();
            Vector3 scale = new Vector3();

            // An empty array gives weight = infinity but the loop never runs, so the result is a
            // zero translation and zero scale.
            float weight = 1.0f / pos.Length;

            for (int i = 0; i < pos.Length; i++)
            {
                loc += pos[i].Translation * weight;
                rot += pos[i].Rotation * weight;
                scale += pos[i].Scaling * weight;
            }

            return CleanPosition(new Transform(rot, loc, scale));
        }

        /// <summary>
        /// Rotate a transform along the defined axis 
        /// </summary>
        /// <param name="transform">The transform to transform.</param>
        /// <param name="angle">The angle.</param>
        /// <param name="axis">The axis: right=0, forward=1, up=2</param>
        /// <returns>the modified transform</returns>
        public static Transform RotateAxis(this Transform transform, int axis, float angle)
        {
            // Axis values outside 0 to 2 return the transform unchanged instead of throwing,
            // unlike Vectors and ChangeForwardDirection.
            if(axis == 0)
                transform = transform.RotateRight(angle);

            if(axis == 1)
                transform = transform.RotateForward(angle);

            if(axis == 2)
                transform = transform.RotateUp(angle);

            return transform;
        }

        /// <summary>
        /// Rotates a transform around an arbitrary axis vector.
        /// </summary>
        /// <param name="transform">The transform to rotate.</param>
        /// <param name="vector">The normalized rotation axis.</param>
        /// <param name="angle">The angle in radians.</param>
        /// <param name="ignoreZ">If set to <c>true</c> the axis is flattened to the XY-plane unless it points straight up or down.</param>
        /// <returns>the rotated transform</returns>
        public static Transform RotateAroundVector(this Transform transform, Vector3 vector, float angle, bool ignoreZ = false)
        {
            float cos = Mathf.Cos(angle);
            float sin = Mathf.Sin(angle);

            // A vertical axis (|Z| = 1) is kept as is, because flattening it would normalize a
            // zero vector.
            if (ignoreZ && Math.Abs(vector.Z) < 1f)
            {
                vector.Z = 0;
                vector = vector.Normalize();
            }

            //Rows of the rotation matrix
            Vector3 row1 = new Vector3(cos + Mathf.Pow(vector.X, 2f) * (1f - cos),
                                       vector.X * vector.Y * (1f - cos) - vector.Z * sin,
                                       vector.X * vector.Z * (1f - cos) + vector.Y * sin);
            Vector3 row2 = new Vector3(vector.X * vector.Y * (1f - cos) + vector.Z * sin,
                                       cos + Mathf.Pow(vector.Y, 2f) * (1f - cos),
                                       vector.Z * vector.Y * (1f - cos) - vector.X * sin);
            Vector3 row3 = new Vector3(vector.X * vector.Z * (1f - cos) - vector.Y * sin,
                                       vector.Y * vector.Z * (1f - cos) + vector.X * sin,
                                       cos + Mathf.Pow(vector.Z, 2f) * (1f - cos));

            Vector3 rightNew = MultiplyByRows(transform.Right, row1, row2, row3);
            Vector3 forwardNew = MultiplyByRows(transform.Forward, row1, row2, row3);
            Vector3 upNew = MultiplyByRows(transform.Up, row1, row2, row3);

            return new Transform(Quaternion.FromVectors(rightNew, forwardNew, upNew), transform.Translation, transform.Scaling);
        }

        /// <summary>
        /// Multiplies v by the columns of the rows given, i.e. by the transpose of the matrix. This
        /// rotates by -angle relative to the usual row form.
        /// </summary>
        private static Vector3 MultiplyByRows(Vector3 v, Vector3 row1, Vector3 row2, Vector3 row3)
        {
            return new Vector3(v.X * row1.X + v.Y * row2.X + v.Z * row3.X,
                               v.X * row1.Y + v.Y * row2.Y + v.Z * row3.Y,
                               v.X * row1.Z + v.Y * row2.Z + v.Z * row3.Z);
        }

        /// <summary>
        /// Creates a position on the ground which is roughly aligned with the terrains normales. This uses four correction
        /// vectors for calculation.
        /// </summary>
        /// <param name="pos"> the initial position which should be transformed.</param>
        /// <param name="forwardDistance"> the given forward vector, which is used for calculation</param>
        /// <param name="sideDistance"> the given side vector, which is used for calculation</param>
        /// <param name="offset">offsets the position to prevent intersecting meshes.</param>
        public static Transform GetTransformGroundAlignment(this Transform pos, float forwardDistance, float sideDistance, bool offset = false)
        {
            // Positive forwardDistance is labelled rear here, so the "forward" derived below comes
            // from the rear-left to rear-right edge and not from this sign.
            Vector3 rearLeft = pos.ParentPos(new Vector3(-sideDistance, forwardDistance, 0));
            Vector3 rearRight = pos.ParentPos(new Vector3(sideDistance, forwardDistance, 0));
            Vector3 frontLeft = pos.ParentPos(new Vector3(-sideDistance, -forwardDistance, 0));
            Vector3 frontRight = pos.ParentPos(new Vector3(sideDistance, -forwardDistance, 0));

            rearLeft.Z = TerrainHelper.GetGroundHeight(World.Scene, rearLeft, true);
            rearRight.Z = TerrainHelper.GetGroundHeight(World.Scene, rearRight, true);
            frontLeft.Z = TerrainHelper.GetGroundHeight(World.Scene, frontLeft, true);
            frontRight.Z = TerrainHelper.GetGroundHeight(World.Scene, frontRight, true);

            // GetGroundHeight is treated as returning float.MinValue when no ground is found. Such
            // a corner keeps the input height, so one missing sample tilts the plane instead of
            // making it NaN.
            if (rearLeft.Z <= float.MinValue)
            {
                rearLeft.Z = pos.Translation.Z;
            }
            if (rearRight.Z <= float.MinValue)
            {
                rearRight.Z = pos.Translation.Z;
            }
            if (frontLeft.Z <= float.MinValue)
            {
                frontLeft.Z = pos.Translation.Z;
            }
            if (frontRight.Z <= float.MinValue)
            {
                frontRight.Z = pos.Translation.Z;
            }

            Vector3 backVec = rearLeft - frontRight;
            Vector3 sideVec = frontLeft - rearRight;

            Vector3 upVec = backVec.Cross(sideVec).Normalize();
            Vector3 forwardVec = upVec.Cross(rearRight - rearLeft).Normalize();
            Vector3 rightVec = forwardVec.Cross(upVec).Normalize();

            // Two corners landing on the same point make a cross product zero, and normalizing it
            // gives NaN. Checking X alone is enough because every component goes NaN together, and
            // the input is then returned unchanged.
            if (float.IsNaN(upVec.X) || float.IsNaN(forwardVec.X) || float.IsNaN(rightVec.X))
            {
                return pos;
            }

            Vector3 location = pos.Translation;
            if (offset)
            {
                // Each offset is how far the unrotated corner sits above the ground under it.
                // Subtracting the smallest one lowers the object until its highest-lying corner
                // touches the ground. For example, offsets 0.5, 0.2, -0.1 and 0.3 lower Z by -0.1,
                // which raises it by 0.1.
                float offsetA = pos.ParentPos(new Vector3(-sideDistance, forwardDistance, 0)).Z - rearLeft.Z;
                float offsetB = pos.ParentPos(new Vector3(sideDistance, forwardDistance, 0)).Z - rearRight.Z;
                float offsetC = pos.ParentPos(new Vector3(-sideDistance, -forwardDistance, 0)).Z - frontLeft.Z;
                float offsetD = pos.ParentPos(new Vector3(sideDistance, -forwardDistance, 0)).Z - frontRight.Z;
                location.Z -= Math.Min(offsetA, Math.Min(offsetB, Math.Min(offsetC, offsetD)));
            }
            return new Transform(Quaternion.FromVectors(rightVec, forwardVec, upVec),
                                 location,
                                 pos.Scaling);
        }

        public static Transform GetRandomTransform(Vector3 center, float radius)
        {
            // Sampled in a square of side 2·radius, not a disc, so corners reach radius·√2 from
            // the center. Z is set by the ground lookup that follows.
            Vector3 result = new Vector3(MathHelper.GetRandomNumber(_random, center.X - radius, center.X + radius), MathHelper.GetRandomNumber(_random, center.Y - radius, center.Y + radius), 0);

            return new Transform(result).GetAlignedToGround(true);
        }

        public static float GetGroundAngleHorizontal(Transform pos, float checkDistance)
        {
            Transform cleanPos = CleanPosition(pos);
            // Left minus right ground height over a 2·checkDistance baseline. For example, 1 unit
            // of drop over a baseline of 4 gives atan(0.25), about 14°, assuming Get2DAngleFromX
            // measures from the X axis.
            float height = TerrainHelper.GetGroundHeight(World.Scene, cleanPos.Translation - cleanPos.Right * checkDistance, false) -
                           TerrainHelper.GetGroundHeight(World.Scene, cleanPos.Translation + cleanPos.Right * checkDistance, false);
            float angle = GeomHelper.Get2DAngleFromX(new Vector2(checkDistance * 2f, height));
            return angle;
        }

        public static float GetGroundAngleVertical(Transform pos, float checkDistance)
        {
            Transform cleanPos = CleanPosition(pos);
            // Front minus rear, so ground rising ahead gives a positive angle.
            float height = TerrainHelper.GetGroundHeight(World.Scene, cleanPos.Translation + cleanPos.Forward * checkDistance, false) -
                           TerrainHelper.GetGroundHeight(World.Scene, cleanPos.Translation - cleanPos.Forward * checkDistance, false);
            float angle = GeomHelper.Get2DAngleFromX(new Vector2(checkDistance * 2f, height));
            return angle;
        }

        /// <summary>
        /// Gets how close a point lies to min relative to max, based on its distances to both.
        /// </summary>
        /// <param name="point">the point to check.</param>
        /// <param name="min">the first reference point.</param>
        /// <param name="max">the second reference point.</param>
        /// <returns>distance to max divided by the sum of both distances.</returns>
        public static float GetRelativePercentage(Vector2 point, Vector2 min, Vector2 max)
        {
            float distance1 = (point - min.XY).Length();
            float distance2 = (point - max.XY).Length();

            // Returns 1 at min and 0 at max. If point, min and max coincide, the result is 0/0 =
            // NaN.
            return distance2 / (distance1 + distance2);
        }

        public static float GetUpRotation(this Transform transform)
        {
            // Heading around the up axis in radians, between -PI and PI
            Vector2 normalized = transform.Forward.XY.Normalize();
            // Heading measured from +Y, with positive angles turning toward -X. A forward vector
            // that is straight vertical normalizes to NaN.
            return Mathf.Atan2(-normalized.X, normalized.Y);
        }

        public static IEnumerable<Agent> GetAgentInRange(this Vector3 origin, float distance, bool exact = false)
        {
            // The cell grid is used when it exists. Otherwise there is a linear scan with full 3D
            // distance, and exact is ignored.
            if (BelroTo.Game.LogicAgentCellGrid != null)
                return BelroTo.Game.LogicAgentCellGrid.AgentsInRange(origin, distance, exact);
            return World.Agents.Where(x => (x.Position.Translation - origin).Length() <= distance);
        }

        public static float GetRightRotation(this Transform transform)
        {
            // Angle in radians between the forward vector and its horizontal projection
            Vector3 forward_xy = new Vector3(transform.Forward.XY.Normalize(), 0);
            Vector3 forward = transform.Forward;
            // SafeAcos is presumably clamped against dot products slightly above 1 from rounding.
            // The result is pitch magnitude only, in [0, π/2], with no sign.
            return MathHelper.SafeAcos(forward_xy.Dot(forward));
        }

        public static bool WithinBounds(this Transform transform)
        {
            Vector3 tf = transform.Translation;
            // Strict comparisons, so a point exactly on a bound counts as outside.
            return (tf.X > MapLoader.MinBound.X &&
                tf.X < MapLoader.MaxBound.X &&
                tf.Y > MapLoader.MinBound.Y &&
                tf.Y < MapLoader.MaxBound.Y &&
                tf.Z > MapLoader.MinBound.Z &&
                tf.Z < MapLoader.MaxBound.Z);
        }

        #endregion Methods
    }
}
