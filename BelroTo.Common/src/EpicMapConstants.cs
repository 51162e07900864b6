/*
 * Converts between world positions, server tile ids and local tile indices on a fixed 15000-unit
 * square map whose corner sits at (-7500, -7500). Server tiles form a 5 by 5 grid of 3000-unit
 * squares, and local tiles form a 150 by 150 grid of 100-unit squares. Each server tile therefore
 * covers 30 by 30 local tiles, and both kinds of id count row by row from that corner.
 */
using BelroTo.Common.Battlegrounds.Dto;
using System.Collections.Generic;

namespace BelroTo.Common
{
	public class EpicMapConstants
	{
		public const float ServerTileSize = 3000;

		public const float MapSizeX = 15000;
		public const float MapSizeY = 15000;

		public const float LocalTileSize = 100;
		public const int LocalTilesInServer = 30;
		public const int ServerTilesCountX = (int)(MapSizeX / ServerTileSize);
		public const int ServerTilesCountY = (int)(MapSizeX / ServerTileSize);

		public const float OffsetX = -MapSizeX / 2;
		public const float OffsetY = -MapSizeY / 2;
		public const int LocalTilesCountX = (int)(MapSizeX / LocalTileSize);
		public const int LocalTilesCountY = (int)(MapSizeY / LocalTileSize);

		/// <summary>
		/// Tile 7 is column 2, row 1, which gives a corner of (-1500, -4500).
		/// GetServerTileIdForPoint maps that point back to 7.
		/// </summary>
		public static PointDto GetLeftBottomCornerForServerTile(int serverTileId)
		{
			float serverTileXId = serverTileId % ServerTilesCountX;
			float serverTileYId = serverTileId / ServerTilesCountY;

			float offsetX = serverTileXId * ServerTileSize;
			float offsetY = serverTileYId * ServerTileSize;

			return new PointDto() { X = offsetX + OffsetX, Y = offsetY + OffsetY };
		}

		public static int GetServerTileIdForPoint(float x, float y)
		{
			x -= OffsetX;
			y -= OffsetY;

			// The int cast truncates toward zero, so points slightly below or left of the map
			// still land in row or column 0.
			float serverTileYId = (int)(y / ServerTileSize);
			float serverTileXId = (int)(x / ServerTileSize);

			return (int)(serverTileYId * ServerTilesCountY + serverTileXId);
		}

		/// <summary>
		/// For tile 7, column 2 times 30 gives 60 and row 1 times 30 times 150 gives 4500, so the
		/// result is local tile 4560.
		/// </summary>
		public static int GetLeftBottomLocalTile(int serverId)
		{
			var x = serverId % ServerTilesCountX * LocalTilesInServer;
			var y = (serverId / ServerTilesCountY) * LocalTilesInServer * LocalTilesCountX;

			return y + x;
		}

		/// <summary>
		/// Returns 900 indices, 30 rows of 30, with each row starting 150 after the one before.
		/// </summary>
		public static List<int> GetGridTilesForServer(int serverId)
		{
			var tiles = new List<int>();

			var leftBottom = GetLeftBottomLocalTile(serverId);

			for (int y = 0; y < LocalTilesInServer; y++)
			{
				int yIndex = leftBottom + y * LocalTilesCountX;
				for (int x = 0; x < LocalTilesInServer; x++)
				{
					tiles.Add(yIndex + x);
				}
			}

			return tiles;
		}
	}
}
