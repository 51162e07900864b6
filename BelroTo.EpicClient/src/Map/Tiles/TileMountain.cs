/*
 * Mountain map tile: the constructor sets the tile DTO's terrain to Mountain, and the impassable
 * overlay draws the first hexagon mesh in red.
 */
using BelroTo.Common.Master.Dto.EpicNew;
using PGNapoleonics.HexUtilities;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map.Tiles
{
    class TileMountain : EpicMapGridHex
    {
        public TileMountain(HexBoard<Common.HexagonMap.MapGridHex> board, HexCoords hexCoords, TileDto tile) : base(
            board, hexCoords, tile)
        {
            tile.TerrainType = TileTerrainType.Mountain;
        }
        protected override void ShowImpassable(View view)
        {
            // The alpha from FadeAlpha is merged into opaque red, so the overlay keeps its red hue
            // and changes only its transparency.
            var alpha = FadeAlpha(0x30ffa500);
            EpicRender(view, _hexagonMeshes[0], TheEpicVariables.TileMeshMaterial, Entity.Position, Helper.MergeColorWithAlpha(0xffff0000,alpha));
        }
    }
}
