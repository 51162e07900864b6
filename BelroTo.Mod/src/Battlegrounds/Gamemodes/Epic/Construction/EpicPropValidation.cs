/*
 * Decides whether a blueprint may be placed at a transform and returns the first failed check. The
 * footprint must not tilt more than 20 degrees. The prop's box must not intersect nearby props. It
 * must not overlap another player's ownership, unless both players share a faction with a non-zero
 * Id. A settlement base must also stay at least 70 units from any nearby ownership. Because the
 * checks run in that order, a placement failing several reports only the first.
 */
using System;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction
{
    class EpicPropValidation
    {

        private const float MaxSlope = 20f;
        private const int RadiusToCheck = 100;
        private const float MaxSettlementToOwnershipDistance = 70f;
        public static PropValidationResult ValidatePropPosition(Blueprint blueprint, Transform position, PropType type, EpicPlayer player)
        {
            // The four lower corners of the physics bounding box are put into world space with the
            // upright transform, then each is dropped onto the terrain height.
            Transform transform = TransformHelper.TurnPositionUpright(position);
            Vector3 backLeft = transform.ParentPos(blueprint.PhysicsBoundingVolume.BackLowerLeft);
            Vector3 backRight = transform.ParentPos(blueprint.PhysicsBoundingVolume.BackLowerRight);
            Vector3 frontLeft = transform.ParentPos(blueprint.PhysicsBoundingVolume.FrontLowerLeft);
            Vector3 frontRight = transform.ParentPos(blueprint.PhysicsBoundingVolume.FrontLowerRight);
            backLeft.Z = TerrainHelper.GetGroundHeight(World.Scene, backLeft, true);
            backRight.Z = TerrainHelper.GetGroundHeight(World.Scene, backRight, true);
            frontLeft.Z = TerrainHelper.GetGroundHeight(World.Scene, frontLeft, true);
            frontRight.Z = TerrainHelper.GetGroundHeight(World.Scene, frontRight, true);
            // The cross product of the two diagonals is the normal of the plane through the four
            // ground points. acos(|normal.Z|) is its tilt from vertical, and Abs accepts a normal
            // pointing either way. For example, |Z| = 0.9 gives about 25.8 degrees, which is over
            // MaxSlope and so fails.
            Vector3 diagonalA = backLeft - frontRight;
            Vector3 diagonalB = frontLeft - backRight;
            Vector3 normal = diagonalB.Cross(diagonalA);
            if (Mathf.Degrees(MathHelper.SafeAcos(Math.Abs(normal.Normalize().Z))) > MaxSlope)
                return PropValidationResult.WrongRotation;

            // Each of the next four normals comes from the two box edges meeting at one corner
            // (front-left, back-left, back-right, front-right). A single raised corner can
            // therefore fail even when the diagonal plane passes.
            normal = frontLeft - frontRight;
            normal = normal.Cross(backLeft - frontLeft);
            Vector3 normalized0 = normal.Normalize();

            normal = backRight - backLeft;
            normal = normal.Cross(backLeft - frontLeft);
            Vector3 normalized1 = normal.Normalize();

            normal = backRight - backLeft;
            normal = normal.Cross(frontRight - backRight);
            Vector3 normalized2 = normal.Normalize();
         
            normal = frontLeft - frontRight;
            normal = normal.Cross(frontRight - backRight);
            Vector3 normalized3 = normal.Normalize();

            if (Mathf.Degrees(MathHelper.SafeAcos(Math.Abs(normalized0.Z))) > MaxSlope)
                return PropValidationResult.WrongRotation;
            if (Mathf.Degrees(MathHelper.SafeAcos(Math.Abs(normalized1.Z))) > MaxSlope)
                return PropValidationResult.WrongRotation;
            if (Mathf.Degrees(MathHelper.SafeAcos(Math.Abs(normalized2.Z))) > MaxSlope)
                return PropValidationResult.WrongRotation;
            if (Mathf.Degrees(MathHelper.SafeAcos(Math.Abs(normalized3.Z))) > MaxSlope)
                return PropValidationResult.WrongRotation;
            // Collects props within RadiusToCheck of the transform's position, to test against the
            // box built from the unmodified transform.
            var propsAround = EpicHelper.GetPropsAroundPosition(position.Translation, new PropGridType[0],
              new PropGridType[] { PropGridType.SmallProps }, RadiusToCheck);
            // The same box is reused by the settlement-base check.
            var box = PropsHelper.GetPropBox(blueprint, position);
            if (propsAround.Any(prop => CheckPropIntersection(box, prop)))
            {
                return PropValidationResult.PropIntersects;
            }

            if (CheckOwnershipIntersection(blueprint, position, player))
            {
               return  PropValidationResult.OwnershipIntersects;
            }

            if (CheckSpecialCondition(type, box))
            {
                return PropValidationResult.Special;
            }

            return PropValidationResult.Ok;
        }

        /// <summary>
        /// Builds the other prop's box from its own blueprint and transform and tests the two as 3D
        /// polygons.
        /// </summary>
        public static bool CheckPropIntersection(Vector3[] box, PropGridCellObject propToCheck)
        {
            Vector3[] intersected = PropsHelper.GetPropBox(propToCheck.Blueprint,
                propToCheck.Transform);
            return GeomHelper.PolygonIntersectsPolygon3D(box, intersected );
        }

        /// <summary>
        /// The player's own ownerships are skipped. Another's is tolerated only if both have a
        /// faction, the player's faction Id is not 0, and the Ids match. Any other ownership,
        /// including one with no player, counts as an intersection.
        /// </summary>
        private static bool CheckOwnershipIntersection(Blueprint blueprint, Transform position, EpicPlayer player)
        {
            var intersecting = OwnershipGrid.IntersectedOwnerships(position, blueprint);
            foreach (EpicOwnership epicOwnership in intersecting)
            {
                if (epicOwnership.Player == player)
                {
                    continue;
                }

                if (player.Faction != null)
                {
                    if (epicOwnership.Player?.Faction != null && player.Faction.Id != 0 &&
                        (player.Faction?.Id == epicOwnership.Player?.Faction?.Id))
                    {
                        continue;
                    }
                }

               return true;
            }
            return false;
        }

        /// <summary>
        /// Only settlement-base types are tested, and returning true means failure. Ownerships are
        /// gathered from box[0]'s tile and the tiles GetNearbyTiles(2) returns. Distinct removes
        /// those seen on several tiles. Any polygon closer than 70 units, whoever owns it, fails;
        /// for example, a distance of 50 returns true.
        /// </summary>
        private static bool CheckSpecialCondition(PropType type, Vector3[] box)
        {
            if (type.HasGroup(GroupType.GroupSettlementBase))
            {
                return OwnershipGrid.Grid.GetTile(box[0])
                    .GetNearbyTiles(2)
                    .SelectMany(tile => tile.Ownerships)
                    .Distinct()
                    .Any(ownership => GeomHelper.DistancePolygonPolygon(ownership.Polygon.Vertices.ToArray(), box) <
                        MaxSettlementToOwnershipDistance);
            }

            return false;
        }
    }
}
