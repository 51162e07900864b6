/*
 * Derives square map bounds from the scene terrain: the side length is the tile size times the
 * larger tile count, and it starts at the terrain offset. With no scene loaded, the earlier values
 * are kept.
 */
using BelroTo.Sdk.Internals;
using System;

namespace BelroTo.Mod
{
	static class MapHelper
	{
		public static float MapSize;
		public static Vector2 MinCorner;
		public static Vector2 MaxCorner;

		public static void CalculateConstants()
		{
			if (World.Scene != null)
			{
				MapSize = World.Scene.Terrain.TileSize * Math.Max(World.Scene.Terrain.NumTiles.X, World.Scene.Terrain.NumTiles.Y);
				MinCorner = World.Scene.Terrain.Offset;
				MaxCorner = new Vector2(MinCorner.X + MapSize, MinCorner.Y + MapSize);
			}
		}
	}
}
