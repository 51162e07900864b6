/*
 * Water map tile: the constructor sets the DTO's terrain to Water, and the impassable overlay
 * draws the shared tile mesh in blue.
 */
using BelroTo.Common.Master.Dto.EpicNew;
using PGNapoleonics.HexUtilities;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map.Tiles
{
    class TileWater : EpicMapGridHex
    {
        public TileWater(HexBoard<Common.HexagonMap.MapGridHex> board, HexCoords hexCoords, TileDto tile) : base(board,
            hexCoords, tile)
        {
            tile.TerrainType = TileTerrainType.Water;
        }

        /// <summary>
        /// An empty override, so no selection highlight is drawn on water.
        /// </summary>
        public override void SelectedRender(View view)
        {
        }

        /// <summary>
        /// Draws nothing for any range, so water hexes get no range background.
        /// </summary>
        public override void ShowHexBackgroundRender(View view, int range)
        {
        }
        
        protected override void ShowImpassable(View view)
        {
            // The faded alpha is merged into opaque blue.
            var alpha = FadeAlpha(0xff000000);
            EpicRender(view, TheEpicVariables.TileMesh, TheEpicVariables.TileMeshMaterial, Entity.Position,
                Helper.MergeColorWithAlpha(0xff0000ff,alpha));

        }
    }
}
