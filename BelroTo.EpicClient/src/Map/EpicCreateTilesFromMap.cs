/*
 * Assigns each hex of the epic map grid a terrain type (field, forest, water, mountain or hill)
 * and lets a developer override and save those types. CreateTile sets up shared static state on
 * its first call. If an export file was found then, tiles are built straight from it; otherwise
 * the type is estimated from two tree bitmaps, ground heights against water level, and slope
 * samples. Number keys 1–5 choose a paint type, a left click applies it to a hex, and each paint
 * rewrites the export file with every tile's type and averaged height.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using BelroTo.Common;
using BelroTo.Common.HexagonMap;
using BelroTo.Common.Master.Dto.Epic;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map.Tiles;
using BelroTo.Sdk.Internals;
using PGNapoleonics.HexUtilities;
using Vector2 = BelroTo.Sdk.Internals.Vector2;
using Vector3 = BelroTo.Sdk.Internals.Vector3;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map
{
    internal static class EpicCreateTilesFromMap
    {
        /// <summary>
        /// Filled from the export file during Init and left null when the file is absent, which
        /// switches CreateTile to estimation. The int is always 0 here; the averaged height written
        /// by Export is not kept.
        /// </summary>
        private static Dictionary<DiscretePointDto, Tuple<TileTerrainType, int>> _exportData;

        public static MapGridHex CreateTile(TerrainHexMap<TileDto> board, HexCoords coords, TileDto tile, bool debug = false)
        {
            // Init sets _corners, so this branch runs once per process; later changes to the
            // export file are not reloaded into _exportData.
            if (_corners == null)
            {
                var dummy = World.Scene.Terrain.GetTile(Vector2Int.Zero); //init bug
                Init(board);
            }

            if (_exportData != null)
            {
                // First scans every entry using Equals and throws InvalidOperationException if the
                // file has no entry for these coordinates.
                var kvp = _exportData.First(x => x.Key.Equals(coords.Epic));

                switch (kvp.Value.Item1)
                {
                    case TileTerrainType.Field:
                        return new TileField(board, coords, tile);
                    case TileTerrainType.Forest:
                        return new TileForest(board, coords, tile);
                    case TileTerrainType.Water:
                        return new TileWater(board, coords, tile);
                    case TileTerrainType.Mountain:
                        return new TileMountain(board, coords, tile);
                    case TileTerrainType.Hill:
                        return new TileHill(board, coords, tile);
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            
            // Built only to query corner and center positions; this path always returns one of the
            // tile subclasses below instead.
            var hex = new MapGridHex(board, coords, tile);

            var cornerV = (board.Parent as EpicTerrainHexMap).Offset(board.GetHexCorner(hex)).XYY;
            // Checks run in a fixed priority: forest, then water, then slope, with field as the
            // fallback, so a steep forested hex is still reported as forest.
            if (IsForest(cornerV.XY, board.GridSize)) //super simple estimation
            {
                return new TileForest(board, coords, tile);
            }

            cornerV = GeomHelper.ToGround(cornerV);
            var cornerPos = new Transform(cornerV);

            var centerV = GeomHelper.ToGround((board.Parent as EpicTerrainHexMap).Offset(board.GetHexCenter(hex)).XYY);

            // _cornersV2 holds the six corners relative to the corner transform; each is moved
            // into world space and dropped onto the ground.
            var polygon = new Polygon(_cornersV2
                .Select(n => GeomHelper.ToGround(cornerPos.ParentPos(n))).ToArray());

            // Passed by ref so IsWater can build it lazily; it starts null for every tile.
            MeshVertexCollection areaMesh = null;

            if (IsWater(polygon, ref areaMesh))
            {
                return new TileWater(board, coords, tile);
            }

            // Uses the twelve-entry _corners array so SteepnessValue can read vertex i + 3 without
            // wrapping.
            var steepness = SteepnessValue(
                new Polygon(_corners.Select(n => GeomHelper.ToGround(cornerPos.ParentPos(n))).ToArray()), centerV, debug);

            // Example: a largest slope of 0.35 is not above 0.4 but is above 0.3, giving a hill;
            // float.MaxValue from a blocked raycast always gives a mountain.
            if (steepness > 0.4f)
            {
                return new TileMountain(board, coords, tile);
            }

            if (steepness > 0.3f)
            {
                return new TileHill(board, coords, tile);
            }

            return new TileField(board, coords, tile);
        }

        private static bool IsForest(Vector2 position, Size size)
        {
            var scale = new Vector2(EpicMapConstants.MapSizeX, EpicMapConstants.MapSizeY);

            // World X/Y become pixel coordinates: add 7500, divide by map size, scale by image
            // height, and for Y subtract from 4096 to reverse direction. Because of that reversal,
            // start uses Y + Height and end uses Y, keeping start.Y at or below end.Y. Example: X
            // of -7500 maps to column 0.
            var start = new Vector2Int((int)(((position.X + 7500) / scale.X) * _pixelToMetersRatio), 4096 - (int)(((position.Y + 7500 + size.Height) / scale.Y) * _pixelToMetersRatio));
            var end = new Vector2Int((int)(((position.X + 7500 + size.Width) / scale.X) * _pixelToMetersRatio), 4096 - (int)(((position.Y + 7500) / scale.Y) * _pixelToMetersRatio));

            // Capacity is only a size hint, assuming a square window sampled from two maps.
            var pixelValues = new List<int>((end.X - start.X).Pow(2) * 2);

            // Bounds are inclusive; each pixel adds one value from each map, so the average weighs
            // both maps equally.
            for (int x = start.X; x <= end.X; x++)
            {
                for (int y = start.Y; y <= end.Y; y++)
                {
                    pixelValues.Add(_treeMaps[0].GetPixelValue(x, y));
                    pixelValues.Add(_treeMaps[1].GetPixelValue(x, y));
                }
            }

            if (pixelValues.Average() > 10)
            {
                return true;
            }

            return false;
        }

        private static float SteepnessValue(Polygon polygonStub, Vector3 centerPos, bool debug = false)
        {
            var largestSlope = float.MinValue;

            // i runs 0 to 6 and reads up to index 9 of the twelve doubled corners, pairing each
            // vertex with the corner three steps on, across the hex.
            for (int i = 0; i < 7; i++)
            {
                var transform = new Transform(polygonStub.Vertices[i]);
                transform = transform.LookAt(polygonStub.Vertices[i + 3]);
                if (debug) PropsHelper.SetArrowPosition(i.ToString(), transform, null, "/mod/adjustment/Arrow");
                if (debug) DebugMessage.List(transform.GetRightRotation());
                // The absolute right-axis rotation is the slope sample, so tilts in either
                // direction count the same.
                largestSlope = Math.Max(largestSlope, Math.Abs(transform.GetRightRotation()));

                // Casts from 30 units above the vertex toward the opposite corner, scaled to half
                // the distance, against static objects only; any hit ends the loop with
                // float.MaxValue.
                if (World.Scene.Raycast(transform.Translation + new Vector3(0, 0, 30),
                    transform.Forward * (transform.Translation - polygonStub.Vertices[i + 3]).Length() / 2,
                    out RaycastHit hit, PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.Static)))
                {
                    //if its blocked entirely its mountain or water?
                    largestSlope = float.MaxValue;
                    break;
                }

                // A second sample aims from the same vertex at the hex center.
                transform = transform.LookAt(centerPos);
                if (debug)
                    PropsHelper.SetArrowPosition(i + "a", transform, null, "/mod/adjustment/Arrow");
                if (debug) DebugMessage.List(transform.GetRightRotation());
                largestSlope = Math.Max(largestSlope, Math.Abs(transform.GetRightRotation()));
            }

            if (debug)
                DebugMessage.List("mountain done", largestSlope);
            return largestSlope;
        }

        static bool IsWater(Polygon polygon, ref MeshVertexCollection areaMesh)
        {
            // Early exit: if every vertex lies above water height, no mesh is built.
            if (polygon.Vertices.All(n => n.Z > TheEpicVariables.WaterHeight))
            {
                return false;
            }

            if (areaMesh == null)
            {
                //area -> detection
                areaMesh = GetAreaMesh(polygon);
            }

            // Majority rule: with 10 mesh vertices, 6 below water height returns true, while 5
            // returns false.
            return areaMesh.Count(n => n.Position.Z < TheEpicVariables.WaterHeight) > areaMesh.Count / 2;
        }

        static MeshVertexCollection GetAreaMesh(Polygon polygon)
        {
            // Shapes a land marker like the polygon and reads the vertices of its first model's
            // first mesh.
            var areaModelInstance = MarkersHelper.CreateLandMarkerOld(polygon, uint.MaxValue).GetModelInstanceModel(0);

            return areaModelInstance.GetMesh(0, 0).Vertices;
        }

        /// <summary>
        /// Holds the six corners twice in a row at height 0, so loops can index past the sixth
        /// corner; _cornersV2 holds them once.
        /// </summary>
        private static Vector3[] _corners = null;
        private static Vector3[] _cornersV2 = null;

        private static TileTerrainType _paintValue = TileTerrainType.Field;

        private static ImageHelper[] _treeMaps = null;

        /// <summary>
        /// Stays -1 until Init sets it to the first tree map's height.
        /// </summary>
        private static float _pixelToMetersRatio = -1;

        static void Init(TerrainHexMap<TileDto> board)
        {
            // Left clicks paint a hex; ChangePainter runs on battle frames to read the number
            // keys.
            TheEpic.Self.Grid.HexMouseClickedLeftAction += PaintHex;
            BattleEvent.BattleFrameStarted(ChangePainter, true);

            _treeMaps = new[]
            {
                new ImageHelper(BelroTo.GetMapPath("epic/Data/Grid/biome_maps/spruce.bmp")), 
                new ImageHelper(BelroTo.GetMapPath("epic/Data/Grid/biome_maps/pine.bmp"))
            };
            _pixelToMetersRatio = _treeMaps[0].Height;

            var corners = (board.Parent as EpicTerrainHexMap).GetHexagonVertices();
            _corners = corners.Take(6).Concat(corners.Take(6)).Select(x => new Vector3(x.X, x.Y, 0)).ToArray();
            _cornersV2 = corners.Take(6).Select(x => new Vector3(x.X, x.Y, 0)).ToArray();

            if (File.Exists("epicMapTerrainTypeExport.json"))
            {
                // Duplicate coordinates in the file make ToDictionary throw.
                _exportData =
                    JsonConvert.DeserializeObject<List<Tuple<DiscretePointDto, TileTerrainType>>>(
                        File.ReadAllText("epicMapTerrainTypeExport.json")).ToDictionary(x => x.Item1,
                        y => new Tuple<TileTerrainType, int>(y.Item2, 0));
            }
        }

        static void ChangePainter(float time)
        {
            // Keys are tested from 1 to 5, so if several are pressed the lowest wins; with none
            // pressed no message is shown.
            if (Input.KeyDown(KeyCode.Alpha1))
            {
                _paintValue = TileTerrainType.Field;
            }
            else if (Input.KeyDown(KeyCode.Alpha2))
            {
                _paintValue = TileTerrainType.Forest;
            }
            else if (Input.KeyDown(KeyCode.Alpha3))
            {
                _paintValue = TileTerrainType.Hill;
            }
            else if (Input.KeyDown(KeyCode.Alpha4))
            {
                _paintValue = TileTerrainType.Mountain;
            }
            else if (Input.KeyDown(KeyCode.Alpha5))
            {
                _paintValue = TileTerrainType.Water;
            }
            else
            {
                return;
            }

            DebugMessage.Add("changed painter to " + _paintValue);
        }

        static void PaintHex(MapGridHex hex)
        {
            // Each paint rewrites the whole export file at once, so the file reflects every click.
            hex.Tile.TerrainType = _paintValue;
            Export(TheEpic.Self.Grid);
        }

        public static void DebugTile(MapGridHex selectedTile)
        {
            // Reruns estimation with debug on to draw arrows and list rotations; the result is
            // discarded, and debug output appears only when no export file was loaded.
            CreateTile(selectedTile.Board as TerrainHexMap<TileDto>, selectedTile.HexCoords, selectedTile.Tile, true);
        }

        public static void Export(EpicGrid epicGrid)
        {
            var data = new List<Tuple<DiscretePointDto, TileTerrainType, int>>();
            foreach (EpicMapGridHex grid in epicGrid.TerrainHexMap.Tiles)
            {
                // Seven height samples, six corners plus the center, are summed, divided by 7 and
                // truncated: a sum of 73.5 gives 10.
                float res = 0;

                for (int i = 0; i < 6; i++)
                {
                    res += World.Scene.GetGroundHeight(grid.HexagonCorner(i));
                }

                res += World.Scene.GetGroundHeight(grid.Entity.Position.Translation);

                data.Add(new Tuple<DiscretePointDto, TileTerrainType, int>(grid.EpicCoords, grid.Tile.TerrainType, (int)(res / 7f)));
            }

            // Enums are written as names; the relative path is the same one Init reads.
            File.WriteAllText("epicMapTerrainTypeExport.json",
                JsonConvert.SerializeObject(data, Formatting.Indented, new StringEnumConverter()));
        }
    }
}
