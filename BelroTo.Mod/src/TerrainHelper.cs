using System;
using System.Collections.Generic;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod {
    /// <summary>
    /// Helper function for terrain
    /// </summary>
    public static class TerrainHelper {

        /// <summary>
        /// Returns the height of the terrain at the given position
        /// </summary>
        /// <param name="scene"></param>
        /// <param name="pos">The position to check under</param>
        /// <returns>The height, or float.MinValue if not on terrain/cliff</returns>
        public static float GetGroundHeight(this Scene scene, Vector3 pos, bool terrainOnly = false) {
            RaycastHit hit;
            // Rays from the top cover the full scene height: they start at the bounding volume's
            // maximum Z and extend Size.Z downward.
            var top = scene.BoundingVolume.Max.Z;
            var size = scene.BoundingVolume.Size.Z;
            var filter = PhysicsHelper.GetQueryFilter(terrainOnly ? PhysicsObjectFlags.Terrain : PhysicsObjectFlags.Terrain | PhysicsObjectFlags.Level | PhysicsObjectFlags.Object, PhysicsQueryFlags.Walkable);
            if (terrainOnly) {
                if (scene.Raycast(new Vector3(pos.XY, top), Vector3.Down * size, RaycastFlags.Closest,
                    filter, out hit)) {
                        return hit.Position.Z;
                }
            } else {
                // The first ray starts at pos itself so a surface below the point, such as a floor
                // under a roof, is found before anything above it.
                if (scene.Raycast(pos, Vector3.Down * size, RaycastFlags.Closest,
                    filter, out hit)) {
                        return hit.Position.Z;
                }
                // Falls back to casting from the top of the scene when nothing lies below pos, for
                // example when pos is underground.
                if (scene.Raycast(new Vector3(pos.XY, top), Vector3.Down * size, RaycastFlags.Closest,
                    filter, out hit)) {
                        return hit.Position.Z;
                }
            }

            // Nothing
            return float.MinValue;
        }

        /// <summary>
        /// Returns the height of the terrain at the given position using given filter
        /// </summary>
        /// <param name="scene"></param>
        /// <param name="pos">The position to check under</param>
        /// <returns>The height, or float.MinValue if not on terrain/cliff</returns>
        public static float GetGroundHeight(this Scene scene, Vector3 pos, PhysicsFilter filter) {
            RaycastHit hit;
            var top = scene.BoundingVolume.Max.Z;
            var size = scene.BoundingVolume.Size.Z;
            // Same two-step order as above: first below pos, then from the scene top.
            if (scene.Raycast(pos, Vector3.Down * size, RaycastFlags.Closest,
                filter, out hit)) {
                    return hit.Position.Z;
            }
            if (scene.Raycast(new Vector3(pos.XY, top), Vector3.Down * size, RaycastFlags.Closest,
                filter, out hit)) {
                    return hit.Position.Z;
            }

            // Nothing
            return float.MinValue;
        }

        /// <summary>
        /// Returns the tile in which is a given position
        /// </summary>
        /// <param name="pos">The (x,y,z) position</param>
        /// <returns></returns>
        static public Vector2Int GetTerrainTile(this Vector3 pos) {
            // Terrain offset is removed first so tile (0,0) starts at the terrain origin; the int
            // cast truncates toward zero, so positions just below the origin also map to tile 0.
            pos.X -= World.Scene.Terrain.Offset.X;
            pos.Y -= World.Scene.Terrain.Offset.Y;
            var tileCoords = pos / World.Scene.Terrain.TileSize;
            return new Vector2Int((int)tileCoords.X, (int)tileCoords.Y);
        }

        /// <summary>
        /// Returns the tile in which is a given position
        /// </summary>
        /// <param name="pos2D">The (x,y) position</param>
        /// <returns></returns>
        static public Vector2Int GetTerrainTile(this Vector2 pos2D) {
            pos2D.X -= World.Scene.Terrain.Offset.X;
            pos2D.Y -= World.Scene.Terrain.Offset.Y;
            var tileCoords = pos2D / World.Scene.Terrain.TileSize;
            return new Vector2Int((int)tileCoords.X, (int)tileCoords.Y);
        }

        /// <summary>
        /// Converts a 3D world position to a pixel in a terrain map
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        static public TerrainPixel PosToTerrainPixel(this Vector3 pos) => new TerrainPixel(pos);
        static public TerrainPixel PosToTerrainPixel(this Transform pos) => new TerrainPixel(pos.Translation);

        /// <summary>
        /// Converts a terrain pixel to a 3D world position
        /// </summary>
        /// <param name="pixel"></param>
        /// <returns></returns>
        static public Vector3 TerrainPixelToPos(this TerrainPixel pixel) => pixel.Position();

        private static Dictionary<uint, Entity> _visualiseTerrain = new Dictionary<uint, Entity>();
        /// <summary>
        /// Visualise the height of the terrain at the various positions in the given region
        /// </summary>
        /// <param name="tile">Tile coordinates</param>
        /// <param name="min">Minimum point (in tile resolution)</param>
        /// <param name="max">Maximum point (in tile resolution)</param>
        /// <param name="color">Color of the spheres</param>
        static public void VisualiseHeight(Vector2Int tile, Vector2Int min, Vector2Int max, uint color = 0xFF0000FFu) {
            // Generate the list of points to tile
            var points = new List<Vector2Int>();
            // Both bounds are inclusive: min (0,0) and max (2,2) yield 9 points.
            for (var x = min.X; x <= max.X; x++) {
                for (var y = min.Y; y <= max.Y; y++) {
                    points.Add(new Vector2Int(x, y));
                }
            }
            VisualiseHeight(tile, points, color);
        }

        static public Entity ShowBoundary(Vector2Int tile, Vector2Int min, Vector2Int max, uint color=0xFFFFFFFFu) {

            // Scale
            var resolution = World.Scene.Terrain.GetTile(tile).Resolution - 1;
            // Corner positions are the tile origin in world space plus tile-local sample indices
            // times scale, as for the spheres in VisualiseHeight.
            var scale = World.Scene.Terrain.TileSize / resolution;
            var originX = World.Scene.Terrain.TileSize * tile.X + World.Scene.Terrain.Offset.X;
            var originY = World.Scene.Terrain.TileSize * tile.Y + World.Scene.Terrain.Offset.Y;
            DebugMessage.List(new object[] {tile, min, max, resolution, scale});
            var boundsMin = tile;
            var boundsMax = tile;

            DebugMessage.List(new object[] {tile, boundsMin, boundsMax, min, max});
            var tileMin = World.Scene.Terrain.GetTile(boundsMin);
            var tileMax = World.Scene.Terrain.GetTile(boundsMax);

            // Height range spans the heights at the two corners only; samples between them are not
            // checked, so the box may not enclose higher or lower ground inside.
            var minHeight = Math.Min(tileMin.GetHeight(min), tileMax.GetHeight(max));
            var maxHeight = Math.Max(tileMin.GetHeight(min), tileMax.GetHeight(max));

            // One unit is added to the top so the box stays visible when both corners share a
            // height.
            return PropsHelper.ShowBoundary(new Vector3(min.X * scale + originX, min.Y * scale + originY, minHeight), new Vector3(max.X * scale + originX, max.Y * scale + originY, maxHeight + 1f), color);
        }

        static internal void VisualiseHeight(Vector2Int tile, IEnumerable<Vector2Int> list, uint color = 0xFF0000FFu, float[] data = null) {
            // Remove existing entity
            if (_visualiseTerrain.ContainsKey(color)) {
                // The entity is detached from the scene before disposal so the old markers stop
                // showing.
                _visualiseTerrain[color].Scene = null;
                _visualiseTerrain[color].Dispose();
            }

            // Create entity
            _visualiseTerrain[color] = new Entity();
            _visualiseTerrain[color].Scene = World.Scene;

            // Add heights
            var model = Assets.Get<Model>("/core/sphere");
            var terrainTile = World.Scene.Terrain.GetTile(tile);
            // Spacing uses Resolution - 1 because samples sit on both tile edges: with Resolution
            // 65 and TileSize 64, samples are 1 unit apart and index 64 lies on the far edge.
            var resolution = terrainTile.Resolution - 1;
            var pixelSpacing = World.Scene.Terrain.TileSize / resolution;

            foreach (var point in list) {
                float terrainRaycastHeight;
                if (data != null) {
                    // data is read row-major with a row stride of Resolution samples.
                    var index = (point.Y * terrainTile.Resolution + point.X);
                    terrainRaycastHeight = data[index];
                } else {
                    terrainRaycastHeight = terrainTile.GetHeight(point);
                }
                var sphere = Assets.GetCopy(model);
                sphere.SetTint(0, 0, color);
                // Sphere position is tile origin in world space (TileSize * tile + terrain Offset)
                // plus the sample index times pixel spacing, so it matches the tile layout used by
                // GetTerrainTile.
                var xy = new Transform(new Vector3(point.X * pixelSpacing + (World.Scene.Terrain.TileSize * tile.X + World.Scene.Terrain.Offset.X), point.Y * pixelSpacing + (World.Scene.Terrain.TileSize * tile.Y + World.Scene.Terrain.Offset.Y), terrainRaycastHeight));
                _visualiseTerrain[color].AddModelInstance(sphere, xy.Scale(0.1f));
            }

            // EndUpdate is called once after all instances are added rather than per sphere.
            _visualiseTerrain[color].EndUpdate();
        }
    }
}
