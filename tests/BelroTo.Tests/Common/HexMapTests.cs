using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.HexagonMap;
using BelroTo.Common.Master.Dto.Epic;
using BelroTo.Common.Master.Dto.EpicNew;
using PGNapoleonics.HexUtilities;
using PGNapoleonics.HexUtilities.Pathfinding;
using Xunit;

namespace BelroTo.Tests.Common
{
	public class HexMapTests
	{
		static readonly Dictionary<char, TileTerrainType> Terrain = new Dictionary<char, TileTerrainType>
		{
			{ 'f', TileTerrainType.Field }, { 'h', TileTerrainType.Hill }, { 'm', TileTerrainType.Mountain }, { 'w', TileTerrainType.Water }
		};

		// One string per row (Epic Y); each character is a column (Epic X).
		static EpicHexagonMap Map(params string[] rows) =>
			new EpicHexagonMap(rows.SelectMany((row, y) => row.Select((c, x) =>
				new TileDto { Position = new DiscretePointDto(x, y), TerrainType = Terrain[c] })).ToList(), 200);

		[Fact]
		public void PathTakesTheCheapestRouteOverStepCosts()
		{
			var map = Map("fffff", "mfmfm", "fffff");
			// Another kingdom holds the short gap, so entering it is taxed.
			map.GetHexByCoordinate(1, 1).ZoneOfControlLayer = 7;
			var start = map.GetHexByCoordinate(0, 0);
			var goal = map.GetHexByCoordinate(0, 2);

			var path = BidirectionalPathfinder.FindDirectedPathFwd(start, goal, map.Board, 1);
			Assert.Equal(60, path.TotalCost);
			Assert.Equal(new[] { "(0|0)", "(1|0)", "(2|0)", "(3|1)", "(2|2)", "(1|2)", "(0|2)" },
				path.Select(step => step.StepCoords.Epic.ToString()));

			// The default cost ignores terrain and zones of control: straight through the gap.
			Assert.Equal(20, BidirectionalPathfinder.FindDirectedPathFwdDefaultCost(start, goal, map.Board, 1).TotalCost);
		}

		[Fact]
		public void NoPathAcrossImpassableTerrain()
		{
			var map = Map("fff", "mwm", "fff");
			Assert.Null(BidirectionalPathfinder.FindDirectedPathFwd(map.GetHexByCoordinate(0, 0), map.GetHexByCoordinate(0, 2), map.Board, 1));
		}

		[Fact]
		public void CoordinatesRoundTripThroughIndexPixelsAndHexsides()
		{
			var map = Map("ffffff", "ffffff", "ffffff", "ffffff", "ffffff");
			var board = map.Board;
			for (int i = 0; i < 30; i++)
			{
				var p = board.ArrayCoordinates(i);
				var hex = map.GetHexByCoordinate(p);
				Assert.Equal(i, board.ArrayIndex(p));
				Assert.Equal(p, hex.EpicCoords);
				Assert.Equal(p, board.GetHexCoords(board.GetHexCenter(hex)));

				// Points nine tenths of the way from the centre to each corner stay in the hex.
				PointDto center = board.GetHexCenter(hex), corner = board.GetHexCorner(hex);
				foreach (var v in board.HexgridPath.PathPoints)
					Assert.Equal(p, board.GetHexCoords(new PointDto
					{
						X = center.X + 0.9f * (corner.X + v.Y - center.X),
						Y = center.Y + 0.9f * (corner.Y + v.X - center.Y)
					}));

				foreach (Hexside side in Enum.GetValues(typeof(Hexside)))
				{
					var neighbour = (MapGridHex)hex.Neighbour(side);
					if (neighbour == null) continue;
					Assert.Equal(1, ((CubeCoordinates)p).IntDistance((CubeCoordinates)neighbour.EpicCoords));
					Assert.Equal(side, ((CubeCoordinates)p).DirectionHexside((CubeCoordinates)neighbour.EpicCoords));
					// Neighbours are drawn next to each other: a row apart or a column apart.
					PointDto other = board.GetHexCenter(neighbour);
					Assert.InRange(Math.Sqrt(Math.Pow(other.X - center.X, 2) + Math.Pow(other.Y - center.Y, 2)), 199, 250);
				}
			}
		}

		[Fact]
		public void AreaOutlinesCoverOuterAndInnerEdges()
		{
			var map = Map("fffffff", "fffffff", "fffffff", "fffffff", "fffffff");
			var ring = new CubeCoordinates(new DiscretePointDto(3, 2)).Ring(1).ToList();

			var edges = new HexArea<MapGridHex, object>(map.Board, ring.Select(c => (DiscretePointDto)c).ToList()).OrderedOutlinesEdges().ToList();

			// 18 edges outside the ring and 6 around the hole in its middle, each once.
			Assert.Equal(24, edges.Select(e => (e.Coordinates, e.Direction)).Distinct().Count());
			Assert.Equal(24, edges.Count);
			Assert.All(edges, e => Assert.DoesNotContain(e.Coordinates.Neighbour(e.Direction), ring));
		}
	}
}
