/*
 * Specializes the grid to hold EpicCharacter elements: each tile keeps a list of characters
 * exposed as its Elements. CreateTile passes no center, so each tile's center height comes from
 * terrain sampling when the grid is built.
 */
using System.Collections.Generic;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid
{
    using Entities;
    using Sdk.Internals;

    internal class ActiveAgentGrid : AbstractGrid<EpicCharacter, ActiveAgentGrid, ActiveAgentGridTile>
    {
        protected override ActiveAgentGridTile CreateTile(GridCoordinate coordinate)
        {
            return new ActiveAgentGridTile(coordinate, this);
        }
    }

    internal class ActiveAgentGridTile : AbstractGridTile<EpicCharacter, ActiveAgentGrid, ActiveAgentGridTile>
    {
        public readonly List<EpicCharacter> Characters = new List<EpicCharacter>();

        public ActiveAgentGridTile()
        {
        }

        public ActiveAgentGridTile(GridCoordinate coordinate, ActiveAgentGrid grid, Vector3? tilecenter = null) : base(coordinate, grid, tilecenter)
        {
        }

        public override IEnumerable<EpicCharacter> Elements => Characters;
    }
}
