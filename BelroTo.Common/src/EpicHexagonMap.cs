/*
 * Builds a rectangular hex terrain board from a list of tiles and answers hex and coordinate
 * lookups against it. The constructor sizes the grid from the largest tile position. It then
 * stores each tile in a flat array indexed by the board's own ArrayIndex, and has the board build
 * its hexes through InitializeHex, which reads that array. The lookup methods hand straight
 * through to the board.
 */
using System.Collections.Generic;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Common.HexagonMap;
using System;
using System.Linq;
using BelroTo.Common.Master.Dto.Epic;
using PGNapoleonics.HexUtilities;

namespace BelroTo.Common
{
	internal class EpicHexagonMap
	{
		private TerrainHexMap<TileDto> _terrainHexMap;

		public DiscretePointDto MaxTile { get; internal set; }
		public DiscretePointDto Size { get; internal set; }

		private TileDto[] _source { get; set; }

		public TerrainHexMap<TileDto> Board
		{
			get
			{
				return _terrainHexMap;
			}
		}

		public TileDto[] Source => _source;

		/// <summary>
		/// Every cell from zero up to MaxTile on both axes needs a tile, or InitializeHex throws.
		/// With a largest position of (3, 2) the grid is 4 by 3, so 12 tiles are needed. An empty
		/// list makes Max throw.
		/// </summary>
		public EpicHexagonMap(IList<TileDto> tiles, int tileSize)
		{
			MaxTile = new DiscretePointDto() { X = tiles.Max(n => n.Position.X), Y = tiles.Max(n => n.Position.Y) };
			Size = new DiscretePointDto() { X = MaxTile.X + 1, Y = MaxTile.Y + 1 };

			_terrainHexMap = new TerrainHexMap<TileDto>(Size.X, Size.Y, tileSize);
			Board.Parent = this as IEpicHexagonMap<TileDto>;

			// This must run before InitializeBoard, because InitializeHex reads _source.
			FillSource(tiles);

			_terrainHexMap.InitializeBoard(InitializeHex);
		}

		/// <summary>
		/// Throws for a cell that no tile filled; otherwise it wraps that cell's tile in a
		/// ClearTerrainGridHex.
		/// </summary>
		protected virtual MapGridHex InitializeHex(HexCoords coords)
		{
			TileDto sourceHex = _source[_terrainHexMap.ArrayIndex(coords)];
			if (sourceHex == null)
			{
				throw new Exception($"tile missing: {_terrainHexMap.Convert(coords)}");
			}

			return new ClearTerrainGridHex(this, coords, sourceHex);
		}

		public MapGridHex GetHexByCoordinate(DiscretePointDto coords)
		{
			return _terrainHexMap.GetHex(coords);
		}

		public MapGridHex GetHexByCoordinate(int x, int y)
		{
			return _terrainHexMap.GetHex(new DiscretePointDto(x, y));
		}

		public DiscretePointDto GetCoordinatesByIndex(int index)
		{
			return _terrainHexMap.ArrayCoordinates(index);
		}

		public DiscretePointDto GetHexCoords(PointDto position)
		{
			return _terrainHexMap.GetHexCoords(position);
		}

		private void FillSource(IList<TileDto> tiles)
		{
			_source = new TileDto[Size.X * Size.Y];

			foreach (var tile in tiles)
			{
				// Tiles that share a position overwrite each other, so the last one in the list
				// wins.
				_source[_terrainHexMap.ArrayIndex(tile.Position)] = tile;
			}
		}
	}
}
