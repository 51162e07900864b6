/*
 * Maps points between world space and a per-tile grid of terrain height samples, where a tile
 * spans TileSize metres over Resolution - 1 intervals and sits at Offset plus its index times
 * TileSize. The Vector3 constructor and SetPositionOnCurrentTile turn a world position into a tile
 * and rounded pixel, and Position reverses that, taking Z from the tile's height. PixelsInRadius
 * and GetHeight(int) work on pixels of the same tile only, and every member reads the terrain
 * through the global World.Scene.
 */
using BelroTo.Sdk.Internals;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod
{
    public struct TerrainPixel
    {
        public Vector2Int Tile;
        public Vector2Int Pixel;

        public TerrainPixel(Vector3 pos) : this()
        {
            Tile = TerrainHelper.GetTerrainTile(pos);
            // Subtracting the tile's world origin leaves a tile-local offset in metres; e.g.
            // TileSize 100, Resolution 101, Offset 0, x 237.4 with tile 2 gives 37.4, which scales
            // to pixel 37.
            pos.X -= Tile.X * World.Scene.Terrain.TileSize + World.Scene.Terrain.Offset.X;
            pos.Y -= Tile.Y * World.Scene.Terrain.TileSize + World.Scene.Terrain.Offset.Y;
            var tp = pos / World.Scene.Terrain.TileSize * (TerrainTile.Resolution - 1);
            Pixel = new Vector2Int(MathHelper.Round(tp.X), MathHelper.Round(tp.Y));
        }

        public TerrainPixel(Vector2Int tile, Vector2Int pixel)
        {
            Tile = tile;
            Pixel = pixel;
        }

        /// <summary>
        /// Looked up again through GetTile on every access, so loops that call it repeatedly repeat
        /// the lookup.
        /// </summary>
        public TerrainTile TerrainTile => World.Scene.Terrain.GetTile(Tile);

        public IEnumerable<Vector2Int> PixelsInRadius(float distanceInM, bool inclusive = false)
        {
            int resolution = TerrainTile.Resolution - 1;
            // Metres per pixel; with TileSize 100 and Resolution 101 this is 1.
            float scalar = World.Scene.Terrain.TileSize / resolution;
            Vector2 position = new Vector2(Pixel.X * scalar, Pixel.Y * scalar);
            // Distance 2.5 m at 1 m per pixel gives 3, so the loops span Pixel - 6 up to Pixel +
            // 5.
            int pixelRadius = (int) System.Math.Ceiling(distanceInM / scalar);
            int counter = 0;
            for (int i = Pixel.X - pixelRadius * 2; i < Pixel.X + pixelRadius * 2; i++)
            {
                // Indices from resolution up and negatives are skipped, so results never leave
                // this tile.
                if (i >= resolution || i < 0)
                    continue;
                for (int j = Pixel.Y - pixelRadius * 2; j < Pixel.Y + pixelRadius * 2; j++)
                {
                    if (j >= resolution || j < 0)
                        continue;
                    var current_pixel = new Vector2(i * scalar, j * scalar);
                    float current_distance = (position - current_pixel).Length();
                    // The second test keeps the centre pixel even when the radius is below one
                    // pixel spacing.
                    if (current_distance < distanceInM || current_distance < scalar)
                    {
                        counter++;
                        yield return new Vector2Int(i, j);
                    }
                    else if (inclusive)
                    {
                        // In inclusive mode a pixel also counts when any corner of the pixel-sized
                        // square centred on it lies within the radius.
                        if ((current_pixel + new Vector2(scalar * 0.5f, scalar * 0.5f) - position.XY).Length() <= distanceInM ||
                            (current_pixel + new Vector2(scalar * 0.5f, scalar * -0.5f) - position.XY).Length() <= distanceInM ||
                            (current_pixel + new Vector2(scalar * -0.5f, scalar * 0.5f) - position.XY).Length() <= distanceInM ||
                            (current_pixel + new Vector2(scalar * -0.5f, scalar * -0.5f) - position.XY).Length() <= distanceInM)
                        {
                            counter++;
                            yield return new Vector2Int(i, j);
                        }
                    }
                }
            }

            // The iterator is lazy, so this log line is written only if the caller enumerates to
            // the end.
            DebugMessage.Add("radius " + pixelRadius + ", c " + counter + ", " + Pixel.XY + ", " + Tile);
            yield break;
        }

        /// <summary>
        /// Returns the highest of the centre height and the four diagonal samples distance pixels
        /// away, each corner passed through MathHelper.Clamp between zero and resolution; it also
        /// draws debug markers.
        /// </summary>
        internal float GetHeight(int distance)
        {
            var heights = new float[5];
            int resolution = TerrainTile.Resolution - 1;
            heights[0] = GetHeight();
            heights[1] = TerrainTile.GetHeight(MathHelper.Clamp(Pixel + new Vector2Int(-distance, distance), Vector2Int.Zero, resolution));
            heights[2] = TerrainTile.GetHeight(MathHelper.Clamp(Pixel + new Vector2Int(-distance, -distance), Vector2Int.Zero, resolution));
            heights[3] = TerrainTile.GetHeight(MathHelper.Clamp(Pixel + new Vector2Int(distance, distance), Vector2Int.Zero, resolution));
            heights[4] = TerrainTile.GetHeight(MathHelper.Clamp(Pixel + new Vector2Int(distance, -distance), Vector2Int.Zero, resolution));
            Helper.ShowArrowAtPoint("aaa", Position());
            TerrainHelper.VisualiseHeight(Tile, new List<Vector2Int>
            {
                MathHelper.Clamp(Pixel + new Vector2Int(-distance, distance), Vector2Int.Zero, resolution),
                MathHelper.Clamp(Pixel + new Vector2Int(-distance, -distance), Vector2Int.Zero, resolution),
                MathHelper.Clamp(Pixel + new Vector2Int(distance, distance), Vector2Int.Zero, resolution),
                MathHelper.Clamp(Pixel + new Vector2Int(distance, -distance), Vector2Int.Zero, resolution)
            }, 0xFF0000FFu);
            return heights.Max();
        }

        public Vector3 Position()
        {
            var pos = new Vector3(Pixel.X, Pixel.Y, 0);
            // Inverse of the constructor's scaling, without the rounding loss.
            pos = pos * World.Scene.Terrain.TileSize / (TerrainTile.Resolution - 1);
            pos.X += World.Scene.Terrain.Offset.X + Tile.X * World.Scene.Terrain.TileSize;
            pos.Y += World.Scene.Terrain.Offset.Y + Tile.Y * World.Scene.Terrain.TileSize;
            pos.Z = TerrainTile.GetHeight(Pixel);
            return pos;
        }

        public float GetHeight()
        {
            return TerrainTile.GetHeight(Pixel);
        }

        /// <summary>
        /// Same conversion as the Vector3 constructor but keeps Tile, so a position over another
        /// tile yields a pixel below 0 or beyond resolution.
        /// </summary>
        internal void SetPositionOnCurrentTile(Vector3 pos)
        {
            pos.X -= Tile.X * World.Scene.Terrain.TileSize + World.Scene.Terrain.Offset.X;
            pos.Y -= Tile.Y * World.Scene.Terrain.TileSize + World.Scene.Terrain.Offset.Y;
            var tp = pos / World.Scene.Terrain.TileSize * (TerrainTile.Resolution - 1);
            Pixel = new Vector2Int(MathHelper.Round(tp.X), MathHelper.Round(tp.Y));
        }
    }
}
