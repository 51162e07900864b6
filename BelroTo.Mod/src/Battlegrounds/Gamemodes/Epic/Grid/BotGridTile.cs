/*
 * Bot grid tile whose Characters list is what BotGrid adds bots to and removes them from; Elements
 * exposes that same list to the base grid's radius queries.
 */
using System.Collections.Generic;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid
{
    class BotGridTile : AbstractGridTile<EpicCharacter, BotGrid, BotGridTile>
    {
        public List<EpicCharacter> Characters = new List<EpicCharacter>();
        public override IEnumerable<EpicCharacter> Elements => Characters;

        public BotGridTile() : base() { }
        public BotGridTile(GridCoordinate coordinate, BotGrid grid, Vector3? tilecenter = null) : base(coordinate, grid, tilecenter)
        {

        }
    }
}
