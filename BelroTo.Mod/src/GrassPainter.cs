/*
 * Implements a map-editor brush that paints vegetation density onto one terrain tile at a time.
 * Update runs every battle frame: it raycasts the mouse onto terrain and moves the wireframe
 * cursors there, and a left-click release over another tile makes that tile active, which rebuilds
 * the rule list from its grass layers. A stroke is StartPaint, then repeated Paint calls, then
 * EndPaint. Paint writes density into the active layer and regenerates preview chunks held in
 * _editedChunks, and EndPaint removes those previews and shows the real chunks again. Layer
 * settings can be saved as named templates in a JSON file under the map path and copied back onto
 * layers, and an optional heat-map overlay shows the active layer's density.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod{
    public class GrassPainter{
        /// <summary>
        /// Two cursor shapes. Update and ScaleArrows move and scale every cursor, but only
        /// cursor[cursorIndex] is ever made visible.
        /// </summary>
        private Entity[] cursor = new Entity[2];
        /// <summary>
        /// Per-cursor tint, index-aligned with cursor and applied once in the constructor.
        /// </summary>
        private uint[] colors = new uint[2];
        private int cursorIndex;

        /// <summary>
        /// Brush radius in world units. It scales the cursor to a diameter of Radius*2 and bounds
        /// both the painted pixels and the regenerated chunks.
        /// </summary>
        public float Radius = 8f;
        private float _strength = 1f;
        private bool _painting;

        private Transform _cursorPos;
        
        /// <summary>
        /// Sentinel for "no tile selected"; StartPaint and IsTileActive compare against it with
        /// Equals.
        /// </summary>
        private static Vector2Int EmptyTile = new Vector2Int(-999,-999);
        private Vector2Int _activeTile = EmptyTile;

        /// <summary>
        /// Wrappers for the grass layers of the active tile. SetActiveTile replaces the whole list,
        /// so references taken from Rules go stale after a tile switch.
        /// </summary>
        private List<GrassPainterVegetationLayer> _rules = new List<GrassPainterVegetationLayer>();
        private TerrainPixel _startPixel;
        public bool Edited;
        /// <summary>
        /// Templates keyed by layer name. LoadTemplates overwrites each value's Name with its key,
        /// so the key wins when the two differ.
        /// </summary>
        private Dictionary<string, MapVegetationLayer> _templates;
        private GrassPainterVegetationLayer _activeRule;
        /// <summary>
        /// The three add/set modes are mutually exclusive. Setting one clears the other two, and
        /// setting the current value again toggles it off.
        /// </summary>
        private GrassPainterVegetationLayer _meshAddMode;
        private GrassPainterVegetationLayer _materialAddMode;
        private GrassPainterVegetationLayer _modelAddMode;
        private bool _onlyShowCurrentLayer;
        private Entity _colorShower;
        /// <summary>
        /// Resolution the overlay mesh was built for; UpdateColorShower rebuilds the overlay when
        /// the active layer's resolution differs.
        /// </summary>
        private int _colorShowerResolution;
        /// <summary>
        /// Preview chunks of the current stroke, keyed by chunk coordinate. StartPaint starts a
        /// fresh dictionary and EndPaint tears the previews down.
        /// </summary>
        private Dictionary<Vector2Int, MapEditorGrassChunk> _editedChunks = new Dictionary<Vector2Int, MapEditorGrassChunk>();
        /// <summary>
        /// Snapshot of Grass.GetGrassTiles keyed by TileId. It is reloaded after any tile is added
        /// or layer removed so lookups see the change.
        /// </summary>
        private Dictionary<Vector2Int, GrassTile> _vegetationLayers;

        MapEditor _mapEditor{
            get{
                return (MapEditor)BelroTo.Game;
            }
        }
        
        /// <summary>
        /// Creates both cursors in the world scene, loads grass tiles and templates, and hooks
        /// Update to every battle frame.
        /// </summary>
        public GrassPainter(){
            cursor[0] = Assets.Get<Blueprint>("/mod/adjustment/Sphere/Sphere").CreateEntity(BlueprintCreationMode.Instantiate);
            cursor[1] = Assets.Get<Blueprint>("/mod/adjustment/Cube/Cube").CreateEntity(BlueprintCreationMode.Instantiate);;
            colors[0] = uint.MaxValue;
            colors[1] = uint.MaxValue;

            for (int i = 0; i < cursor.Length; i++){
                var cur = cursor[i];
                cur.Scene = World.Scene;
                Helper.SetColor(cur, colors[i]);
                Helper.SetMaterial(cur, Assets.Get<Material>("/mod/x-misc/wireframe"));
            }


            LoadVegetationLayers();
            
            LoadTemplates();

            BattleEvent.BattleFrameStarted(Update);
        }

        private void LoadVegetationLayers(){
            _vegetationLayers = new Dictionary<Vector2Int, GrassTile>();
            // Dictionary.Add throws if two grass tiles report the same TileId.
            foreach (var grassTile in Grass.GetGrassTiles()){
                _vegetationLayers.Add(grassTile.TileId, grassTile);
            }
        }

        /// <summary>
        /// The overlay is switched off first because it was built for the previous tile. When the
        /// tile has no grass tile, the rule list is left empty and the right menu is rebuilt.
        /// _activeRule is not reset here.
        /// </summary>
        void SetActiveTile(Vector2Int tile){
            ColorShower = false;
            _activeTile = tile;
            LoadVegetationLayers();
            if (_vegetationLayers.TryGetValue(tile, out GrassTile layer)){
                _rules = new List<GrassPainterVegetationLayer>();
                foreach (var grassLayer in _vegetationLayers[tile].GrassLayers){
                    _rules.Add(new GrassPainterVegetationLayer(grassLayer));
                }
            } else{
                _rules = new List<GrassPainterVegetationLayer>();
                _mapEditor.MainPanel.CreateRightMenu();
            }
        }

        #region Cursor

        /// <summary>
        /// All cursors are hidden first, so they stay hidden whenever another tool is active or the
        /// ray misses terrain.
        /// </summary>
        void Update(float time){
            foreach (var cur in cursor){
                Helper.SetVisible(cur, false);
            }

            RaycastHit hit = default;
            if (((MapEditor) BelroTo.Game).ActiveMapTool ==
                MapEditor.MapEditingTools.GrassPainter){
                // Casts 1000 units from the camera along the mouse direction, hitting terrain
                // only.
                if (World.Scene.Raycast(Camera.ViewerPosition.Translation, Helper.GetMouseVector().Forward * 1000,
                    RaycastFlags.Any,
                    PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.Terrain)
                    , ref hit)){
                    _cursorPos = new Transform(hit.Position);
                    foreach (var cur in cursor){
                        cur.Position = _cursorPos;
                    }

                    Helper.SetVisible(cursor[cursorIndex], _activeRule != null);
                    ScaleArrows();

                    var tile = TerrainHelper.GetTerrainTile(_cursorPos.Translation);
                    if (!tile.Equals(_activeTile)){
                        Helper.SetVisible(cursor[cursorIndex], false);
                        // KeyRaised fires on button release. Clicks over the UI are ignored so
                        // menu clicks do not switch tiles.
                        if (Input.KeyRaised(KeyCode.MouseLeft) && !_mapEditor.MainPanel.MouseOnUi()){
                            SetActiveTile(tile);
                            _mapEditor.MainPanel.CreateRightMenu();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets model instance 0 of each cursor to a uniform scale of the diameter; for example,
        /// Radius 8 gives scale 16. EndUpdate with the Animation flag pushes the new transform.
        /// </summary>
        private void ScaleArrows(){
            for (int i = 0; i < cursor.Length; i++){
                var cur = cursor[i];
                cur.SetModelInstanceTransform(0, Transform.Identity.Scale((Vector3)(Radius*2)));
                cur.EndUpdate(EntityUpdateFlags.Animation);
            }
        }

        #endregion

        #region Paint

        /// <summary>
        /// A stroke starts only after three checks pass: a tile is active, the cursor is on that
        /// tile (otherwise it switches tiles and stops), and a rule is selected. If the selected
        /// rule belongs to another tile's layer, it is first swapped for the same-named layer on
        /// this tile.
        /// </summary>
        public void StartPaint(){
            MapEditor.Log("start grass paint, Tile:" + _activeTile + ", rule:" + _activeRule);
            if (_activeTile.Equals(EmptyTile)){
                return;
            }

            _startPixel = PosToPixel(_cursorPos);
                
            if (!_startPixel.Tile.Equals(_activeTile)){
                SetActiveTile(_startPixel.Tile);
                return;
            }

            // The active rule's layer may belong to a previously selected tile, because
            // SetActiveTile keeps _activeRule.
            if (!_startPixel.Tile.Equals(_activeRule?.GrassLayer?.Tile.TileId)){
                ReplaceActiveRuleGrassLayer(_startPixel.Tile);
                DebugMessage.Add("painting on different tile!" + _startPixel.Tile + _activeRule?.GrassLayer?.Tile.TileId + _activeTile ,GuiColor.Red);
                _mapEditor.MainPanel.CreateRightMenu();
            }
            
            if (_activeRule == null){
                return;
            }
            Edited = true;
            
            _painting = true;
            _editedChunks = new Dictionary<Vector2Int, MapEditorGrassChunk>();
        }

        /// <summary>
        /// Switches to the tile and looks for a rule with the active rule's name. If none exists,
        /// it creates the tile's grass tile when needed and adds a clone of the active layer's
        /// settings with empty density. The recursive call then rebuilds _rules through
        /// SetActiveTile and repeats the lookup.
        /// </summary>
        bool ReplaceActiveRuleGrassLayer(Vector2Int tile){
            if (_activeRule == null){
                return false;
            }
            SetActiveTile(tile);
            string name = _activeRule.GrassLayer.LayerInfo.Name;
            
            GrassPainterVegetationLayer activeLayer = _rules.FirstOrDefault(x => x.GrassLayer.LayerInfo.Name == name);
            if (activeLayer != null){
                _activeRule = activeLayer;
                return true;
            }
            
            if (!_vegetationLayers.TryGetValue(_activeTile, out GrassTile tileLayer)){
                tileLayer = Grass.AddTile(MapLoader.LoadedMapFile, _activeTile);
                LoadVegetationLayers();
                _mapEditor.MainPanel.CreateRightMenu();
            }

            MapVegetationLayer copy = CloneMapVegetationLayer(_activeRule.GrassLayer.LayerInfo);
            // Shifts the seed per tile so neighbouring tiles don't repeat the same placement; for
            // example, tile (2,3) adds 2*5+3*50 = 160.
            copy.Seed += _activeTile.X * 5 + _activeTile.Y * 50;
            tileLayer.AddLayer(copy);
            return ReplaceActiveRuleGrassLayer(tile);
        }

        /// <summary>
        /// Converts the cursor into layer pixel coordinates. For example, with Tile.Size 512 and
        /// Resolution 256, pixelSize is 2, so a cursor 100,40 units from the tile offset lands on
        /// pixel (50,20).
        /// </summary>
        public void Paint(){
            if (_activeRule == null){
                return;
            }


            GrassLayer grass = _activeRule.GrassLayer;

            float pixelSize = grass.Tile.Size / grass.LayerInfo.Resolution;

            var grassPosition = (_cursorPos.Translation.XY - grass.Tile.Offset) / pixelSize;
            Vector2 gpos = grassPosition.XY;
            Vector2Int pos = new Vector2Int((int)gpos.X, (int)gpos.Y);
            int index = pos.Y * grass.LayerInfo.Resolution + pos.X;

            // The stroke applies only while the brush centre lies on the layer's grid; pixels near
            // the edge are clipped inside PixelsInRadius.
            if (pos.X >= grass.LayerInfo.Resolution || pos.Y >= grass.LayerInfo.Resolution || pos.X < 0 || pos.Y < 0){
                return; // out of bounds
            }

            // apply changes on grass layer
            foreach (var p in PixelsInRadius(gpos, Radius)){
                index = p.Y * grass.LayerInfo.Resolution + p.X;
                // Density is assigned, not accumulated, so repeated passes don't build up.
                // Strength 0 clears pixels, and Strength 2 gives twice MeshesPerSqm.
                grass.LayerInfo.DensityData[index] = Strength * grass.LayerInfo.MeshesPerSqm;
            }

            // update chunks for generation
            foreach (var coord in grass.GetCoordinatesInRange(_cursorPos, Radius)){
                // A chunk first touched in this stroke has its real chunk hidden and a preview
                // spawned in its place. Every Paint call then refreshes all previews in range.
                if (!_editedChunks.TryGetValue(coord, out var chunk)){
                    grass.HideChunk(coord);
                    chunk = new MapEditorGrassChunk(grass, coord);
                    _editedChunks[coord] = chunk;
                    chunk.Spawn();
                }
                chunk.Update(false);
            }
        }

        /// <summary>
        /// Removes every preview and shows the real chunk again. When the overlay is on, it passes
        /// the bounding box of the edited chunks; for example, chunks (3,1), (4,2) and (2,5) give
        /// min (2,1) and max (4,5).
        /// </summary>
        public void EndPaint(){
            _painting = false;
            
            GrassLayer activeGrassLayer = _activeRule?.GrassLayer;
            foreach (var chunk in _editedChunks){
                chunk.Value.Remove();
                activeGrassLayer?.ShowChunk(chunk.Key);
            }
            if (_colorShower != null && _editedChunks.Count > 0){
                UpdateColorShower(
                    new Vector2Int(_editedChunks.OrderBy(x => x.Key.X).First().Key.X, _editedChunks.OrderBy(x => x.Key.Y).First().Key.Y)
                    ,new Vector2Int(_editedChunks.OrderByDescending(x => x.Key.X).First().Key.X, _editedChunks.OrderByDescending(x => x.Key.Y).First().Key.Y)
                );
            }
        }
        
        /// <summary>
        /// Subtracts the terrain offset and divides by TileSize to get the tile index, truncating.
        /// It then subtracts the tile origin and scales by the tile's resolution, rounding to the
        /// nearest pixel. Example: offset 0, TileSize 100, resolution 64, x = 250 gives tile 2,
        /// local 50, pixel 32.
        /// </summary>
        private TerrainPixel PosToPixel(Vector3 pos){
            TerrainPixel terrainPixel = new TerrainPixel();

            pos.X -= World.Scene.Terrain.Offset.X;
            pos.Y -= World.Scene.Terrain.Offset.Y;
            Vector3 tilePos = pos / World.Scene.Terrain.TileSize;
            terrainPixel.Tile = new Vector2Int((int)tilePos.X, (int)tilePos.Y);

            pos.X -= terrainPixel.Tile.X * World.Scene.Terrain.TileSize;
            pos.Y -= terrainPixel.Tile.Y * World.Scene.Terrain.TileSize;

            Vector3 pixelPos = pos / World.Scene.Terrain.TileSize *
                               World.Scene.Terrain.GetTile(terrainPixel.Tile).Resolution;
            Vector2Int pixelPosInt = new Vector2Int((int)Math.Round(pixelPos.X), (int)Math.Round(pixelPos.Y));

            terrainPixel.Pixel = pixelPosInt;
            return terrainPixel;
        }

        /// <summary>
        /// Scans a square of half-width 2*pixelRadius around the centre, skipping indices outside
        /// 0..Resolution-1. It yields pixels whose world distance from the centre is under the
        /// radius, or under one pixel size so tiny radii still hit the centre pixel. Example: scale
        /// 2, radius 8 gives pixelRadius 4 and scans x from gx-8 to gx+7.
        /// </summary>
        public IEnumerable<Vector2Int> PixelsInRadius(Vector2 grassPosition, float distanceInM){
            int terrainResolution = this._activeRule.Resolution;

            float terrainSize = this._activeRule.GrassLayer.Tile.Size;
            float scale = terrainSize / terrainResolution;

            Vector2 pos = new Vector2(grassPosition.X * scale, grassPosition.Y * scale);
            int pixelRadius = (int)Math.Ceiling(distanceInM / scale);

            for (int x = (int)grassPosition.X - pixelRadius*2; x < (int)grassPosition.X + pixelRadius*2; x++){
                if (x >= terrainResolution || x < 0){
                    continue;
                }
                for (int y = (int)grassPosition.Y - pixelRadius*2; y < (int)grassPosition.Y + pixelRadius*2; y++){
                    if (y >= terrainResolution || y < 0){
                        continue;
                    }
                    Vector2 pos2 = new Vector2(x * scale, y * scale);

                    float d = (pos - pos2).Length();
                    if (d < distanceInM || d < scale){
                        yield return new Vector2Int(x, y);
                    }
                }
            }
        }

        TerrainPixel PosToPixel(Transform pos){
            return PosToPixel(pos.Translation);
        }

        Transform PixelToPos(Vector2Int pixel){
            throw new Exception();
        }

        #endregion

        #region RulesPresets

        /// <summary>
        /// Writes only the template dictionary; painted density is persisted elsewhere.
        /// </summary>
        public void Save(){
            File.WriteAllText(BelroTo.GetMapPath("GrassPainter.json"), JsonConvert.SerializeObject(_templates, Newtonsoft.Json.Formatting.Indented));
        }

        public void Load(){
            File.Exists(BelroTo.GetMapPath("GrassPainter.json"));
        }

        /// <summary>
        /// Copies settings and every mesh entry into a new layer, but gives it fresh density and
        /// color arrays of Resolution² zeros.
        /// </summary>
        private MapVegetationLayer CloneMapVegetationLayer(MapVegetationLayer template){
            var layer = new MapVegetationLayer();
            layer.Name = template.Name;
            layer.Resolution = template.Resolution;
            layer.DensityData = new float[template.Resolution * template.Resolution];
            layer.ColorData = new uint[template.Resolution * template.Resolution];
            layer.FadeDistance = template.FadeDistance;
            layer.Material = template.Material;
            layer.ReuseNormals = template.ReuseNormals;
            layer.Seed = template.Seed;

            foreach (var templateMesh in template.Meshes){
                layer.Meshes.Add(new MapVegetationMesh{
                    Mesh = templateMesh.Mesh,
                    Weight = templateMesh.Weight,
                    MaxVertRotationRandomness = templateMesh.MaxVertRotationRandomness,
                    MaxScaleRandomness = templateMesh.MaxScaleRandomness,
                    MinScaleRandomness = templateMesh.MinScaleRandomness,
                    MinHorRotationRandomness = templateMesh.MinHorRotationRandomness,
                    MaxHorRotationRandomness = templateMesh.MaxHorRotationRandomness,
                    MinVertRotationRandomness = templateMesh.MinVertRotationRandomness
                });
            }

            return layer;
        }

        private void LoadTemplates(){
            string path = BelroTo.GetMapPath("GrassPainter.json");
            if (File.Exists(path)){
                // Names come from the keys below, so a template renamed only in its Name field
                // keeps its key name.
                _templates = JsonConvert.DeserializeObject<Dictionary<string, MapVegetationLayer>>(File.ReadAllText(path));
                foreach (var templtate in _templates){
                    templtate.Value.Name = templtate.Key;
                }
            } else{
                _templates = new Dictionary<string, MapVegetationLayer>();
            }
        }

        /// <summary>
        /// Stores each rule's LayerInfo by reference under its name, overwriting any template with
        /// that name; among same-named rules, the last one wins. Density data is serialized with
        /// the settings.
        /// </summary>
        public void SaveTemplates(){
            string path = BelroTo.GetMapPath("GrassPainter.json");
            foreach (var rule in _rules){
                MapVegetationLayer layerInfo = rule.GrassLayer.LayerInfo;
                _templates[layerInfo.Name] = layerInfo;
            }
            File.WriteAllText(path, JsonConvert.SerializeObject(_templates, Newtonsoft.Json.Formatting.Indented));
        }

        /// <summary>
        /// The "_new" suffix avoids clashing with a layer of the template's own name. An unknown
        /// name does nothing, and AddGrassLayer still refuses a second "_new" copy.
        /// </summary>
        public void ImportTemplate(string name){
            if (_templates.TryGetValue(name, out MapVegetationLayer template)){
                MapVegetationLayer layerInfo = CloneMapVegetationLayer(template);
                layerInfo.Name += "_new";
                AddGrassLayer(layerInfo);
            }
        }

        /// <summary>
        /// The deletion is written to disk immediately.
        /// </summary>
        public void DeleteTemplate(string name){
            _templates.Remove(name);
            Save();
        }

        #endregion

        #region RulesModSpecific

        public IEnumerable<MapVegetationLayer> Templates => _templates.Values;

        TerrainTile ActiveTile => World.Scene.Terrain.GetTile(_activeTile);
        
        public bool IsPainting => _painting;

        public GrassPainterVegetationLayer ActiveRule{
            get => _activeRule;
            // Changing the selection refreshes an overlay that is already shown, so it always
            // reflects the selected layer.
            set{
                _activeRule = value;
                if (_colorShower != null && _activeRule != null){
                    UpdateColorShower();
                }
            }
        }

        /// <summary>
        /// Rejects a name already used by another layer on the active tile; renaming a layer to its
        /// own name is allowed. The indexer throws if the active tile has no grass tile.
        /// </summary>
        public void RenameLayer(GrassPainterVegetationLayer grassLayer, string name){
            if (_vegetationLayers[_activeTile].GrassLayers.Any(x => x != grassLayer.GrassLayer && x.LayerInfo.Name == name)){
                DebugMessage.Add("ERROR: tile already contains layer: " + name, GuiColor.Red);
                return;
            }
            grassLayer.GrassLayer.LayerInfo.Name = name;
        }
        
        /// <summary>
        /// Copies fade distance, material, normals, seed and the mesh list from each template onto
        /// every rule of the same name. Resolution and painted density stay as they are.
        /// </summary>
        public void ImportAllTemplates(){
            foreach (var kvp in _templates){
                foreach (var rule in _rules){
                    if (rule.GrassLayer.LayerInfo.Name == kvp.Value.Name){
                        rule.GrassLayer.LayerInfo.FadeDistance = kvp.Value.FadeDistance;
                        rule.GrassLayer.LayerInfo.Material = kvp.Value.Material;
                        rule.GrassLayer.LayerInfo.ReuseNormals = kvp.Value.ReuseNormals;
                        rule.GrassLayer.LayerInfo.Seed = kvp.Value.Seed;
                        rule.GrassLayer.LayerInfo.Meshes.Clear();
                        foreach (var templateMesh in kvp.Value.Meshes){
                            rule.GrassLayer.LayerInfo.Meshes.Add(new MapVegetationMesh{
                                Mesh = templateMesh.Mesh,
                                Weight = templateMesh.Weight,
                                MaxVertRotationRandomness = templateMesh.MaxVertRotationRandomness,
                                MaxScaleRandomness = templateMesh.MaxScaleRandomness,
                                MinScaleRandomness = templateMesh.MinScaleRandomness,
                                MinHorRotationRandomness = templateMesh.MinHorRotationRandomness,
                                MaxHorRotationRandomness = templateMesh.MaxHorRotationRandomness,
                                MinVertRotationRandomness = templateMesh.MinVertRotationRandomness
                            });
                        }
                    }
                }
            }
        }

        public bool IsTileActive => !_activeTile.Equals(EmptyTile);

        public bool ColorShower{
            get => _colorShower != null;
            set{
                if (value){
                    UpdateColorShower();
                } else if (_colorShower != null){
                    // Detaching from the scene removes the overlay from view before the reference
                    // is dropped.
                    _colorShower.Scene = null;
                    _colorShower = null;
                }
            }
        }

        /// <summary>
        /// Colors are scaled between the smallest and largest positive density. With no positive
        /// values, min 0 and max 1 are used. With a single distinct value such as 3, min is reset
        /// to 0, so 3 maps to the top of the scale. Pixels below min, such as unpainted zeros among
        /// values 2..5, get color 0. Vertex i takes the color of density pixel i.
        /// </summary>
        void UpdateColorShower(Vector2Int? minCoord = null, Vector2Int? maxCoord = null){
            int resolution = _activeRule.GrassLayer.LayerInfo.Resolution;
            if (_colorShower != null && _colorShowerResolution != resolution){
                _colorShower.Scene = null;
                _colorShower = null;
            }
            if (_colorShower == null){
                _colorShowerResolution = resolution;
                _colorShower = MarkersHelper.CreateTerrainTileOverlay(_activeTile, _activeRule.GrassLayer.LayerInfo.Resolution, 3f);
            }
            Mesh mesh = _colorShower.GetModelInstanceModel(0).GetMesh(0);
            var layer = _activeRule.GrassLayer;
            List<float> values = layer.LayerInfo.DensityData.Where(x => x > 0).ToList();
            float min = values.Any() ? values.Min() : 0;
            float max = values.Any() ? values.Max() : 1;
            if (min >= max){
                min = 0;
            }
            for (int i = 0; i < layer.LayerInfo.DensityData.Length; i++){
                float value = layer.LayerInfo.DensityData[i];
                var v = mesh.Vertices[i];
                v.Color = value < min ? 0u : MarkersHelper.GetHeatMapColor(value, min, max);
                mesh.Vertices[i] = v;
            }
            mesh.EndUpdate(MeshUpdateFlags.Vertices);
        }

        /// <summary>
        /// Toggle semantics: assigning the current value turns the mode off.
        /// </summary>
        public GrassPainterVegetationLayer MeshAddMode{
            get => _meshAddMode;
            set{
                if (_meshAddMode == value){
                    _meshAddMode = null;
                } else{
                    _meshAddMode = value;
                }
                _materialAddMode = null;
                _modelAddMode = null;
            }
        }
        public GrassPainterVegetationLayer ModelAddMode{
            get => _modelAddMode;
            set{
                if (_modelAddMode == value){
                    _modelAddMode = null;
                } else{
                    _modelAddMode = value;
                }
                _materialAddMode = null;
                _meshAddMode = null;
            }
        }

        public GrassPainterVegetationLayer MaterialSetMode{
            get => _materialAddMode;
            set{
                if (_materialAddMode == value){
                    _materialAddMode = null;
                } else{
                    _materialAddMode = value;
                }
                _meshAddMode = null;
                _modelAddMode = null;
            }
        }

        public bool EraseMode { get; set; }

        /// <summary>
        /// Passing null shows all layers of the tile again. The indexer requires the active tile to
        /// have a grass tile.
        /// </summary>
        public bool OnlyShowCurrentLayer{
            get => _onlyShowCurrentLayer;
            set{
                _onlyShowCurrentLayer = value;
                _vegetationLayers[_activeTile].ViewLayerExclusively(value ? _activeRule : null);
            }
        }

        public List<GrassPainterVegetationLayer> Rules => _rules;

        public float Strength{
            get => _strength;
            // Rounds to five decimals, then clamps to 0..100; for example, 1.2345678 becomes
            // 1.23457 and 150 becomes 100.
            set => _strength = Mathf.Clamp(Mathf.Round(value * 100000)/100000, 0, 100);
        }

        public void CreateNewRule(){
            throw new Exception("not implemented");
        }

        /// <summary>
        /// Returns false for a null path, a missing asset, or when no mesh-add mode is set. The
        /// mode stays on so several meshes can be added in turn.
        /// </summary>
        public bool AddMeshToActive(string path){
            if (path == null){
                return false;
            }
            Mesh mesh = Assets.TryGet<Mesh>(path);
            if (mesh == null){
                return false;
            }

            var activeRule = _mapEditor.GrassPainter.MeshAddMode;
            activeRule?.AddMesh(mesh.Guid);
            Edited = true;
            return activeRule != null;
        }

        public bool SetMaterialToActive(string path){
            if (path == null){
                return false;
            }
            Material material = Assets.TryGet<Material>(path);
            if (material == null){
                return false;
            }
            // Unlike mesh adding, the material mode is cleared after one assignment.
            var activeRule = _mapEditor.GrassPainter.MaterialSetMode;
            activeRule?.SetMaterial(material.Guid);
            _mapEditor.GrassPainter.MaterialSetMode = null;
            Edited = true;
            return activeRule != null;
        }

        /// <summary>
        /// Removes the layer from the tile and drops its wrappers, clearing the active rule if it
        /// was the one deleted. The reload keeps _vegetationLayers in step with the removal.
        /// </summary>
        public bool DeleteGrassLayer(GrassPainterVegetationLayer layer){
            Edited = true;
            _vegetationLayers[_activeTile].RemoveLayer(layer.GrassLayer);
            _rules.RemoveAll(x => x.GrassLayer == layer.GrassLayer);
            if (_activeRule != null && _activeRule.GrassLayer == layer.GrassLayer){
                _activeRule = null;
            }
            LoadVegetationLayers();
            return true;
        }

        /// <summary>
        /// Every new layer is named "Unnamed", so a second call on the same tile hits the name
        /// check and returns null.
        /// </summary>
        public GrassPainterVegetationLayer AddGrassLayer(){
            var layer = new MapVegetationLayer{
                Name = "Unnamed"
            };
            return AddGrassLayer(layer);
        }

        /// <summary>
        /// Creates the active tile's grass tile on first use. A layer whose name already exists on
        /// the tile is refused with null.
        /// </summary>
        GrassPainterVegetationLayer AddGrassLayer(MapVegetationLayer layer){
            Edited = true;
            if (!_vegetationLayers.ContainsKey(_activeTile)){
                Grass.AddTile(MapLoader.LoadedMapFile, _activeTile);
                LoadVegetationLayers();
                _mapEditor.MainPanel.CreateRightMenu();
            }

            if (_vegetationLayers[_activeTile].GrassLayers.Any(x => x.LayerInfo.Name == layer.Name)){
                DebugMessage.Add("ERROR: tile already contains layer: " + layer.Name, GuiColor.Red);
                return null;
            }
            var vegetationLayer = new GrassPainterVegetationLayer(_vegetationLayers[_activeTile].AddLayer(layer));
            _rules.Add(vegetationLayer);
            return vegetationLayer;
        }

        #endregion
    }
}
