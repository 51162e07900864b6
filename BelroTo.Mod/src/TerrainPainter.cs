/*
 * A terrain height brush for the map editor. The constructor builds two cursor entities and
 * registers Update for every battle frame. While the terrain-painting tool is active, Update
 * raycasts the mouse onto terrain, moves the sphere cursor and rebuilds the brush, which is a map
 * from pixels of the tile under the cursor to a weight, plus a batch of marker spheres. A stroke
 * is StartPaint, then Paint each frame (raise, lower, or pull toward an average or fixed height),
 * then EndPaint, which refreshes every touched tile including physics. The static ConnectTiles
 * separately stitches shared edge and corner heights between neighbouring tiles of a 9 by 9 grid
 * whose resolutions may differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class TerrainPainter
    {
        /// <summary>
        /// cursor[0] is an instanced sphere placed at the hit point and scaled to the radius;
        /// cursor[1] draws the brush markers through its Rendered event.
        /// </summary>
        private Entity[] cursor = new Entity[2];
        /// <summary>
        /// Last terrain hit point. It keeps its previous value on frames where the raycast misses,
        /// and the brush is still rebuilt from it.
        /// </summary>
        private Transform _cursorPos;

        private bool _painting;

        /// <summary>
        /// Radius is in world units and SetBrush converts it to pixels. Strength is a percentage,
        /// so 100 applies each pixel's weight unchanged.
        /// </summary>
        public float Radius = 8;
        public float Strength = 100;
        public bool Average;
        public bool UseFixedHeight;
        public float FixedHeight;

        /// <summary>
        /// Keys are pixel coordinates within the single tile under the cursor, and values are
        /// per-pixel weights; the map is cleared and refilled every frame.
        /// </summary>
        private Dictionary<Vector2Int, float> _brush = new Dictionary<Vector2Int, float>();

        /// <summary>
        /// A percentage that CalculateBrushPoints divides by 100 to get the bezier control point,
        /// so 50 gives 0.5.
        /// </summary>
        public float BezierSize = 50;

        /// <summary>
        /// IconSize sets marker width (divided by 1000); IconHeight sets marker height scaled by
        /// weight (divided by 100).
        /// </summary>
        public int IconSize = 100;
        public int IconHeight = 100;

        private TerrainPixel _startPixel;
        /// <summary>
        /// Tiles touched during the current stroke, so that EndPaint refreshes each of them once.
        /// </summary>
        private HashSet<Vector2Int> _paintedTiles = new HashSet<Vector2Int>();

        private MeshRenderBatch[] _brushBatch;

        private uint[] colors = new uint[2];

        public bool UseBezier = true;

        public TerrainPainter()
        {
            cursor[0] = Assets.Get<Blueprint>("/mod/adjustment/Sphere/Sphere").CreateEntity(BlueprintCreationMode.Instanced);
            // An empty custom-rendered entity whose visible content is whatever TerrainBrush draws
            // when its Rendered event fires; the placeholder model gets a single LOD spanning 0 to
            // 100000.
            cursor[1] = new Entity()
            {
                Scene = World.Scene,
                CustomRendering = true,
                BoundingVolume = new BoundingVolume(new Vector3(-50f), 50f),
                Position = new Transform(Vector3.Zero),
                LodMode = EntityLodMode.Forced
            };

            cursor[1].Rendered += TerrainBrush;
            cursor[1].AddModelInstance(new Model(), Transform.Identity);
            cursor[1].GetModelInstanceModel(0).AddLod(new Vector2(0, 100000));

            colors[0] = uint.MaxValue;
            colors[1] = uint.MaxValue;

            for (int i = 0; i < cursor.Length; i++)
            {
                cursor[i].Scene = World.Scene;
                Helper.SetColor(cursor[i], colors[i]);
                Helper.SetMaterial(cursor[i], Assets.Get<Material>("/mod/x-misc/wireframe"));
            }
            BattleEvent.BattleFrameStarted(Update, true);

        }

        /// <summary>
        /// Draws the batch most recently built by SetBrush, and draws nothing until the first brush
        /// exists.
        /// </summary>
        private void TerrainBrush(Entity entity, View view)
        {
            if (_brushBatch == null)
                return;
            view.RenderBatches(_brushBatch);
        }

        public bool IsPainting => _painting;

        /// <summary>
        /// Both cursors are hidden first on every frame and shown again only when the raycast hits,
        /// so a miss leaves no stale cursor. The ray starts at the camera and reaches 1000 units
        /// along the mouse direction, and it is filtered to terrain meshes.
        /// </summary>
        private void Update(float time)
        {
            foreach (Entity entity in cursor)
            {
                Helper.SetVisible(entity, false);
            }
            RaycastHit rayCast = new RaycastHit();
            if (BelroTo.MapEditor.ActiveMapTool == MapEditor.MapEditingTools.TerrainPainter)
            {
                if (World.Scene.Raycast(Camera.ViewerPosition.Translation,
                    Helper.GetMouseVector().Forward * 1000f,
                    RaycastFlags.Mesh,
                    PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.Terrain),
                    out rayCast))
                {
                    _cursorPos = new Transform(rayCast.Position);
                    cursor[0].Position = _cursorPos;
                    foreach (Entity entity in cursor)
                    {
                        Helper.SetVisible(entity, BelroTo.MapEditor.ActiveMapTool == MapEditor.MapEditingTools.TerrainPainter);
                    }
                    ScaleArrows();
                }

                // Runs even when the ray missed, so the brush is rebuilt around the previous
                // _cursorPos.
                CalculateBrushPoints();
            }
        }

        /// <summary>
        /// _currentPixel is also the tile and pixel that ModifyTerrain edits, so the painted tile
        /// follows the cursor frame by frame.
        /// </summary>
        private void CalculateBrushPoints()
        {
            _currentPixel = TerrainHelper.PosToTerrainPixel(_cursorPos);
            SetBrush(_currentPixel,Radius, (BezierSize)/100f);
        }

        private TerrainPixel _currentPixel;
        private void SetBrush(TerrainPixel terrainPixel, float size = 10, float bezierPoint = 0.5f)
        {
            Vector2Int pos = terrainPixel.Pixel;
            int res = terrainPixel.TerrainTile.Resolution;
            float tileSize = World.Scene.Terrain.TileSize;

            // Converts the world radius to pixels. For example, Radius 8, tile size 64 and
            // resolution 256 give size 32, then s = 33, and the scan covers pos-33 through pos+32
            // on each axis. Pixels outside [0, res) are skipped, so the brush is clipped at the
            // tile edge and never reaches a neighbour.
            size = size / tileSize * res;

            List<Transform> markerTransforms = new List<Transform>();
            List<uint> colors = new List<uint>();

            _brush.Clear();

            int s = (int) Math.Round(size + 1);

            // Marker spacing in pixels. s = 33 gives ss = 2, so a marker sits on every second
            // pixel of each axis; any s below 20 gives ss = 1, a marker on every pixel.
            int ss = s / 20 + 1;

            for (int x = pos.X - s; x < pos.X + s; x++)
            {
                if (x >= res || x < 0)
                    continue;
                for (int z = pos.Y - s; z < pos.Y + s; z++)
                {
                    if (z >= res || z < 0)
                        continue;

                    float distance = Mathf.Sqrt(Mathf.Pow(pos.X - x, 2) + Mathf.Pow(pos.Y - z, 2));

                    // Pixels at exactly the radius are excluded, and the centre pixel has distance
                    // 0.
                    if (distance >= size)
                        continue;

                    // Normalised distance runs from 0 at the centre to just under 1 at the rim.
                    // The bezier reshapes it using bezierPoint; without the bezier, every pixel in
                    // the disc gets weight 1.
                    float faktor = distance / size;
                    if (UseBezier)
                        faktor = 1f-MathHelper.CalcQuadraticBezier(0, 1, faktor, 0, 1, bezierPoint,1f-bezierPoint);
                    else
                        faktor = 1f;

                    TerrainPixel tp = new TerrainPixel(terrainPixel.Tile, new Vector2Int(x, z));

                    // Each (x, z) is visited once after the Clear above, so Add never meets a
                    // duplicate key.
                    _brush.Add(tp.Pixel, faktor);

                    // Markers sit on a grid aligned to multiples of ss in tile pixel coordinates,
                    // not to the brush centre.
                    if (Math.Abs(z) % ss == 0 && Math.Abs(x) % ss == 0)
                    {
                        markerTransforms.Add(new Transform(tp.Position()).Scale(new Vector3((IconSize / 1000f), (IconSize / 1000f), faktor * IconHeight / 100f)));
                        // Red grows and blue shrinks with the weight: weight 1 gives (127, 0, 0)
                        // and weight 0 gives (0, 0, 127).
                        colors.Add(Helper.ColorToUInt((int) (faktor * 127), 0, (int) (127 - faktor * 127)));
                    }
                }
            }
            // A new batch is built every frame. If no marker was produced, for example when every
            // scanned pixel fell outside the tile, a single sphere is drawn at the cursor pixel
            // instead.
            _brushBatch = new MeshRenderBatch[1];
            if (!markerTransforms.Any())
            {
                _brushBatch[0] = World.View.CreateBatch(Assets.Get<Mesh>("/mod/adjustment/Sphere/sphere.lod3"),
                    Assets.Get<Material>("/core/default"), new Transform[1] {new Transform(terrainPixel.Position())});
            }
            else
            {
                _brushBatch[0] = World.View.CreateBatch(Assets.Get<Mesh>("/mod/adjustment/Sphere/sphere.lod3"),
                    Assets.Get<Material>("/core/default"), markerTransforms.ToArray(), colors.ToArray());
            }
        }

        private void ScaleArrows()
        {
            // Scales the sphere cursor by twice Radius; EndUpdate with the transform flag applies
            // the new instance transform.
            cursor[0].SetModelInstanceTransform(0, Transform.Identity.Scale(Radius * 2));
            cursor[0].EndUpdate(EntityUpdateFlags.Transform);
        }

        public void StartPaint()
        {
            _painting = true;
            // The start pixel is sampled once per stroke; ModifyTerrain reads its height when
            // Shift is held in fixed-height mode.
            _startPixel = TerrainHelper.PosToTerrainPixel(_cursorPos);
        }



        /// <summary>
        /// Expects StartPaint to have run first. time multiplies every height change, so the effect
        /// grows with frame duration.
        /// </summary>
        public void Paint(float time)
        {
            ModifyTerrain(time);
        }

        /// <summary>
        /// Pixel bounds passed to the per-frame graphics-only update of the tile.
        /// </summary>
        int _modifiedPixelMinX;
        int _modifiedPixelMaxX;
        int _modifiedPixelMinY;
        int _modifiedPixelMaxY;
        private void ModifyTerrain(float time)
        {
            // Without left Shift the brush raises terrain and with it the brush lowers. In
            // fixed-height mode, Shift instead re-samples the target from the stroke's start pixel
            // and rebuilds the editor's right menu.
            bool modus = !Input.KeyDown(KeyCode.LShift);
            if (!modus && UseFixedHeight)
            {
                FixedHeight = _startPixel.TerrainTile.GetHeight(_startPixel.Pixel);
                (BelroTo.Game as MapEditor)?.MainPanel.CreateRightMenu();
            }
            // Edits go to the tile under the cursor, the same tile the brush keys are pixel
            // coordinates of each frame.
            TerrainTile tile = _currentPixel.TerrainTile;
            _paintedTiles.Add(_currentPixel.Tile);
            float avgHeight = 0;
            if (Average || UseFixedHeight)
            {
                if (UseFixedHeight)
                    avgHeight = FixedHeight;
                else
                {
                    // Weighted mean of the brush heights. For example, heights 10 and 20 with
                    // weights 1 and 0.5 give (10 + 10) / 1.5 ≈ 13.33.
                    avgHeight = _brush.Sum(r => tile.GetHeight(r.Key) * r.Value) / _brush.Sum(r => r.Value);
                }
            }
            foreach (var point in _brush)
            {
                float faktor = point.Value * (Strength / 100f);
                Vector2Int pixel = point.Key;

                float height = tile.GetHeight(pixel);
                float change = 0;

                if (Average || UseFixedHeight)
                {
                    // Moves each pixel part of the way toward the target. With weight 1, Strength
                    // 100, time 0.1, height 0 and target 20, the change is 20 × 0.1 × 0.1 = 0.2.
                    // This mode overrides Shift raising or lowering.
                    change = (avgHeight - height) * (faktor / 10) * time;
                }
                else if (modus)
                {
                    // Raising with weight 1, Strength 100 and time 0.5 adds 0.5 to the height.
                    change = faktor * time;
                }
                else
                {
                    change = -faktor * time;
                }

                tile.SetHeight(pixel, height + change);
            }

            // LINQ Min and Max throw on an empty sequence, so this step needs at least one brush
            // pixel.
            _modifiedPixelMinX = Math.Min(_modifiedPixelMinX, _brush.Keys.Min(n => n.X));
            _modifiedPixelMaxX = Math.Max(_modifiedPixelMinX, _brush.Keys.Max(n => n.X));
            _modifiedPixelMinY = Math.Min(_modifiedPixelMinY, _brush.Keys.Min(n => n.Y));
            _modifiedPixelMaxY = Math.Max(_modifiedPixelMinY, _brush.Keys.Max(n => n.Y));
            
            // Only graphics are refreshed per frame; physics waits for EndPaint.
            tile.EndUpdate(TerrainTileUpdateFlags.Graphics,
                new Vector2Int(_modifiedPixelMinX, _modifiedPixelMinY),
                new Vector2Int(_modifiedPixelMaxX, _modifiedPixelMaxY));
        }

        public void EndPaint()
        {
            _painting = false;
            // On stroke end each painted tile is refreshed whole including physics, which
            // per-frame painting skips for speed.
            foreach (var painted in _paintedTiles)
                World.Scene.Terrain.GetTile(painted).EndUpdate(TerrainTileUpdateFlags.Graphics | TerrainTileUpdateFlags.PhysicsGeometry,
                    Vector2Int.Zero, World.Scene.Terrain.GetTile(painted).Resolution - 1);
            // Clearing ends the stroke's record of touched tiles.
            _paintedTiles.Clear();
        }

        /// <summary>
        /// Records the resolution of each tile at grid positions 0 to 8. A GetTile that throws is
        /// swallowed, so that position is left out of the lookup. Each tile then gets its far
        /// corner averaged with the tiles sharing it, and its right and upper edges matched to
        /// those neighbours.
        /// </summary>
        public static void ConnectTiles()
        {
            Dictionary<Vector2Int, int> tilesLookup = new Dictionary<Vector2Int, int>();
            for (int x = 0; x < 9; x++)
            {
                for (int y = 0; y < 9; y++)
                {
                    try
                    {
                        Vector2Int tilePos = new Vector2Int(x, y);
                        TerrainTile t = World.Scene.Terrain.GetTile(tilePos);
                        int resolution = t.Resolution;
                        tilesLookup.Add(tilePos, resolution);
                    }
                    catch
                    {
                    }
                }
            }

            Gui.Message(tilesLookup.Count);

            KeyValuePair<Vector2Int, int> highest = tilesLookup.OrderByDescending(d => d.Value).First();

            foreach (var tile in tilesLookup)
            {
                //care for lower res tiles
                int max = 0;
                int count = 0;
                float edgeSum = 0;
                // Offsets (0,0), (1,0), (0,1) and (1,1) cover the four tiles meeting at this
                // tile's far corner. Only tiles of the highest resolution among them contribute,
                // and finding a higher one resets the sum. Resolutions 65, 65, 129 and 129 average
                // just the two 129 tiles.
                for (int i = 0; i < 4; i++)
                {
                    Vector2Int pos = new Vector2Int(tile.Key.X + i % 2, tile.Key.Y + i / 2);
                    if (pos.X < 9 && pos.Y < 9
                        && pos.X >= 0 && pos.Y >= 0
                        && tilesLookup.ContainsKey(pos))
                    {
                        if (tilesLookup[pos] > max)
                        {
                            max = tilesLookup[pos];
                            count = 0;
                            edgeSum = 0;
                        }
                        if (tilesLookup[pos] == max)
                        {
                            // A tile in the same column as this one shares the corner at its far x
                            // pixel (res-1), and one column over shares it at x = 0. The same rule
                            // applies to y.
                            Vector2Int edge = new Vector2Int(pos.X == tile.Key.X ? tilesLookup[pos] - 1 : 0, pos.Y == tile.Key.Y ? tilesLookup[pos] - 1 : 0);
                            edgeSum += World.Scene.Terrain.GetTile(pos).GetHeight(edge);
                            count++;
                        }
                    }
                }

                // Every existing tile at this corner is set to the same averaged height; the tile
                // itself always qualifies, so count is at least one.
                for (int i = 0; i < 4; i++)
                {
                    Vector2Int pos = new Vector2Int(tile.Key.X + i % 2, tile.Key.Y + i / 2);
                    if (tilesLookup.ContainsKey(pos))
                    {
                        Vector2Int edge = new Vector2Int(pos.X == tile.Key.X ? tilesLookup[pos] - 1 : 0, pos.Y == tile.Key.Y ? tilesLookup[pos] - 1 : 0);
                        World.Scene.Terrain.GetTile(pos).SetHeight(edge, edgeSum / count);
                        // Each corner write refreshes only that single pixel, for both graphics
                        // and physics.
                        World.Scene.Terrain.GetTile(pos).EndUpdate(TerrainTileUpdateFlags.Graphics | TerrainTileUpdateFlags.PhysicsGeometry, edge, edge);
                    }
                }

                TerrainTile thisTile = World.Scene.Terrain.GetTile(tile.Key);

                //care for same and higher res tiles same and upper
                for (int i = 0; i < 2; i++)
                {
                    // i = 0 is the right neighbour (X+1) and i = 1 is the upper neighbour (Y+1).
                    Vector2Int pos = new Vector2Int(tile.Key.X + (i == 0 ? 1 : 0), tile.Key.Y + (i == 1 ? 1 : 0));
                    if (pos.X < 9 && pos.Y < 9
                        && pos.X >= 0 && pos.Y >= 0)
                    {
                        TerrainTile tSameOrUpper = World.Scene.Terrain.GetTile(pos);
                        if (tilesLookup.ContainsKey(pos))
                        {
                            // a and b are ratios of edge intervals. This tile at 65 and a
                            // neighbour at 129 give a = 128 / 64 = 2 and b = max(0, 1) = 1, and
                            // equal resolutions give a = b = 1. The index runs over interior
                            // pixels of the finer edge; index/a maps into this tile and index/b
                            // into the neighbour.
                            int a = Math.Max((tilesLookup[pos] - 1) / (tilesLookup[tile.Key] - 1), 1);
                            int b = Math.Max((tilesLookup[tile.Key] - 1) / (tilesLookup[pos] - 1), 1);
                            for (int index = 1; index < Math.Max(tilesLookup[tile.Key], tilesLookup[pos]) - 1; index++)
                            {
                                // First pass: pixels present on both edges. Equal resolutions are
                                // averaged; otherwise the higher-resolution tile's height is
                                // copied into the coarser one.
                                if (index % a == 0 && index % b == 0)
                                {
                                    // This tile's far edge (res-1) on the axis facing the
                                    // neighbour, paired with the neighbour's near edge (0).
                                    Vector2Int edgeOnOthers = new Vector2Int(i == 0 ? tile.Value - 1 : index / a, i == 1 ? tile.Value - 1 : index / a);
                                    Vector2Int edgeOnUpper = new Vector2Int(i == 0 ? 0 : index / b, i == 1 ? 0 : index / b);
                                    float height1 = thisTile.GetHeight(edgeOnOthers);
                                    float height2 = tSameOrUpper.GetHeight(edgeOnUpper);
                                    Gui.Message(height1);
                                    Gui.Message(height2);
                                    float height;
                                    if (a == b) //same res
                                        height = (height1 + height2) / 2;
                                    else if (a > b) // we are lower res
                                        height = height2;
                                    else // we are higher res
                                        height = height1;
                                    thisTile.SetHeight(edgeOnOthers, height);
                                    tSameOrUpper.SetHeight(edgeOnUpper, height);
                                }
                            }
                            // Second pass: pixels that exist only on the finer edge are linearly
                            // interpolated from the two surrounding coarse pixels. With a = 2 and
                            // index 5, t = 1, so the neighbour's pixel 5 gets half of this tile's
                            // pixel 2 plus half of pixel 3.
                            for (int index = 1; index < Math.Max(tilesLookup[tile.Key], tilesLookup[pos]) - 1; index++)
                            {
                                if (index % a != 0 || index % b != 0)
                                {
                                    Vector2Int edgeOnOthers = new Vector2Int(i == 0 ? tile.Value - 1 : index / a, i == 1 ? tile.Value - 1 : index / a);
                                    Vector2Int edgeOnUpper = new Vector2Int(i == 0 ? 0 : index / b, i == 1 ? 0 : index / b);
                                    if (index % a != 0) //we are higher res
                                    {
                                        int t = index % a;
                                        float height1 = thisTile.GetHeight(edgeOnOthers);
                                        // The next coarse pixel along the edge, index/a + 1, is
                                        // the far end of the interpolation.
                                        float height2 = thisTile.GetHeight(new Vector2Int(i == 0 ? tile.Value - 1 : index / a + 1, i == 1 ? tile.Value - 1 : index / a + 1));
                                        float heightMix = height1 * ((a - t) / (float)a) + height2 * (t / (float)a);
                                        tSameOrUpper.SetHeight(edgeOnUpper, heightMix);
                                    }
                                    if (index % b != 0) //we are lower res
                                    {
                                        int t = index % b;
                                        float height1 = tSameOrUpper.GetHeight(edgeOnUpper);
                                        float height2 = tSameOrUpper.GetHeight(new Vector2Int(i == 0 ? 0 : index / b + 1, i == 1 ? 0 : index / b + 1));
                                        float heightMix = height1 * ((b - t) / (float)b) + height2 * (t / (float)b);
                                        thisTile.SetHeight(edgeOnOthers, heightMix);
                                    }

                                }
                            }

                            // The neighbour is refreshed whole, graphics and physics, after its
                            // shared edge is written.
                            tSameOrUpper.EndUpdate(TerrainTileUpdateFlags.Graphics | TerrainTileUpdateFlags.PhysicsGeometry, Vector2Int.Zero, new Vector2Int(tilesLookup[pos] - 1, tilesLookup[pos] - 1));
                        }
                    }
                }

                // This tile is refreshed whole once its corner and both edges are done.
                thisTile.EndUpdate(TerrainTileUpdateFlags.Graphics | TerrainTileUpdateFlags.PhysicsGeometry, Vector2Int.Zero, new Vector2Int(tile.Value - 1, tile.Value - 1));

            }
        }
    }
}
