/*
 * Keeps claimed ownership areas in a tile grid and answers whether positions or props lie inside
 * one. The constructor publishes the instance in the static Grid, which the static queries use, so
 * a grid must be built before they are called. On the server, OnPlayerTileSwitching sends a player
 * the ownerships that come within two tiles when the player changes tile. On the client,
 * OnPlayerTileSwitchClient drops ownerships, with their entities, that are no longer within that
 * range. Prop queries test four corners of the prop's physics bounding volume against ownership
 * polygons.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
using static BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction.EpicNetworkOwnership;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using PlayerNetwork = BelroTo.Sdk.Internals.Network.Player;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid
{
    internal class OwnershipGrid : AbstractGrid<EpicOwnership, OwnershipGrid, OwnershipGridTile>
    {
        /// <summary>
        /// Holds the last constructed instance; it is set after the base constructor has already
        /// built all tiles.
        /// </summary>
        public static OwnershipGrid           Grid;
        /// <summary>
        /// Tile radius of the synchronized neighborhood, which covers a 5 by 5 block around the
        /// player's tile.
        /// </summary>
        public const  int                     NetworkTileDistance = 2;
        public        Dictionary<EpicOwnership, Entity>  Entities = new Dictionary<EpicOwnership, Entity>();
        public        OwnershipGrid()
        {
            Grid = this;
        }
        protected override OwnershipGridTile CreateTile(GridCoordinate coordinate)
        {
            OwnershipGridTile tile = new OwnershipGridTile(coordinate, this);
            return tile;
        }

        /// <summary>
        /// A tile id of -1 stands for no tile and gives an empty set. Only ownerships near the new
        /// tile and not near the old one are sent, so ownerships already in range are not sent
        /// again.
        /// </summary>
        public void OnPlayerTileSwitching(PlayerNetwork player, int oldTileId, int newTileId)
        {
            List<EpicOwnership> allOwnershipsInNewProximity = (newTileId != -1
                ? Tiles[newTileId].GetNearbyTiles(NetworkTileDistance)
                : new List<OwnershipGridTile>()).SelectMany(tile => tile.Ownerships).Distinct().ToList();

            List<EpicOwnership> onlyInNewProximityOwnerships = allOwnershipsInNewProximity
                .Except((oldTileId != -1
                    ? Tiles[oldTileId].GetNearbyTiles(NetworkTileDistance)
                    : new List<OwnershipGridTile>()).SelectMany(tile => tile.Ownerships).Distinct()).ToList();

            EpicPlayer epicPlayer = BelroTo.EpicMode.Server.GetEpicPlayer(player);
            foreach (EpicOwnership ownership in onlyInNewProximityOwnerships)
            {
                // An ownership shows as friendly when the player owns it, or when both share a
                // faction whose id is non-zero. A player with no faction, or with faction id 0,
                // sees only their own ownerships as friendly.
                bool displayAsFriendly = epicPlayer == ownership.Player || (epicPlayer.Faction?.Id ?? 0L) != 0L && epicPlayer.Faction?.Id == ownership.Player.Faction?.Id;
                SyncOwnership.SendToClient(player, displayAsFriendly, ownership.LocalId, ownership.Polygon);
            }
        }
        public void OnPlayerTileSwitchClient()
        {
            // The first of the client's current tiles is the center of the range that is kept.
            List<EpicOwnership> allOwnershipsInNewProximity = Tiles[EpicClientController.Self.CurrentTiles[0].TileId].GetNearbyTiles(NetworkTileDistance).SelectMany(tile => tile.Ownerships).Distinct().ToList();

            // ToList copies the set first because the loop removes entries from the same
            // Ownerships dictionary. Each removed ownership must have an entry in Entities, or the
            // lookup throws.
            foreach (EpicOwnership ownership in EpicClientController.Self.Ownerships.Values.Except(allOwnershipsInNewProximity).ToList())
            {
                foreach (OwnershipGridTile tile in ownership.AffectedTiles())
                    tile.Ownerships.Remove(ownership);
                
                EpicClientController.Self.Ownerships.Remove(ownership.LocalId);
                SuperKludge.RemoveEntity(Entities[ownership]);
                Entities.Remove(ownership);
            }
        }
        public static EpicOwnership GetOwnership(Vector3 position)
        {
            return Grid.GetTile(position).Ownerships.FirstOrDefault(epicOwnership => epicOwnership.Polygon.IsPointInPolygon(position));
        }
        public static EpicOwnership GetOwnership(PropGridCellObject prop)
        {
            Transform  transform  = prop.Transform;
            Blueprint  blueprint  = prop.Blueprint;
            Vector3 frontLowerLeftPos  = transform.ParentPos(blueprint.PhysicsBoundingVolume.FrontLowerLeft);
            Vector3 backUpperRightPos  = transform.ParentPos(blueprint.PhysicsBoundingVolume.BackUpperRight);
            Vector3 frontUpperLeftPos  = transform.ParentPos(blueprint.PhysicsBoundingVolume.FrontUpperLeft);
            Vector3 backLowerRightPos  = transform.ParentPos(blueprint.PhysicsBoundingVolume.BackLowerRight);
            // An ownership is returned only when all four corners resolve to the same non-null
            // one. For example, three corners in A and one in none or in B give null.
            EpicOwnership ownership = GetOwnership(frontLowerLeftPos);
            EpicOwnership backUpperRightOwnership = GetOwnership(backUpperRightPos);
            EpicOwnership frontUpperLeftOwnership = GetOwnership(frontUpperLeftPos);
            EpicOwnership backLowerRightOwnership = GetOwnership(backLowerRightPos);
            if (ownership != null && ownership == backUpperRightOwnership && backUpperRightOwnership == frontUpperLeftOwnership && frontUpperLeftOwnership == backLowerRightOwnership)
                return ownership;
            return null;
        }
        public static IEnumerable<OwnershipGridTile> GetAffectedTiles(Polygon polygon)
        {
            // Tiles are searched over the bounding box of the vertices' grid coordinates and kept
            // when IsTileAffected accepts them.
            sbyte startX = polygon.Vertices.Min(vertex => GridHelper.GetCoordinates(vertex).X);
            sbyte minY = polygon.Vertices.Min(vertex => GridHelper.GetCoordinates(vertex).Y);
            sbyte maxX = polygon.Vertices.Max(vertex => GridHelper.GetCoordinates(vertex).X);
            sbyte maxY = polygon.Vertices.Max(vertex => GridHelper.GetCoordinates(vertex).Y);
            for (int x = startX; x <= maxX; x++)
            {
                for (int y = minY; y <= maxY; y++)
                {
                    OwnershipGridTile tile = GridHelper.OwnershipGrid.GetTile(x, y);
                    if (polygon.IsTileAffected(tile))
                        yield return tile;
                }
            }
        }
        public static bool IsInOwnership(Vector3 point, EpicOwnership ownership)
        {
            return ownership.Polygon.IsPointInPolygon(point);
        }

        public static bool IsInOwnership(PropGridCellObject prop, EpicOwnership ownership)
        {
            Transform  transform  = prop.Transform;
            Blueprint  blueprint  = prop.Blueprint;
            Vector3 frontLowerLeftPos  = transform.ParentPos(blueprint.PhysicsBoundingVolume.FrontLowerLeft);
            Vector3 backUpperRightPos  = transform.ParentPos(blueprint.PhysicsBoundingVolume.BackUpperRight);
            Vector3 frontUpperLeftPos  = transform.ParentPos(blueprint.PhysicsBoundingVolume.FrontUpperLeft);
            Vector3 backLowerRightPos  = transform.ParentPos(blueprint.PhysicsBoundingVolume.BackLowerRight);
            // Only these four corners are tested, the same corners that GetOwnership(prop) uses.
            return IsInOwnership(frontLowerLeftPos, ownership) && IsInOwnership(backUpperRightPos, ownership) && IsInOwnership(frontUpperLeftPos, ownership) && IsInOwnership(backLowerRightPos, ownership);
        }
        public static IEnumerable<EpicOwnership> IntersectedOwnerships(PropGridCellObject prop)
        {
            return IntersectedOwnerships(prop.Transform, prop.Blueprint);
        }
        public static IEnumerable<EpicOwnership> IntersectedOwnerships(Transform position, Blueprint blueprint)
        {
            Vector3[] box = PropsHelper.GetPropBox(blueprint, position);
            // Candidates come only from tiles within NetworkTileDistance of the tile at the prop's
            // position. They are deduplicated, then kept when the prop box intersects the polygon
            // in 3D.
            return Grid.GetTile(position).GetNearbyTiles(NetworkTileDistance).SelectMany(tile => tile.Ownerships).Distinct().Where(ownership => GeomHelper.PolygonIntersectsPolygon3D(box, ownership.Polygon.Vertices.ToArray()));
        }

        public static bool BelongsToPlayer(Vector3 position, EpicPlayer player)
        {
            // Defined as the negation of EpicOwnership.BelongsToSomeoneElse for the ownership
            // found at that position.
            return !EpicOwnership.BelongsToSomeoneElse(GetOwnership(position), player);
        }
        public static bool BelongsToPlayer(PropGridCellObject prop, EpicPlayer player)
        {
            return !EpicOwnership.BelongsToSomeoneElse(GetOwnership(prop), player);
        }
        public static bool BelongsToSomeoneElse(Vector3 position, EpicPlayer player)
        {
            return EpicOwnership.BelongsToSomeoneElse(GetOwnership(position), player);
        }
        public static bool BelongsToSomeoneElse(PropGridCellObject prop, EpicPlayer player)
        {
            return EpicOwnership.BelongsToSomeoneElse(GetOwnership(prop), player);
        }

        public static bool BelongsToSomeoneElseClient(Vector3 position)
        {
            // The client variants test against the local player.
            return BelongsToSomeoneElse(position, EpicClientController.Self.MyPlayer);
        }
        public static bool BelongsToSomeoneElseClient(PropGridCellObject prop)
        {
            return BelongsToSomeoneElse(prop, EpicClientController.Self.MyPlayer);
        }
    }
}
