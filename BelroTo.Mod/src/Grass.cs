/*
 * Builds grass tiles from the terrain tiles of a map that have vegetation layers. While enabled,
 * it updates each tile with a viewer position at the end of every world frame. EnableGrass turns
 * this on or off together with the shared CancelableTaskPool, creating a new pool on each enable.
 * Tiles are kept in a list for the per-frame updates and in a dictionary keyed by tile coordinate
 * for lookups by position.
 */
using BelroTo.Sdk.Internals;
using System.Collections.Generic;

namespace BelroTo.Mod
{
    public static class Grass
    {
        private static List<GrassTile> mGrassTiles = new List<GrassTile>();
        private static Dictionary<Vector2Int, GrassTile> mGrassTilesDict = new Dictionary<Vector2Int, GrassTile>();

        public static bool GrassDebugMessage = false;
        public static Transform? CustomGrassPosition = null;

        private static void UpdateGrass(float delta)
        {
            foreach (var tile in mGrassTiles)
            {
                // When CustomGrassPosition is set, it replaces the camera viewer position for
                // every tile.
                tile.UpdateViewer(CustomGrassPosition ?? Camera.ViewerPosition);
            }
        }

        public static void EnableGrass(bool enable)
        {
            DebugMessage.List("grass", enable);

            // If the grass mesh asset is missing, a request to enable is turned into a disable.
            if (Assets.TryGet<Mesh>("mod/nature/ground cover/grass/grass_1.1") == null)
            {
                enable = false;
                DebugMessage.Error("grass was disabled");
            }

            if (enable)
            {
                CustomGrassPosition = null;

                // Any existing pool is shut down first, so a repeated enable leaves only one
                // worker thread running.
                CancelableTaskPool.Instance?.Shutdown();
                CancelableTaskPool.Instance = new CancelableTaskPool();
                Engine.Log(LogType.Information, "temp grass code", new object[0]);

                World.FrameEnded -= UpdateGrass; // Prevent multiple assignments
                World.FrameEnded += UpdateGrass;
            }
            else
            {
                World.FrameEnded -= UpdateGrass;

                CancelableTaskPool.Instance?.Shutdown();
                CancelableTaskPool.Instance = null;

                // Tiles stay in both collections after Remove, so a later enable updates the same
                // tiles again.
                foreach(var tile in mGrassTiles)
                {
                    tile.Remove();
                }
            }
        }

        public static void CustomGrassLoader(Vector3 pos)
        {
            World.FrameEnded -= UpdateGrass; // Stop original quad drawing

            // Places the tiles once at pos; with the frame handler removed, they keep that
            // position until EnableGrass(true) subscribes it again.
            foreach (var tile in mGrassTiles)
            {
                tile.UpdateViewer(new Transform(pos));
            }
        }

        internal static void LoadGrass(MapFile mapFile)
        {
            // On a dedicated server no grass tiles are built, so lookups there find nothing.
            if (Game.IsDedicatedServer)
                return;

            mGrassTiles.Clear();
            mGrassTilesDict.Clear();

            foreach (var tileKeyValue in mapFile.Terrain.Tiles)
            {
                var tile = tileKeyValue.Value;
                if (tile.VegetationLayers.Count > 0)
                {
                    GrassTile grassTile = new GrassTile(mapFile.Terrain, tile);
                    mGrassTiles.Add(grassTile);
                    mGrassTilesDict.Add(tileKeyValue.Key, grassTile);
                }
            }
        }
        internal static List<GrassTile> GetGrassTiles() { return mGrassTiles; }
        internal static GrassTile GetGrassTile(Vector2Int coord)
        {
            if (!mGrassTilesDict.ContainsKey(coord))
                return null;
            return mGrassTilesDict[coord];
        }

        public static GrassTile AddTile(MapFile mapFile, Vector2Int tile)
        {
            // Send disable first, for fixing wrong array size
            EnableGrass(false);

            DebugMessage.Add($"Adding new Tile: {tile}", GuiColor.Green);
            GrassTile tileGrassClients = new GrassTile(mapFile.Terrain, mapFile.Terrain.Tiles[tile]);
            
            mGrassTiles.Add(tileGrassClients);
            // Dictionary.Add throws if this coordinate is already present.
            mGrassTilesDict.Add(tile, tileGrassClients);

            EnableGrass(true);
            return tileGrassClients;
        }

        public static uint GetMaterialColorAtPosition(Material material, Vector3 position)
        {
            var tileCoord = TerrainHelper.GetTerrainTile(position);
            if (mGrassTilesDict.TryGetValue(tileCoord, out GrassTile tile))
            {
                var tileColor = tile.GetMaterialColorAtPosition(position, material);

                // uint.MaxValue means no color, so a tile that returns it gets the same result as
                // a coordinate with no grass tile.
                if (tileColor != uint.MaxValue)
                    return tileColor;
            }

            return uint.MaxValue;
        }
    }
}
