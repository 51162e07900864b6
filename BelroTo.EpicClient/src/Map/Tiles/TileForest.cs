/*
 * A forest hex whose constructor sets the wrapped TileDto's terrain type to Forest. SpawnTile
 * scatters randomly placed, scaled trees around the hex and stores two render batches for them.
 * TileRender draws these batches on top of the base tile whenever the tile selection's LodLevel is
 * not 0. SpawnTile has to run before TileRender, since that is where _batch is filled.
 */
using System.Linq;
using BelroTo.Common.HexagonMap;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GameEntities;
using BelroTo.Sdk.Internals;
using PGNapoleonics.HexUtilities;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map.Tiles
{
    internal class TileForest : EpicMapGridHex
    {
        /// <summary>
        /// Two batches sharing one set of tree transforms, one per tree mesh part.
        /// </summary>
        private MeshRenderBatch[] _batch;

        #region Constructors

        public TileForest(HexBoard<MapGridHex> board, HexCoords hexCoords, TileDto tile) : base(board, hexCoords, tile)
        {
            tile.TerrainType = TileTerrainType.Forest;
        }

        #endregion

        public override void SpawnTile()
        {
            base.SpawnTile();

            // The seeds are the squared hex coordinates, so they depend only on where the hex
            // lies.
            var rnd = new Random2(EpicCoords.X * EpicCoords.X, EpicCoords.Y * EpicCoords.Y);

            // The tree count comes from rnd.Next(10, 20). Each tree is offset up to 100 units in X
            // and Y from the hex entity, dropped to the ground and stretched in Z by a factor from
            // 1.2 to 2.8.
            var transforms = Enumerable.Range(0, rnd.Next(10, 20)).Select(n =>
            {
                var rndPosition = new Vector3(rnd.NextFloat(-100, 100), rnd.NextFloat(-100, 100), 0);

                return new Transform(GeomHelper.ToGround(Entity.Position.Translation + rndPosition)).Scale(new Vector3(1, 1, rnd.NextFloat(1.2f, 2.8f)));
            }).ToArray();

            // Both meshes use the same transforms, so each tree is drawn as two parts, each with
            // one fixed tint.
            _batch = new[]
            {
                World.View.CreateBatch(
                    AssetsHelper.Mesh($"/mod/icons/icon_forest.1"),
                    AssetsHelper.Material($"/mod/icons/chess"),
                    transforms,
                    Enumerable.Repeat<uint>(0xff000a00, transforms.Length).ToArray()),

                World.View.CreateBatch(
                    AssetsHelper.Mesh($"/mod/icons/icon_forest.2"),
                    AssetsHelper.Material($"/mod/icons/chess"),
                    transforms,
                    Enumerable.Repeat<uint>(0x33400000, transforms.Length).ToArray())
            };
        }

        public override void TileRender(Entity entity, View view)
        {
            // Trees are drawn before the base render and only when LodLevel is not 0.
            if (TheEpic.Self.Actions.TileSelection.LodLevel != 0)
            {
                EpicRender(view, _batch);
            }

            base.TileRender(entity, view);
        }
    }
}
