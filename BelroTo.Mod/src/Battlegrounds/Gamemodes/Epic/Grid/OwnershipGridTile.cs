/*
 * Grid tile holding a list of ownerships, exposed as the tile's Elements for grid radius queries
 * and edited by OwnershipGrid on the client.
 */
using System.Collections.Generic;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid
{
    internal class OwnershipGridTile : AbstractGridTile<EpicOwnership, OwnershipGrid, OwnershipGridTile>
    {
        public List<EpicOwnership> Ownerships = new List<EpicOwnership>();

        public OwnershipGridTile(GridCoordinate coordinate, OwnershipGrid grid, Sdk.Internals.Vector3? tilecenter = null) : base(coordinate, grid, tilecenter){}


        public override IEnumerable<EpicOwnership> Elements => Ownerships;
    }
}
