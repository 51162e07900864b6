/*
 * Edits the heightmap of one terrain tile at a time from mouse and keyboard input. The constructor
 * picks the highest-resolution tile, places its origin at world X,Y zero, and registers UserInput
 * to run every battle frame; End detaches it and removes the brush markers. Each frame UserInput
 * handles tile switching, undo and painting, then marches a ray from the camera to pick the
 * selected pixel. SetBrush turns that pixel into weighted brush pixels and on-screen markers.
 * ModifyTerrain applies one frame of change per brush pixel, saves pre-stroke heights for undo and
 * keeps the optional height cache in step. The stroke's whole bounding box is refreshed when every
 * mouse button is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    class TerrainEditing
    {
        /// <summary>
        /// Brush size threshold in world units. Below it, +/- steps are additive and the size bar
        /// is green and scaled to this value. Above it, steps are multiplicative, the bar is red,
        /// and during a stroke the brush footprint and selection stay frozen instead of following
        /// the cursor.
        /// </summary>
        public static float MaxMiniBrushSize = 110;
        /// <summary>
        /// Size of the active tile.
        /// </summary>
        float _terrainSize = 0;
        /// <summary>
        /// Resolution of the tile map.
        /// </summary>
        int _terrainResolution;
        /// <summary>
        /// Index of the selected tile.
        /// </summary>
        Vector2Int _tile;
        // Cache tilemap for speed
        Dictionary<Vector2Int, float> _tileHeight = null;
        /// <summary>
        /// Selected vertex.
        /// </summary>
        Vector2Int _selection = new Vector2Int(0, 0);

        /// <summary>
        /// Brush points, with weights baked in.
        /// </summary>
        List<Tuple<Vector2Int, float>> _brush = new List<Tuple<Vector2Int, float>>();

        /// <summary>
        /// Pixel box of the last SetBrush call, clamped to 0..resolution-1. ModifyTerrain passes it
        /// to EndUpdate each frame and folds it into the stroke box.
        /// </summary>
        Vector2Int _brushLowerLeft;
        Vector2Int _brushUpperRight;

        /// <summary>
        /// Brush points, visual representation only.
        /// </summary>
        List<Tuple<Vector2Int, float>> _visualBrush = new List<Tuple<Vector2Int, float>>();

        /// <summary>
        /// Debug visuals
        /// </summary>
        List<GuiObject> _visualise = new List<GuiObject>();

        public enum EditModeType
        {
            Terrain,
        }

        /// <summary>
        /// Defaults to Terrain, the enum's first value, so the editing branch in UserInput runs
        /// before any key is pressed.
        /// </summary>
        private EditModeType _editMode;

        /// <summary>
        /// Size of terrain brush
        /// </summary>
        public float BrushSize = 10f;

        public GuiObject BrushSizeGui;
        public GuiObject BrushBezierGui;

        /// <summary>
        /// Falloff shape passed to SetBrush as bezierPoint, kept within 0..1 by SetBrushBezier.
        /// </summary>
        public float BezierSize = 0.5f;

        /// <summary>
        /// Each entry maps a pixel to its height before one stroke. ModifyTerrain appends one entry
        /// per stroke and drops the oldest past 10, and Ctrl+Z pops the last.
        /// </summary>
        public List<Dictionary<Vector2Int, float>> TerrainMapUndo;

        Vector2Int _terrainOffset;
        /// <summary>
        /// Resolution of each existing tile, filled once in the constructor and used only to find
        /// the highest.
        /// </summary>
        private Dictionary<Vector2Int, int> _resolution;
        private int _vegetationLayers;
        private int _selectedVegLayer = 0;

        /// <summary>
        /// Resolved through _terrain on every access, so after SelectTile all reads and writes go
        /// to the new tile.
        /// </summary>
        public TerrainTile TerrainTile { get { return _terrain.GetTile(_tile); } }
        private Terrain _terrain;
        private bool _terrainEditingActive = false;
        /// <summary>
        /// Pixel bounding box of everything changed in the current stroke or undo. Minima start at
        /// resolution and maxima at -resolution so the first Min/Max replaces them.
        /// </summary>
        private int _modifiedPixelMinX;
        private int _modifiedPixelMaxX;
        private int _modifiedPixelMinY;
        private int _modifiedPixelMaxY;

        public TerrainEditing()
        {
            _terrain = World.Scene.Terrain;

            // Sets the tile size and resolution so that SetBrushSize and SetBrushBezier below do
            // not divide by a zero tile size inside SetBrush.
            SelectTile(new Vector2Int(0, 0));

            // Registers UserInput as a per-frame callback; End calls the same method with false.
            BattleEvent.BattleFrameStarted(this.UserInput, true);

            // Two thin vertical bars at x 99 and 99.5 show brush size (moved by SetBrushSize) and
            // falloff (moved by SetBrushBezier).
            BrushSizeGui = BelroTo.Game.ClientEntity.Gui.Add("");
            BrushSizeGui.WidgetSize = new Vector2(0.4f, 100f);
            BrushSizeGui.WidgetPosition = new Vector2(99f, 0f);
            BrushSizeGui.BackgroundColor = 0xFFFF0000;

            BrushBezierGui = BelroTo.Game.ClientEntity.Gui.Add("");
            BrushBezierGui.WidgetSize = new Vector2(0.4f, 100f);
            BrushBezierGui.WidgetPosition = new Vector2(99.5f, 0f);
            BrushBezierGui.BackgroundColor = 0xFF0000FF;

            SetBrushSize(BrushSize);
            SetBrushBezier(BezierSize);

            TerrainMapUndo = new List<Dictionary<Vector2Int, float>>();

            var tileDimensions = _terrain.NumTiles;
            _resolution = new Dictionary<Vector2Int, int>();

            // Get highest resolution tile as resolution
            for (int x = 0; x < tileDimensions.X; x++)
            {
                for (int y = 0; y < tileDimensions.Y; y++)
                {
                    var thisTile = new Vector2Int(x, y);
                    if (_terrain.HasTile(thisTile))
                    {
                        _resolution.Add(thisTile, _terrain.GetTile(thisTile).Resolution);
                    }
                }
            }

            // First throws if no tile exists. Example: highest tile (2,1) with tile size 1000
            // gives offset (-2000,-1000), so offset + tile * size is zero for that tile and its
            // pixel 0,0 maps to world X,Y = 0.
            Vector2Int highestRes = _resolution.OrderByDescending(d => d.Value).First().Key;
            _terrainOffset = new Vector2Int((int)(-highestRes.X * _terrain.TileSize), (int)(-highestRes.Y * _terrain.TileSize));

            SelectTile(highestRes);
        }

        private void SelectTile(Vector2Int vector2Int)
        {
            _terrainSize = _terrain.TileSize;
            _tile = vector2Int;
            _terrainResolution = TerrainTile.Resolution;

            // If small enough, read values
            if (_terrainResolution <= 512)
            {
                // At resolution 512 the cache holds 262,144 heights; larger tiles skip the cache,
                // and GetGroundHeight queries the scene instead.
                _tileHeight = new Dictionary<Vector2Int, float>();

                // Read height values from map
                for (int x = 0; x < _terrainResolution; x++)
                {
                    for (int y = 0; y < _terrainResolution; y++)
                    {
                        _tileHeight.Add(new Vector2Int(x, y), TerrainTile.GetHeight(new Vector2Int(x, y)));
                    }
                }
            }
            else
            {
                _tileHeight = null;
            }

            _selectedVegLayer = 0;

            Gui.Message("veg layers: " + _vegetationLayers, 0xFF000000);
        }

        float _fixedHeight = 0;
        private float GetGroundHeight(Vector3 position)
        {
            // The cache is filled in SelectTile and kept current by edits and undo.
            if (_tileHeight == null)
                return TerrainHelper.GetGroundHeight(World.Scene, position, true);
            else
            {
                // A pixel outside the cached 0..resolution-1 range reads as 0.
                Vector2Int pixel = PosToPixel(position);
                if (_tileHeight.ContainsKey(pixel))
                    return _tileHeight[pixel];
                return 0;
            }
        }


        private Transform ConvertTerrainPixelToPos(Vector2Int pixel)
        {
            return ConvertTerrainPixelToPos(pixel.X, pixel.Y);
        }

        private Transform ConvertTerrainPixelToPos(int x, int y)
        {
            Vector3 vector = new Vector3(x, y, 0) / _terrainResolution * _terrainSize + new Vector3(_terrainOffset.X + _tile.X, _terrainOffset.Y + _tile.Y, 0) * _terrainSize;
            vector.Z = GetGroundHeight(vector);

            if (vector.Z == float.MinValue)
            {
                vector.Z = 10;
            }

            return new Transform(vector);
        }



        private void UserInput(float time)
        {
            // Start of the selection ray; the loop at the end moves this transform forward.
            var checkPos = Camera.ViewerPosition;

            if (InputHandler.KeyClicked(KeyCode.NUMPAD_DECIMAL))
            {
                SelectTile(checkPos);
                // Undo entries hold pixel indices of the previous tile only; an open stroke starts a new entry.
                TerrainMapUndo.Clear();
                if (_terrainEditingActive) TerrainMapUndo.Add(new Dictionary<Vector2Int, float>());
            }

            // Stays true unless a stroke is already running with a brush above MaxMiniBrushSize.
            // In that case it is false, the stroke's brush pixels are kept and the ray march is
            // skipped, so the large brush stays where the stroke began.
            bool largeBrush = true;

            if (_editMode == EditModeType.Terrain|| _terrainEditingActive)
            {
                // Undo is refused mid-stroke because the last entry is the one still being filled.
                if (InputHandler.KeyDown(KeyCode.CONTROL_LEFT) && InputHandler.KeyClicked(KeyCode.Z) && !_terrainEditingActive)
                {
                    if (TerrainMapUndo.Count > 0)
                    {
                        var lastchange = TerrainMapUndo[TerrainMapUndo.Count - 1];
                        TerrainMapUndo.RemoveAt(TerrainMapUndo.Count - 1);

                        // Rebuilds the bounding box from the restored pixels only, then refreshes
                        // normals and bounds once for that box.
                        _modifiedPixelMinX = _terrainResolution;
                        _modifiedPixelMaxX = -_terrainResolution;
                        _modifiedPixelMinY = _terrainResolution;
                        _modifiedPixelMaxY = -_terrainResolution;

                        foreach (var item in lastchange)
                        {
                            TerrainTile.SetHeight(item.Key, item.Value);
                            if (_tileHeight != null) _tileHeight[item.Key] = item.Value;

                            _modifiedPixelMinX = Math.Min(_modifiedPixelMinX, item.Key.X);
                            _modifiedPixelMaxX = Math.Max(_modifiedPixelMaxX, item.Key.X);
                            _modifiedPixelMinY = Math.Min(_modifiedPixelMinY, item.Key.Y);
                            _modifiedPixelMaxY = Math.Max(_modifiedPixelMaxY, item.Key.Y);
                        }

                        TerrainTile.EndUpdate(TerrainTileUpdateFlags.RecalculateNormals | TerrainTileUpdateFlags.RecalculateBounds, new Vector2Int(_modifiedPixelMinX, _modifiedPixelMinY), new Vector2Int(_modifiedPixelMaxX, _modifiedPixelMaxY));
                    }
                    else
                    {
                        Gui.Message("sorry, no undos left :(", uint.MaxValue);
                    }
                }

                if (InputHandler.KeyDown(KeyCode.MOUSE_LEFT))
                {
                    // The first frame of a stroke resets the stroke box; ModifyTerrain then opens
                    // the undo entry.
                    if (!_terrainEditingActive)
                    {
                        _modifiedPixelMinX = _terrainResolution;
                        _modifiedPixelMaxX = -_terrainResolution;
                        _modifiedPixelMinY = _terrainResolution;
                        _modifiedPixelMaxY = -_terrainResolution;
                    }
                    else
                    {
                        if (BrushSize > MaxMiniBrushSize)
                            largeBrush = false;
                    }

                    SetBrush(_selection, BrushSize, BezierSize, largeBrush);
                    // With C held, the left button moves heights toward the height sampled by
                    // right button with C; otherwise it raises.
                    ModifyTerrain(true, InputHandler.KeyDown(KeyCode.C), InputHandler.KeyDown(KeyCode.C));
                }
                else if (InputHandler.KeyDown(KeyCode.MOUSE_RIGHT))
                {
                    if (!_terrainEditingActive)
                    {
                        _modifiedPixelMinX = _terrainResolution;
                        _modifiedPixelMaxX = -_terrainResolution;
                        _modifiedPixelMinY = _terrainResolution;
                        _modifiedPixelMaxY = -_terrainResolution;
                    }
                    else
                    {
                        if (BrushSize > MaxMiniBrushSize)
                            largeBrush = false;
                    }

                    SetBrush(_selection, BrushSize, BezierSize, largeBrush);
                    // Right button with C only samples the ground height at the selection into
                    // _fixedHeight and edits nothing; otherwise it lowers.
                    if (InputHandler.KeyDown(KeyCode.C))
                        _fixedHeight = GetGroundHeight(PixelToPos(_selection).Translation);
                    else
                        ModifyTerrain(false);
                }
                else if (InputHandler.KeyDown(KeyCode.MOUSE_CENTER))
                {
                    if (!_terrainEditingActive)
                    {
                        _modifiedPixelMinX = _terrainResolution;
                        _modifiedPixelMaxX = -_terrainResolution;
                        _modifiedPixelMinY = _terrainResolution;
                        _modifiedPixelMaxY = -_terrainResolution;
                    }
                    else
                    {
                        if (BrushSize > MaxMiniBrushSize)
                            largeBrush = false;
                    }

                    SetBrush(_selection, BrushSize, BezierSize, largeBrush);
                    // Middle button smooths: every brush pixel moves toward the brush's weighted
                    // mean height.
                    ModifyTerrain(true, true, false);
                }
                else if (_terrainEditingActive)
                {
                    // All buttons released: finishes the stroke with one normals and bounds
                    // refresh over the whole stroke box.
                    _terrainEditingActive = false;
                    TerrainTile.EndUpdate(TerrainTileUpdateFlags.RecalculateNormals | TerrainTileUpdateFlags.RecalculateBounds, new Vector2Int(_modifiedPixelMinX, _modifiedPixelMinY), new Vector2Int(_modifiedPixelMaxX, _modifiedPixelMaxY));
                    _modifiedPixelMinX = 0;
                    _modifiedPixelMaxX = 0;
                    _modifiedPixelMinY = 0;
                    _modifiedPixelMaxY = 0;
                }
            }

            if (largeBrush)
            {
                // Marches forward with growing steps: 1 up to 50, 2 up to 150, 10 up to 1000 and
                // 100 up to 10000, testing the position at each total i. The first point below
                // ground becomes the selection. If none is found by i = 10000, the current
                // selection is applied again, which refreshes the markers.
                int i = 0;
                while (i <= 10000)
                {
                    int step;
                    if (i < 50)
                        step = 1;
                    else if (i < 150)
                        step = 2;
                    else if (i < 1000)
                        step = 10;
                    else if (i < 10000)
                        step = 100;
                    else step = 1000;

                    if (checkPos.Translation.Z < GetGroundHeight(checkPos.Translation))
                    {
                        Vector2Int pixel = PosToPixel(checkPos);
                        SelectTerrainPixel(pixel);
                        break;
                    }
                    checkPos = checkPos.Translate(checkPos.Forward * step);
                    if (i >= 10000)
                    {
                        SelectTerrainPixel(_selection);
                        break;
                    }

                    i += step;
                }
            }
        }

        private void SelectTile(Transform checkPos)
        {
            Vector3 posInTilemap = checkPos.Translation;
            posInTilemap.X -= _terrainOffset.X;
            posInTilemap.Y -= _terrainOffset.Y;
            var tileVector = posInTilemap / _terrainSize;

            // Example: offset X -2000, tile size 1000, camera X 500 gives 2500 / 1000 = 2.5,
            // truncated to tile 2.
            var newTile = new Vector2Int((int)(tileVector.X), (int)(tileVector.Y));

            Gui.Message(newTile, uint.MaxValue);

            SelectTile(newTile);
        }

        /// <summary>
        /// Interpolate weight change of terrain following brush
        /// </summary>
        /// <param name="raise">if the terrain should be raised or lowered</param>
        private void ModifyTerrain(bool raise = true, bool average = false, bool useFixedHeight = false)
        {
            // The first call of a stroke opens a new undo entry; later frames of the same stroke
            // add to it.
            if (!_terrainEditingActive)
            {

                _terrainEditingActive = true;
                // Undo
                TerrainMapUndo.Add(new Dictionary<Vector2Int, float>());
                if (TerrainMapUndo.Count > 10) TerrainMapUndo.RemoveAt(0); // Only keep 10
            }
            float avg = 0;
            if (average)
            {
                // avg is the fixed height or the brush's weighted mean of current heights.
                // Example: heights 10 and 20 with weights 1 and 0.5 give (10 + 10) / 1.5 ≈ 13.3.
                if (useFixedHeight)
                    avg = _fixedHeight;
                else
                    avg = _brush.Sum(r => TerrainTile.GetHeight(r.Item1) * r.Item2) / _brush.Sum(r => r.Item2);
            }

            foreach (var brushPixel in _brush)
            {
                float weight = brushPixel.Item2;
                Vector2Int pixel = brushPixel.Item1;

                float oldHeight = TerrainTile.GetHeight(pixel);

                // Undo
                if (!TerrainMapUndo[TerrainMapUndo.Count - 1].ContainsKey(pixel))
                {
                    TerrainMapUndo[TerrainMapUndo.Count - 1].Add(pixel, oldHeight);
                }

                float change = 0;
                // Per frame, averaging closes 1% of the gap times weight; for example, avg 20,
                // height 10 and weight 1 move the height 0.1. Raising or lowering moves 0.1 times
                // weight. Left Ctrl then scales by 0.3, else Left Alt by 10, else Left Shift by
                // 2.5.
                if (average)
                    change = (avg - oldHeight) * weight * 0.01f;
                else if(raise)
                    change = weight * 0.1f;
                else
                    change = weight * -0.1f;

                if (InputHandler.KeyDown(KeyCode.CONTROL_LEFT))
                {
                    change *= 0.3f;
                }
                else
                if (InputHandler.KeyDown(KeyCode.ALT_LEFT))
                {
                    change *= 10f;
                }
                else if (InputHandler.KeyDown(KeyCode.SHIFT_LEFT))
                {
                    change *= 2.5f;
                }
                
                TerrainTile.SetHeight(pixel, oldHeight + change);
                // Keeps the cache, when present, equal to the tile so GetGroundHeight sees the
                // edit.
                if (_tileHeight != null) _tileHeight[pixel] = oldHeight + change;
            }

            // Refreshes just this frame's brush box now; the stroke box below is refreshed again
            // on release.
            TerrainTile.EndUpdate(TerrainTileUpdateFlags.RecalculateNormals | TerrainTileUpdateFlags.RecalculateBounds, _brushLowerLeft, _brushUpperRight);

            Development.SetEdited(true);

            _modifiedPixelMinX = Math.Min(_modifiedPixelMinX,_brushLowerLeft.X);
            _modifiedPixelMaxX = Math.Max(_modifiedPixelMaxX, _brushUpperRight.X);
            _modifiedPixelMinY = Math.Min(_modifiedPixelMinY, _brushLowerLeft.Y);
            _modifiedPixelMaxY = Math.Max(_modifiedPixelMaxY, _brushUpperRight.Y);
        }


        private void SelectTerrainPixel(Vector2Int pixel)
        {
            // A new pixel rebuilds only the markers and box (setBrush false), not the paint
            // footprint. An unchanged pixel just repositions the existing markers for the current
            // camera.
            if (pixel.X != _selection.X || pixel.Y != _selection.Y)
            {
                _selection = pixel;
                SetBrush(pixel, BrushSize, BezierSize);
                return;
            }

            UpdateVisualBrush();
        }

        private void SetBrush(Vector2Int pixel, float size = 10, float bezierPoint = 0.5f, bool setBrush = false)
        {
            // Converts the world radius to pixels. Example: tile size 1000, resolution 512 and
            // radius 10 give 5.12 pixels, halfWidth 6 and skip 1 (a marker on every pixel). Radius
            // 200 gives 102.4 pixels, halfWidth 103 and skip 10.
            size = size / _terrainSize * _terrainResolution;
                
            // With setBrush false the previous paint pixels are kept.
            if(setBrush)
                _brush.Clear();
            _visualBrush.Clear();
            int halfWidth = (int)Math.Round(size + 1);
            _brushLowerLeft = new Vector2Int(Math.Max(pixel.X - halfWidth, 0), Math.Max(pixel.Y - halfWidth, 0));
            _brushUpperRight = new Vector2Int(Math.Min(pixel.X + halfWidth, _terrainResolution - 1), Math.Min(pixel.Y + halfWidth, _terrainResolution - 1));

            int skip = (int)Math.Max(Math.Round(size / 10), 1);

            // Upper bounds are exclusive, so the scan covers pixel - halfWidth to pixel +
            // halfWidth - 1, and pixels outside the tile are skipped.
            for (int x = pixel.X - halfWidth; x < pixel.X + halfWidth; x++)
            {
                if (x >= _terrainResolution || x < 0)
                    continue;

                for (int y = pixel.Y - halfWidth; y < pixel.Y + halfWidth; y++)
                {
                    if (y >= _terrainResolution || y < 0)
                        continue;

                    // Markers go only on pixels whose offsets from the centre are multiples of
                    // skip, which keeps the grid to about 21 markers across for a 102.4-pixel
                    // radius.
                    bool addMarker = (pixel.X - x) % skip == 0 && (pixel.Y - y) % skip == 0;

                    if (setBrush || addMarker)
                    {

                        float distance = Mathf.Sqrt(Mathf.Pow(pixel.X - x, 2) + Mathf.Pow(pixel.Y - y, 2));

                        // Only pixels strictly inside the radius count. Their normalised distance
                        // 0..1 goes through CalcQuadraticBezier with bezierPoint and 1 -
                        // bezierPoint and is then subtracted from 1.
                        if (distance < size)
                        {
                            float weight = distance / size;
                            weight = 1.0f - MathHelper.CalcQuadraticBezier(0, 1, weight, 0, 1, bezierPoint, 1f - bezierPoint);


                            if (setBrush)
                                _brush.Add(new Tuple<Vector2Int, float>(new Vector2Int(x, y), weight));
                            if (addMarker)
                                _visualBrush.Add(new Tuple<Vector2Int, float>(new Vector2Int(x, y), weight));

                        }
                    }
                }
            }

            // Update now, don't wait for frame update
            UpdateVisualBrush();
        }

        private void UpdateVisualBrush()
        {
            // Resizes the marker pool to match _visualBrush, removing surplus markers from the
            // front or adding new ones with Duration -1.
            int dif = _visualise.Count - _visualBrush.Count;
            if (dif > 0)
            {
                _visualise.GetRange(0, dif).ForEach(x => BelroTo.Game.ClientEntity.Gui.Remove(x));
                _visualise.RemoveRange(0, dif);
            }
            else if (dif < 0)
            {
                for (int i = 0; i < Math.Abs(dif); i++)
                {
                    GuiObject marker = BelroTo.Game.ClientEntity.Gui.Add("");
                    marker.Duration = -1;
                    marker.WidgetSize = new Vector2(0.8f, 0.8f);
                    _visualise.Add(marker);
                }
            }

            int markerIndex = 0;
            foreach (var pixel in _visualBrush)
            {
                var pos = PixelToPos(pixel.Item1);

                // Projected XY is scaled by 100 and shifted by 0.4, half the 0.8 marker size.
                _visualise[markerIndex].WidgetPosition = World.View.Project(pos.Translation).XY * 100 - 0.4f;
                // Colour runs from ColorToUInt(0, 0, 127, 255) at weight 0 to (127, 0, 0, 255) at
                // weight 1.
                _visualise[markerIndex].BackgroundColor = Helper.ColorToUInt((int)(pixel.Item2 * 127), 0, (int)(127 - pixel.Item2 * 127), 255);
                _visualise[markerIndex].UpdateWidget();

                markerIndex++;
            }
        }

        private Vector2Int PosToPixel(Vector3 pos)
        {

            // Subtracts the tile origin, scales to pixels and rounds. Example: origin 0, tile size
            // 1000, resolution 512 and X 500 give pixel 256. Results are clamped to 0..resolution.
            pos.X -= _terrainOffset.X + _tile.X * _terrainSize;
            pos.Y -= _terrainOffset.Y + _tile.Y * _terrainSize;

            Vector3 position = pos / _terrainSize * _terrainResolution;
            Vector2Int pixel = new Vector2Int((int)Math.Round(position.X), (int)Math.Round(position.Y));

            if (pixel.X >= _terrainResolution) pixel.X = _terrainResolution;
            if (pixel.Y >= _terrainResolution) pixel.Y = _terrainResolution;
            if (pixel.X < 0) pixel.X = 0;
            if (pixel.Y < 0) pixel.Y = 0;
            return pixel;
        }
        private Vector2Int PosToPixel(Transform pos)
        {
            return PosToPixel(pos.Translation);
        }

        private Transform PixelToPos(Vector2Int pixel)
        {
            Vector3 pos = new Vector3(pixel.X, pixel.Y, 0);
            // Inverse of PosToPixel without rounding; Z is the ground height at that point.
            pos = pos * _terrainSize / _terrainResolution;

            pos.X += (_terrainOffset.X + _tile.X * _terrainSize);
            pos.Y += (_terrainOffset.Y + _tile.Y * _terrainSize);

            pos.Z = GetGroundHeight(pos);

            return new Transform(pos);
        }

        public string ContextualString()
        {

            if (InputHandler.KeyClicked(KeyCode.NUM1))
            {
                _editMode = EditModeType.Terrain;
            }


            // Same modifier priority as ModifyTerrain: Left Ctrl 0.3, else Left Alt 10, else Left
            // Shift 2.5.
            float sensitivityModifier = 1;
            if (InputHandler.KeyDown(KeyCode.CONTROL_LEFT))
            {
                sensitivityModifier = 0.3f;
            }
            else if (InputHandler.KeyDown(KeyCode.ALT_LEFT))
            {
                sensitivityModifier = 10f;
            }
            else if (InputHandler.KeyDown(KeyCode.SHIFT_LEFT))
            {
                sensitivityModifier = 2.5f;
            }


            if (!InputHandler.KeyDown(KeyCode.CONTROL_RIGHT))
            {
                if (
              InputHandler.KeyDown(KeyCode.EQUAL) ||
              InputHandler.KeyDown(KeyCode.NUMPAD_ADDITION)
                    )
                {
                    // Below MaxMiniBrushSize the size steps by 0.5 × modifier per frame; above it,
                    // by 1% × modifier, so 200 with Shift becomes 205. The field changes in place,
                    // and SetBrushSize then clamps it.
                    if (BrushSize < MaxMiniBrushSize)
                        SetBrushSize(BrushSize += 0.5f * sensitivityModifier);
                    else
                        SetBrushSize(BrushSize *= (1f + 0.01f * sensitivityModifier));
                }
            }

            if (!InputHandler.KeyDown(KeyCode.CONTROL_RIGHT))
            {
                if (
                     InputHandler.KeyDown(KeyCode.MINUS)
                    || InputHandler.KeyDown(KeyCode.NUMPAD_SUBTRACT)
                    )
                {
                    if (BrushSize < MaxMiniBrushSize)
                        SetBrushSize(BrushSize -= 0.5f * sensitivityModifier);
                    else
                        SetBrushSize(BrushSize /= (1f + 0.01f * sensitivityModifier));
                }
            }

            // Right Ctrl switches +/- to the falloff, stepping 0.03 × modifier per frame.
            if (InputHandler.KeyDown(KeyCode.CONTROL_RIGHT))
            {
                if (
                InputHandler.KeyDown(KeyCode.EQUAL) ||
                InputHandler.KeyDown(KeyCode.NUMPAD_ADDITION)
                    )
                {
                    SetBrushBezier(BezierSize += 0.03f * sensitivityModifier);
                }
            }

            if (InputHandler.KeyDown(KeyCode.CONTROL_RIGHT))
            {
                if (
              InputHandler.KeyDown(KeyCode.MINUS) ||
              InputHandler.KeyDown(KeyCode.NUMPAD_SUBTRACT)
                    )
                {
                    SetBrushBezier(BezierSize -= 0.03f * sensitivityModifier);
                }
            }


            return
                "[shift P] switch to prop placement\n" +
                "[1] Terrain Editing\n" +
                "[2] Splat Map 1 (Red)\n" +
                "[3] Splat Map 2 (Green)\n" +
                "[4] Splat Map 3 (Blue)\n" +
                "[5] Splat Map 4 (Alpha)\n" +
                "[6] Splat Map Invisible\n" +
                (_vegetationLayers != 0 ? "[7] Vegetation Layer " + _selectedVegLayer + "\n" : "") +
                "[+ & -] change brush size\n" +
                "[(ctrl) + & -] change brush bezier (strength)\n" +
                "[c & RMB/LMB] select & paint fixed height\n" +
                "";
        }

        private void SetBrushSize(float p)
        {
            // Example: p 55 puts the green bar at -50, and p 200 puts the red bar at -50 on the
            // 0..400 scale.
            float maxBrushSizePercent = 400;

            p = Math.Max(0 , p);
            p = Math.Min(maxBrushSizePercent, p);

            BrushSize = p;
            if (p < MaxMiniBrushSize)
            {
                BrushSizeGui.BackgroundColor = 0xFF00FF00;
                BrushSizeGui.WidgetPosition = new Vector2(99, -100 + (p / MaxMiniBrushSize) * 100);
            }
            else
            {
                BrushSizeGui.BackgroundColor = 0xFFFF0000;
                BrushSizeGui.WidgetPosition = new Vector2(99, -100 + (p / maxBrushSizePercent) * 100);
            }
            BrushSizeGui.UpdateWidget();
            // Rebuilds only the markers; paint pixels are rebuilt when painting calls SetBrush
            // with setBrush true.
            SetBrush(_selection, BrushSize, BezierSize);
        }
        private void SetBrushBezier(float p)
        {
            p = Math.Min(1f, p);
            p = Math.Max(0, p);


            BezierSize = p;
            // The bar moves from -100 at 0 to 0 at 1.
            BrushBezierGui.WidgetPosition = new Vector2(99.5f, -100 + p * 100);
            BrushBezierGui.UpdateWidget();
            SetBrush(_selection, BrushSize, BezierSize);
        }

        internal void End()
        {
            // Removes the brush markers and detaches UserInput from the frame callback.
            _visualise.ForEach(x => BelroTo.Game.ClientEntity.Gui.Remove(x));
            BattleEvent.BattleFrameStarted(this.UserInput, false);
            var splatIdentity = BelroTo.GetMapPath(SuperKludge.MapName + "/Data/Textures/splat_orig.dds");
        }
    }
}
