/*
 * Builds and manages the grass for one terrain tile. The constructor derives the tile's world
 * placement and chunk grid, wraps each vegetation layer of the tile in a GrassLayer, and builds a
 * table of per-material tint ranges. Chunk entities are created on demand through GetEntity and
 * kept in a dictionary until RemoveEntity disposes them; Remove and Show only detach them from the
 * scene or reattach them. UpdateViewer forwards the viewer to the layers only when the viewer is
 * near the tile. GetHeightAndNormal and GetMaterialColorAtPosition answer per-position queries
 * against the tile's height, density and tint data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk;

namespace BelroTo.Mod
{
    public class GrassTile
    {
        #region private fields

        private MapTerrain _terrain;
        private MapTerrainTile _tile;
        private float _size;
        private float _scale;
        private float _radius;
        private Vector2 _center;
        private Vector2 _offset;
        private int _numChunksSide;
        private GrassLayer[] _viewingGrassLayers;
        /// <summary>
        /// Chunk entities keyed by chunk coordinates (0 to NumChunksSide - 1 on each axis), created
        /// lazily by GetEntity.
        /// </summary>
        private Dictionary<Vector2Int, Entity> _activeChunkEntities;
        /// <summary>
        /// Maps each material to one entry per layer, each holding a two-colour tint range; a null
        /// layer stands for the default model. The field stays null when no usable model was found.
        /// </summary>
        private Dictionary<Material, List<Tuple<GrassLayer, Color[]>>> _materialTint;

        #endregion

        #region Properties

        public float Size => _size;

        public Vector2 Offset => _offset;

        public GrassLayer[] GrassLayers => _viewingGrassLayers;
        public int NumChunksSide => _numChunksSide;

        public Vector2Int TileId => _tile.Coords;

        #endregion

        public GrassTile(MapTerrain terrain, MapTerrainTile tile)
        {
            _terrain = terrain;
            _tile = tile;
            _size = terrain.Size;
            // World distance between neighbouring height samples, e.g. size 256 with resolution 65
            // gives 4.
            _scale = _size / (tile.Resolution - 1);
            _offset = terrain.Offset + new Vector2(tile.Coords.X * _size, tile.Coords.Y * _size);
            _center = _offset + _size * 0.5f;
            // Squared length, so UpdateViewer can compare it with a squared distance without
            // taking a root.
            _radius = new Vector2(_size * 0.5f).LengthSqr();
            _viewingGrassLayers = new GrassLayer[tile.VegetationLayers.Count];
            _activeChunkEntities = new Dictionary<Vector2Int, Entity>();
            // Rounds size/50 to the nearest power of two, e.g. size 256: 5.12, log2 about 2.36,
            // rounded to 2, giving 4 chunks per side.
            _numChunksSide = (int)Mathf.Pow(2, Mathf.Round(Mathf.Log(_size / 50f, 2)));

            for (var i = 0; i < _viewingGrassLayers.Length; i++)
            {
                _viewingGrassLayers[i] = new GrassLayer(this, tile.VegetationLayers[i]);
            }

            // Runs after the layer array is filled, because the tint table is built from
            // GrassLayers.
            CreateMaterialLibrary();
        }

        /// <summary>
        /// Returns the cached entity for a chunk, or creates one, adds it to the current scene and
        /// caches it, so repeated calls for the same coords share one entity.
        /// </summary>
        public Entity GetEntity(Vector2Int coords)
        {
            if (!_activeChunkEntities.TryGetValue(coords, out Entity entity))
            {
                entity = new Entity();
                entity.Scene = World.Scene;

                var chunkSize = Size / _numChunksSide;
                // Chunk coords (1,2) with chunk size 64 put the entity at Offset + (64,128),
                // height 0.
                entity.Position = new Transform(new Vector3(Offset + new Vector2(coords.X, coords.Y) * chunkSize, 0));
                entity.LodMode = EntityLodMode.StaticUsingBoundingVolume;

                // Bounds span the chunk's footprint and are one unit tall, relative to the entity
                // position.
                entity.BoundingVolume = new BoundingVolume(new Vector3(0), new Vector3(chunkSize, chunkSize, 1));

                _activeChunkEntities[coords] = entity;
            }
            return entity;
        }

        private void SmoothGrass(Entity entity, global::BelroTo.Sdk.Internals.View view)
        {
            var model = entity.GetModelInstanceModel(0);
            if (entity.GetModelInstanceVisibleLods(0) == 0)
            {
                return;
            }
            var distanceToCamera = (int)(entity.Position.Translation - Camera.ViewerPosition.Translation).Length();
            // Vertex count fades linearly with camera distance: full at 0, zero at 400 or beyond,
            // e.g. distance 100 keeps 75 percent.
            var vertexCount = (int)(model.GetMesh(1, 0).VertexCount * Mathf.Saturate(((float)(400 - distanceToCamera) / (float)(400))));
            DebugMessage.List(vertexCount, model.GetMesh(1, 0).VertexCount, distanceToCamera, Mathf.Saturate(((float)(400 - distanceToCamera) / (float)(400))));
            view.Render(model.GetMesh(1, 0), model.GetMaterial(1, 0), entity.Position, 0xFFFFFFFF, null, vertexCount);
        }

        public void UpdateViewer(Transform transform)
        {
            // Negative or zero means the squared distance to the tile centre is within _radius
            // scaled by 2 and GrassDistance; otherwise the layers are not updated.
            var distSqr = (_center - transform.Translation.XY).LengthSqr() - _radius * 2 * ManualConfig.MyConfig.GrassDistance;

            if (distSqr > 0)
            {
                return;
            }
            for (int i = 0; i < _viewingGrassLayers.Length; i++)
            {
                _viewingGrassLayers[i].UpdateViewer(transform);
            }
        }

        public float GetHeight(Vector2Int coord)
        {
            // Height data is stored row by row, Resolution samples per row.
            return _tile.HeightData[coord.X + coord.Y * _tile.Resolution];
        }

        /// <summary>
        /// Finds the height cell under the position, splits it along its diagonal into two
        /// triangles and interpolates inside the triangle containing the point.
        /// </summary>
        public void GetHeightAndNormal(Vector2 position, out float height, out Vector3 normal)
        {
            var xz = position - _offset;
            var a = default(Vector2Int);
            // Clamping to Resolution - 2 keeps the +1 neighbours read below inside the data,
            // including for positions off the tile.
            a.X = MathHelper.Clamp((int)(xz.X / _size * (_tile.Resolution - 1)), 0, _tile.Resolution - 2);
            a.Y = MathHelper.Clamp((int)(xz.Y / _size * (_tile.Resolution - 1)), 0, _tile.Resolution - 2);

            var a_height = GetHeight(a);
            var c_height = GetHeight(a + new Vector2Int(1, 1));

            var l_xz = (xz - new Vector2(a.X, a.Y) * _scale);

            var n_1 = new Vector3(_scale, _scale, c_height - a_height);
            var n_2 = default(Vector3);

            height = a_height;
            // Local (1,3) with scale 4 lies above the diagonal: height = a + (b - a) * 0.75 + (c -
            // b) * 0.25, with b the (0,1) corner.
            if (l_xz.Y > l_xz.X)
            {
                var b_height = GetHeight(a + new Vector2Int(0, 1));

                n_2 = new Vector3(0, _scale, b_height - a_height);

                height += (b_height - a_height) * (l_xz.Y / _scale);
                height += (c_height - b_height) * (l_xz.X / _scale);
            }
            else
            {
                var b_height = GetHeight(a + new Vector2Int(1, 0));
                n_2 = new Vector3(-_scale, 0, a_height - b_height);

                height += (b_height - a_height) * (l_xz.X / _scale);
                height += (c_height - b_height) * (l_xz.Y / _scale);
            }

            // The cross product of the diagonal edge and one triangle edge gives the triangle's
            // face normal.
            normal = n_1.Cross(n_2).Normalize();
        }

        /// <summary>
        /// Detaches and disposes the chunk entity; the dictionary indexer throws if coords has no
        /// entity.
        /// </summary>
        internal void RemoveEntity(Vector2Int coords)
        {
            var entity = _activeChunkEntities[coords];
            entity.Scene = null;
            entity.Dispose();
            _activeChunkEntities.Remove(coords);
        }

        /// <summary>
        /// With a rule, hides every layer except the rule's GrassLayer; with null, unhides all
        /// layers.
        /// </summary>
        public void ViewLayerExclusively(GrassPainterVegetationLayer activeRule)
        {
            if (activeRule != null)
            {
                foreach (var layerEntity in _viewingGrassLayers)
                {
                    layerEntity.Hidden = layerEntity != activeRule.GrassLayer;
                }
            }
            else
            {
                foreach (var layerEntity in _viewingGrassLayers)
                {
                    layerEntity.Hidden = false;
                }
            }
        }

        /// <summary>
        /// Keeps the layer array and the tile's VegetationLayers list in step so the tile data
        /// matches what is shown.
        /// </summary>
        public void RemoveLayer(GrassLayer grassLayer)
        {
            grassLayer.Remove();

            var list = _viewingGrassLayers.ToList();
            list.Remove(grassLayer);
            _viewingGrassLayers = list.ToArray();

            _tile.VegetationLayers.Remove(grassLayer.LayerInfo);
        }

        /// <summary>
        /// The new layer is added both to the shown layers and to the tile's data.
        /// </summary>
        public GrassLayer AddLayer(MapVegetationLayer layer)
        {
            DebugMessage.Add("Adding new Layer: " + layer + " on Tile " + _tile + " (" + layer.Name + ")", GuiColor.Green);
            var newLayer = new GrassLayer(this, layer);

            var list = _viewingGrassLayers.ToList();
            list.Add(newLayer);
            _viewingGrassLayers = list.ToArray();

            _tile.VegetationLayers.Add(newLayer.LayerInfo);
            return newLayer;
        }


        /// <summary>
        /// Rebuilds the tint table from scratch.
        /// </summary>
        public void CreateMaterialLibrary()
        {
            _materialTint = null;
            // Runs one pass more than there are layers; the last pass has a null layer and loads
            // the default model.
            for (var i = 0; i <= GrassLayers.Length; i++)
            {
                GrassLayer layerEntity = null;
                MapVegetationLayer presetLayer = null;

                if (i != GrassLayers.Length)
                {
                    layerEntity = GrassLayers[i];
                    presetLayer = layerEntity.LayerInfo;
                    // Layers with no positive density total get no tint entries.
                    if (presetLayer.DensityData.Sum() <= 0) continue;
                }

				var model = Assets.TryGet<Model>("/mod/propPaintLayer/" + (i == GrassLayers.Length ? "default" : presetLayer?.Name));
				// Only models with exactly two LODs supply tints.
				if (model != null && model.LodCount == 2)
				{
					model = Assets.GetCopy(model);

					_materialTint ??= new Dictionary<Material, List<Tuple<GrassLayer, Color[]>>>();

					for (var lodIndex = 0; lodIndex < model.GetPartCount(0); lodIndex++)
					{
						// Parts of LOD 0 set the range's second colour and parts of LOD 1 set its
						// first.
						AddMaterialLibrary(layerEntity, model.GetMaterial(0, lodIndex), model.GetTint(0, lodIndex), 1);
					}
					for (var lodIndex = 0; lodIndex < model.GetPartCount(1); lodIndex++)
					{
						AddMaterialLibrary(layerEntity, model.GetMaterial(1, lodIndex), model.GetTint(1, lodIndex), 0);
					}
				}
            }
        }

        /// <summary>
        /// Creates the material's list and the layer's entry on first use; the entry starts at
        /// transparent black to white until a tint overwrites one end.
        /// </summary>
        private void AddMaterialLibrary(GrassLayer layer, Material material, uint color, int index)
        {
            if (!_materialTint.TryGetValue(material, out var layers))
            {
                _materialTint[material] = layers = new List<Tuple<GrassLayer, Color[]>>();
            }
            if (layers.All(x => x.Item1 != layer))
            {
                layers.Add(new Tuple<GrassLayer, Color[]>(layer, new[]
				{
					new Color(0x00000000), new Color(0x00FFFFFF),
				}));
            }
            layers.First(x => x.Item1 == layer).Item2[index] = new Color(color);
        }

        /// <summary>
        /// Returns a tint for a position drawn from the first matching entry, or white when there
        /// is no table or the material has no entry.
        /// </summary>
        public uint GetMaterialColorAtPosition(Vector3 pos, Material material)
        {
            if (_materialTint == null)
                return 0xFFFFFFFF;


            if (_materialTint.TryGetValue(material, out var layers))
            {
                foreach (var layerTint in layers)
                {
                    float density = 0;
                    if (layerTint.Item1 != null) //is null if default layer
                    {
                        var layer = layerTint.Item1.LayerInfo;

                        //calc desity
                        var worldScale = Size / layer.Resolution;
                        // Density uses the layer's own grid, truncated to the lower cell and
                        // clamped to its bounds.
                        var coord = ((pos.XY - Offset) / worldScale).XY;
                        var index = new Vector2Int((int)coord.X, (int)coord.Y);
                        index = MathHelper.Clamp(index, Vector2Int.Zero, new Vector2Int(layer.Resolution - 1));

                        var idx = index.Y * layer.Resolution + index.X;

                        density = layer.DensityData[idx];
                    }



                    if (density >= 0)
                    {
                        var tintRange = layerTint.Item2;
                        // Seeding from squared coordinates makes the same position always yield
                        // the same tint, e.g. (10.5, 3) seeds 110 and 9.
                        var rnd = new Random2((int)(pos.X * pos.X), (int)(pos.Y * pos.Y));
                        var col = tintRange[0].Lerp(tintRange[1], rnd.NextFloat(0f, 1f), rnd.NextFloat(0f, 1f), rnd.NextFloat(0f, 1f), rnd.NextFloat(0f, 1f));

                        return col.Value;
                    }
                }
            }
            return 0xFFFFFFFF;
        }

        /// <summary>
        /// Detaches chunk entities from the scene without disposing them, so Show can bring them
        /// back.
        /// </summary>
        public void Remove()
        {
            DebugMessage.List("hideTile");
            foreach (var entityItem in _activeChunkEntities)
            {
                entityItem.Value.Scene = null;
            }
        }

        public void Show()
        {
            DebugMessage.List("showTile");
            foreach (var entityItem in _activeChunkEntities)
            {
                entityItem.Value.Scene = World.Scene;
            }
        }
    }
}
