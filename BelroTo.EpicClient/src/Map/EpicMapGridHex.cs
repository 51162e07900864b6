/*
 * Represents one hex of the strategic map as a world entity, and draws that hex each frame along
 * with the units, castles, battles and claims standing on it. SpawnTile creates the entity and
 * hooks TileRender, which picks fog, highlight, wireframe and level-of-detail batches from the
 * shared tile selection state. The entity lists are filled from outside; after they change,
 * CreateMapEntityMesh queues RecreateTile, which rebuilds the cached render batches and then
 * reveals the hexes this tile can see. Hexagon meshes are built lazily on first use from the
 * tile's entity, spawning it if needed, and are then reused by every render path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common.Common.Helpers;
using BelroTo.Common.HexagonMap;
using BelroTo.Common.Master.Dto;
using BelroTo.Common.Master.Dto.Epic;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Settlement;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.DynamicRenderBatch;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GameEntities;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map.Tiles;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using PGNapoleonics.HexUtilities;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map
{
    internal abstract class EpicMapGridHex : MapGridHex
    {
        #region Static

        /// <summary>
        /// Alpha values for the background wireframe, indexed by the range argument of
        /// ShowHexBackgroundRender; index 0 is zero, and TileRender always passes 4.
        /// </summary>
        private static uint[] _wireframeRangeColor = new uint[8] {
            0,
            0x10FFFFFFU,
            0x05FFFFFFU,
            0x04FFFFFFU,
            0x03FFFFFFU,
            0x01FFFFFFU,
            0x01FFFFFFU,
            0x01FFFFFFU
        };
        /// <summary>
        /// Deferred rebuild of the cached entity batches; created in the constructor with
        /// RecreateTile and 3f, and queued by CreateMapEntityMesh.
        /// </summary>
        private DelayedAction _recreateTile;

        /// <summary>
        /// Maps the n-th largest army or peasant group on a tile to the hex edge direction it
        /// stands on, e.g. the third group (n = 2) goes to edge 1; having only six entries is why
        /// CreateArmies and CreatePeasants give up on more than six groups.
        /// </summary>
        private static int[] _armyDirection = new int[6] {
            0,
            5,
            1,
            4,
            2,
            3
        };

        /// <summary>
        /// Shared by all tiles and keyed by model: the mesh and material pairs pulled from a
        /// loadout model, with unskinned meshes already re-skinned to a single bone, so each model
        /// is converted only once per process.
        /// </summary>
        private static Dictionary<Model, List<Tuple<Mesh, Material>>> _skinnedMesh=new Dictionary<Model, List<Tuple<Mesh, Material>>>();
        #endregion
        
        /// <summary>
        /// Entity created by SpawnTile; its transform anchors every hexagon mesh and corner
        /// position, and its Rendered event drives TileRender.
        /// </summary>
        private Entity _hexagonEntity;
        /// <summary>
        /// Index 0 is the terrain-draped fill mesh and index 1 the wireframe outline; null until
        /// CreateHexagonMeshes runs.
        /// </summary>
        protected Mesh[] _hexagonMeshes;
        /// <summary>
        /// Vertical angle between each pair of neighbouring wireframe vertices, filled by
        /// CreateHexagonMeshes.
        /// </summary>
        public float[] _rotation;

        #region EnityLists

        /// <summary>
        /// Entity lists kept per tile; RecreateTile reads them to build batches and
        /// RecreateLineOfSight reads them to pick a view radius.
        /// </summary>
        public readonly List<Army> Armies = new List<Army>();
        public readonly List<Castle> Castles = new List<Castle>();
        public readonly List<HomeCastle> HomeCastles = new List<HomeCastle>();
        public readonly List<Peasant> Peasants = new List<Peasant>();
        public readonly List<Battle> Battles = new List<Battle>();
        public readonly List<TileClaimInProgress> TileClaimsInProgress = new List<TileClaimInProgress>();

        #endregion
        /// <summary>
        /// Four cached batch arrays: 0 holds close-up per-soldier and per-building instances, 1 and
        /// 2 share the same distant markers, and 3 holds movement paths or null; null until
        /// RecreateTile has run.
        /// </summary>
        private MeshRenderBatch[][] _mapEntityMeshes;

        /// <summary>
        /// Text last turned into _nameMesh, so CreateNameTag can skip rebuilding the same name.
        /// </summary>
        private string _nameText;
        private Mesh _nameMesh;

        /// <summary>
        /// Background wireframe tint cached by ShowHexBackgroundRender; zero means not yet
        /// computed, and once set it is reused without looking up the owner again.
        /// </summary>
        private uint _kingdomColor;

        /// <summary>
        /// Consecutive-frame counter and last call time used by FadeAlpha to fade an overlay in.
        /// </summary>
        private int _impassableFrames;
        private double _impassableTime;
        /// <summary>
        /// Tiles start hidden and are drawn as fog until some RecreateLineOfSight call on this or
        /// another tile sets this to false; nothing shown here sets it back to true.
        /// </summary>
        public bool Hidden = true;

        public EpicMapGridHex(HexBoard<MapGridHex> board, HexCoords hexCoords, TileDto tile) : base(board, hexCoords, tile)
        {
            // The rebuild is wrapped in a DelayedAction so CreateMapEntityMesh can queue it
            // instead of running it right away.
            _recreateTile = new DelayedAction(RecreateTile, 3f);
        }

        public override string ToString()
        {
            return HexCoords.ToString();
        }

        public TerrainHexMap<TileDto> Map => Board as TerrainHexMap<TileDto>;

        /// <summary>
        /// Reads the tile data by ArrayId, so it depends on SpawnTile having set ArrayId first.
        /// </summary>
        public TileDto Tile => Map.Parent.Source[ArrayId];

        public Entity Entity => _hexagonEntity;

        /// <summary>
        /// Peasants come first, then armies, as one sequence of the shared Unit base type.
        /// </summary>
        public IEnumerable<Unit> Units => Peasants.Cast<Unit>().Concat(Armies);


        /// <summary>
        /// Creates the tile's entity with the hexagon model. The entity is set on the ground under
        /// the hex centre and raised by 30, so the fill and wireframe meshes sit above the terrain.
        /// It also records the tile's array index, which Tile and the tile selection lookups use,
        /// and subscribes TileRender so the entity is drawn by this class rather than by default
        /// rendering.
        /// </summary>
        public virtual void SpawnTile()
        {
            var position = GetPosition();

            var entity = new Entity();
            entity.AddModelInstance(TheEpicVariables.HexagonModel, Transform.Identity);
            entity.Scene = World.Scene;
            var transform = new Transform(GeomHelper.ToGround(new Vector3(position.X, position.Y, 0), true));
            transform = transform.Translate(new Vector3(0, 0, 30));
            entity.Position = transform;
            entity.EndUpdate();
            _hexagonEntity
                
                = entity;

            entity.CustomRendering = true;
            ArrayId = Map.ArrayIndex(EpicCoords);

            entity.UserData = ArrayId;
            entity.Rendered += TileRender;
            entity.ViewFilterFlags = ViewFilterFlags.ShowAll;
        }

        /// <summary>
        /// Builds the meshes on first access, which may in turn spawn the entity.
        /// </summary>
        public Mesh[] HexagonMeshes
        {
            get
            {
                if (_hexagonMeshes == null)
                {
                    CreateHexagonMeshes();
                }
                return _hexagonMeshes;
            }
        }

        /// <summary>
        /// Makes private copies of the shared tile and wireframe meshes and bends them onto the
        /// terrain for this tile. Each vertex's height is rewritten from the ground height under
        /// its world position plus TileHeight, minus that world z, so the copy follows the ground
        /// instead of staying flat. The wireframe receives the same first vertices as the fill, so
        /// both outlines match. Must run after the entity exists, because the entity's transform
        /// turns local vertices into world positions.
        /// </summary>
        public void CreateHexagonMeshes()
        {
            if (Entity == null)
            {
                SpawnTile();
            }
            var parentTransform = Entity.Position;
            var meshCopy = Assets.GetCopy<Mesh>(TheEpicVariables.TileMesh);
            var wireframeCopy = Assets.GetCopy<Mesh>(TheEpicVariables.TileMeshWireframe);


            for (int i = 0; i < meshCopy.VertexCount; i++)
            {
                var v = meshCopy.Vertices[i];
                var realpos = parentTransform.ParentPos(v.Position);
                v.Position = new Vector3(v.Position.XY,
                    TerrainHelper.GetGroundHeight(World.Scene, realpos, true) + TheEpicVariables.TileHeight -
                    realpos.Z);
                meshCopy.Vertices[i] = v;
                if (i < wireframeCopy.VertexCount)
                {
                    wireframeCopy.Vertices[i] = v;
                }
            }

            // For i = 5 the neighbour index wraps back to 0 only when the wireframe has exactly
            // six vertices; otherwise vertex 6 is used.
            _rotation = new float[6];
            for (int i = 0; i < 6; i++)
            {
                var A = wireframeCopy.Vertices[i];
                var B = wireframeCopy.Vertices[i + 1 == wireframeCopy.VertexCount ? 0 : (i + 1)];
                _rotation[i] = GeomHelper.GetVerticalAngleDifference(A.Position, B.Position);
            }

            // EndUpdate is called only after both vertex loops, so each mesh is finalised once
            // with its final heights.
            meshCopy.EndUpdate();
            wireframeCopy.EndUpdate();
            _hexagonMeshes = new[] { meshCopy, wireframeCopy };
        }

        /// <summary>
        /// Asks the owning epic terrain map for this hex's centre; throws when the board is not a
        /// TerrainHexMap whose parent is an EpicTerrainHexMap.
        /// </summary>
        public Vector2 GetPosition()
        {
            var tileMap = (Board as TerrainHexMap<TileDto>)?.Parent as EpicTerrainHexMap;
            if (tileMap != null)
            {
                return tileMap.HexCenterPosition(this);
            }
            throw new InvalidOperationException("The tile is not part of an epic terrain map.");
        }

        public Vector3[] HexagonCorners => Enumerable.Range(0, 6).Select(HexagonCorner).ToArray();

        
        /// <summary>
        /// Returns a fill-mesh vertex in world space, treating the first six vertices as the
        /// corners. The direction is reduced modulo 6 first, so 7 gives corner 1.
        /// </summary>
        public Vector3 HexagonCorner(int direction)
        {
            direction %= 6; 
            if (_hexagonMeshes == null)
            {
                CreateHexagonMeshes();
            }
            return _hexagonEntity.Position.ParentPos(_hexagonMeshes[0].Vertices[direction].Position);
        }

        /// <summary>
        /// Only mountain and water tile subclasses count as impassable.
        /// </summary>
        private bool IsPassable()
        {
            return !(this is TileMountain || this is TileWater);
        }

        public bool ContainsEntity(MapEntity mapEntity)
        {
            // Matches by SourceId across armies, peasants, castles, home castles, battles and tile claims.
            return Armies.Any(x => x.SourceId == mapEntity.SourceId) ||
                   Peasants.Any(x => x.SourceId == mapEntity.SourceId) || Castles.Any(x => x.SourceId == mapEntity.SourceId)|| HomeCastles.Any(x => x.SourceId == mapEntity.SourceId) || Battles.Any(x => x.SourceId == mapEntity.SourceId) || TileClaimsInProgress.Any(x => x.SourceId == mapEntity.SourceId);
        }

        /// <summary>
        /// Reveals the hexes that this tile's contents can see, and only when the tile belongs to
        /// the local player's kingdom. The first matching case decides the visible set: a home
        /// castle sees every hex within 10, a castle every hex within 3, and otherwise the largest
        /// ViewDistance among armies, then among peasants, is passed to VisibilityHelper. A tile
        /// with none of these reveals nothing. Coordinates off the map are skipped.
        /// </summary>
        private void RecreateLineOfSight()
        {
            if (Tile.KingdomOwnerId != TheEpic.Self.Data.MyEpicPlayer.KingdomId)
                return;
            HashSet<CubeCoordinates> points;
            if (HomeCastles.Any())
            {
                points = new HashSet<CubeCoordinates>(((CubeCoordinates) EpicCoords).CoordinatesInRange(10));
            }
            else if (Castles.Any())
            {
                points = new HashSet<CubeCoordinates>(((CubeCoordinates) EpicCoords).CoordinatesInRange(3));
            }
            else if (Armies.Any())
            {
                points = VisibilityHelper.GetVisiblePoints((CubeCoordinates) EpicCoords, Armies.Max(x => x.Data.ViewDistance));
            }
            else if (Peasants.Any())
            {
                points = VisibilityHelper.GetVisiblePoints((CubeCoordinates) EpicCoords, Peasants.Max(x => x.Data.ViewDistance));
            }
            else
            {
                return;
            }
            foreach (var coord in points)
            {
                var target = (EpicMapGridHex) TheEpic.Self.Grid.TerrainHexMap.GetHexByCoordinate((DiscretePointDto) coord);
                if (target != null)
                {
                    target.Hidden = false;
                }
            }
        }

        /// <summary>
        /// Draw order per frame: a hidden tile draws only grey fog and stops. Otherwise a per-tile
        /// special colour takes precedence over the selection's default fill, and a zero default
        /// draws no fill. Then exactly one outline is drawn: hover, else selected, else the kingdom
        /// background. The impassable overlay is optional. Finally the entity batches are drawn:
        /// the close-up set with ground detail only when the selection is at LOD 0 and lists this
        /// tile, otherwise the distant set.
        /// </summary>
        public virtual void TileRender(Entity entity, View view)
        {
            if (Hidden)
            {
                FogOfWarRender(view, 0xFF555555U);
                return;
            }
            var tileSelection = TheEpic.Self.Actions.TileSelection;
            if (tileSelection.SpecialHexColor.ContainsKey(ArrayId))
            {
                SpecialColorRender(view, TheEpic.Self.Actions.TileSelection.SpecialHexColor[ArrayId]);
            }
            else if (tileSelection.DefaultColor != 0)
            {
                FogOfWarRender(view, TheEpic.Self.Actions.TileSelection.DefaultColor);
            }

            if (tileSelection.IsHovered(this))
            {
                HoverRender(view);
            }
            else if (tileSelection.IsSelected(this))
            {
                SelectedRender(view);
            }
            else
            {
                ShowHexBackgroundRender(view, 4);
            }
            if (tileSelection.RenderImpassable && !IsPassable())
            {
                ShowImpassable(view);
            }
            #region lod

            if (tileSelection.LodLevel == 0 && tileSelection.LodTiles.Contains(ArrayId))
            {
                ShowMapEntities(view, 0);
                ShowGroundDetail(view);
            }
            else
            {
                
                ShowMapEntities(view, 2);
            }

            #endregion

            
        }

        /// <summary>
        /// Empty hook for subclasses to draw an impassable marker when the selection asks for one.
        /// </summary>
        protected virtual void ShowImpassable(View view)
        {
        }

        /// <summary>
        /// Ground decoration batch for this coordinate and terrain type; nothing is drawn when the
        /// template returns none.
        /// </summary>
        protected void ShowGroundDetail(View view)
        {
            var tileBatch = DynamicTemplate.GetTileBatch(EpicCoords,Tile.TerrainType);
            if (tileBatch != null)
            {
                EpicRender(view, tileBatch);
            }
        }

        /// <summary>
        /// Draws cached entity batch set lod, and the floating name scroll when a name mesh exists.
        /// Nothing is drawn before RecreateTile has filled _mapEntityMeshes.
        /// </summary>
        private void ShowMapEntities(View view, int lod)
        {
            if (_mapEntityMeshes != null)
            {
                EpicRender(view, _mapEntityMeshes[lod]);
                if (_nameMesh != null)
                {
                    // The name sits 230 units above the tile entity and is turned toward the
                    // camera each frame, then tipped back 30 degrees; the text is drawn before the
                    // scroll, using the same transform.
                    var transform = new Transform(Entity.Position.Translation + new Vector3(0f, 0f, 230f));

                    transform = transform.RotateUp(TransformHelper.GetUpRotation(Camera.ViewerPosition)).RotateRight(MathHelper.Rad30Degrees);

                    EpicRender(view, _nameMesh, TheEpicVariables.ScrollFont.Material, transform, 0xFF000000U);
                    EpicRender(view, TheEpicVariables.ScrollMesh, TheEpicVariables.ScrollMaterial, transform,
                        0xCCFFFFFFU);
                }
            }
        }

        /// <summary>
        /// numIndices is passed straight to View.Render; the default of 0 is forwarded unchanged.
        /// </summary>
        protected void EpicRender(View view, Mesh mesh, Material material, Transform transform, uint tint = uint.MaxValue, Animator animator = null, int numIndices=0)
        {
            view.Render(mesh, material, transform, tint, animator, numIndices: numIndices);
        }

        protected  void EpicRender(View view, MeshRenderBatch[] batch)
        {
            view.RenderBatches(batch);
        }

        /// <summary>
        /// Draws the wireframe at full tint and, if the tile has movement paths, the paths as well.
        /// </summary>
        public virtual void SelectedRender(View view)
        {
            if (_hexagonMeshes == null)
            {
                CreateHexagonMeshes();
            }

            EpicRender(view, _hexagonMeshes[1], TheEpicVariables.TileMeshMaterialWireframe, _hexagonEntity.Position,uint.MaxValue);
            if (_mapEntityMeshes?[3] != null)
            {
                EpicRender(view, _mapEntityMeshes[3]);
            }
        }

        /// <summary>
        /// Fills the draped hexagon with the fog material, tinted by color.
        /// </summary>
        public virtual void FogOfWarRender(View view, uint color = 0xFF555555U)
        {
            if (_hexagonMeshes == null)
            {
                CreateHexagonMeshes();
            }
          
            EpicRender(view, _hexagonMeshes[0], TheEpicVariables.TileFogOfWar, _hexagonEntity.Position,color);
        }

        /// <summary>
        /// Fills the hexagon with the normal tile material in a colour chosen by the tile
        /// selection.
        /// </summary>
        public virtual void SpecialColorRender(View view, uint color)
        {
            if (_hexagonMeshes == null)
            {
                CreateHexagonMeshes();
            }
            EpicRender(view, _hexagonMeshes[0], TheEpicVariables.TileMeshMaterial, _hexagonEntity.Position,color);
        }

        /// <summary>
        /// Outlines the hovered tile in its owner's kingdom colour, or a grey fallback when the
        /// tile is unowned. Paths are added only away from LOD 0, where hovering does not already
        /// show the close-up detail.
        /// </summary>
        public virtual void HoverRender(View view)
        {
            if (_hexagonMeshes == null)
            {
                CreateHexagonMeshes();
            }

            if (!GetKingdomColor(out var tint))
            {
                tint = 0xFF333333U;
            }
            EpicRender(view, _hexagonMeshes[1], TheEpicVariables.TileMeshMaterialWireframe, _hexagonEntity.Position,tint);
 
            if (_mapEntityMeshes?[3] != null && TheEpic.Self.Actions.TileSelection.LodLevel != 0)
            {
                EpicRender(view, _mapEntityMeshes[3]);
            }
        }

        /// <summary>
        /// range indexes _wireframeRangeColor for the alpha. The first call with a zero cache looks
        /// up the kingdom colour or falls back to a default, and stores the result, so later frames
        /// skip the lookup. A colour whose value is zero would be looked up again every frame.
        /// </summary>
        public virtual void ShowHexBackgroundRender(View view, int range)
        {
            if (_hexagonMeshes == null)
            {
                CreateHexagonMeshes();
            }

            var tint = _kingdomColor;
            if (tint == 0)
            {
                if (!GetKingdomColor(out tint, _wireframeRangeColor[range]))
                {
                    tint = 0x07333333U;

                }
                _kingdomColor = tint;

            }

            EpicRender(view, _hexagonMeshes[1], TheEpicVariables.TileMeshMaterialWireframe, _hexagonEntity.Position, tint);
        }

        /// <summary>
        /// Looks up the owner kingdom's colour and replaces its alpha with the given one. Returns
        /// false, leaving color at 0, when there is no tile data or the kingdom id has no colour
        /// entry. The default alpha of uint.MaxValue is passed to MergeColorWithAlpha unchanged.
        /// </summary>
        public bool GetKingdomColor(out uint color, uint alpha = uint.MaxValue)
        {
            color = 0;
            var tile = Tile;
            if (tile == null)
                return false;
            if (!TheEpicVariables.KingdomColors.TryGetValue((int) tile.KingdomOwnerId, out color))
                return false;
            color = Helper.MergeColorWithAlpha(color, alpha);
                return true;
        }


        #region PreviewRenderers

        
        /// <summary>
        /// Fills and outlines the tile with a tint chosen by terrain type; holding Shift sets the
        /// fill tint to zero. A terrain type outside the five listed values throws.
        /// </summary>
        private void PreviewTilesRender(Entity entity, View view)
        {
            uint tint;
            switch (Tile.TerrainType)
            {
                case TileTerrainType.Plain:
                    tint = 0x04CCFFCCU;
                    break;
                case TileTerrainType.Water:
                    tint = 0x2000FF00U;
                    break;
                case TileTerrainType.Mountain:
                    tint = 0x030000FFU;
                    tint = 0x400000FFU;
                    break;
                case TileTerrainType.Forrest:
                    tint = 0x04FF0000U;
                    break;
                case TileTerrainType.Plateau:
                    tint = 0x04FFFF00U;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (Input.KeyDown(KeyCode.Shift))
            {
                tint = uint.MinValue;
            }

            if (_hexagonMeshes == null)
            {
                CreateHexagonMeshes();
            }

            EpicRender(view, _hexagonMeshes[0], AssetsHelper.Material("/mod/icons/areas/tileCoverUi"), _hexagonEntity.Position, tint);
            EpicRender(view, _hexagonMeshes[1], TheEpicVariables.TileMeshMaterialWireframe, _hexagonEntity.Position, uint.MaxValue);
        }
        #endregion

        #region meshloader

        /// <summary>
        /// Fade-in factor for an overlay drawn every frame. When called again within 0.2 time units
        /// of the previous call, the frame count grows and the top byte of alpha is scaled by
        /// frames/30, clamped to 1. Any longer gap resets the count and returns 0. Example: a top
        /// byte of 200 after 15 consecutive calls gives 0.5 * 200 = 100, returned as 100 &lt;&lt;
        /// 24. Only the top byte is kept in the result.
        /// </summary>
        protected uint FadeAlpha(uint alpha)
        {
            if (_impassableTime + 0.2 > World.Time)
            {
                _impassableTime = World.Time;
                _impassableFrames += 1;
                return (uint) (Mathf.Saturate(_impassableFrames / 30f) * (alpha >> 24)) <<
                       24;
            }

            _impassableTime = World.Time;
            _impassableFrames = 0;
            return 0;
        }

        /// <summary>
        /// Queues the rebuild through the delayed action controller instead of rebuilding inline;
        /// call this whenever the entity lists change.
        /// </summary>
        public void CreateMapEntityMesh()
        {
            DelayedActionController.Self.AddTaskOnce(_recreateTile);
        }

        /// <summary>
        /// Rebuilds every cached batch for this tile from the entity lists. On a tile without a
        /// castle or home castle, all armies, peasants, paths, battles and claims are drawn. With
        /// either kind of castle present, only the local player's units and paths are drawn,
        /// together with the castles, and battles and claims are left out. Per-instance groups
        /// collected in the two dictionaries become set 0. Single distant markers become sets 1 and
        /// 2, and paths become set 3. Line of sight is refreshed at the end, after the lists have
        /// been read.
        /// </summary>
        private void RecreateTile()
        {
            // Cleared first so ShowMapEntities draws nothing while this rebuild runs.
            _mapEntityMeshes = null;
            var vertexGroupWithAnimation = new Dictionary<Mesh, Dictionary<Material, Tuple<List<Transform>, List<uint>, List<Animator>>>>();
            var vertexGroups = new Dictionary<Mesh, Dictionary<Material, Tuple<List<Transform>, List<uint>>>>();
            var lodBatch = new List<MeshRenderBatch>();
            var pathes = new List<MeshRenderBatch>();
            
            // The zone-of-control layer follows the kingdom of the first army's owner; -1 means no
            // army is present.
            ZoneOfControlLayer = Armies.Any() ? (int) TheEpic.Entity<EpicPlayerDto>(Armies.First().Data.OwnerId).KingdomId : -1;
            
            if (!HomeCastles.Any()&&!Castles.Any())
            {
                CreateArmies(vertexGroupWithAnimation, lodBatch,false);
                CreatePeasants(vertexGroupWithAnimation, lodBatch, false);
                CreateMovementPathes(pathes,false);
                CreateBattles(lodBatch);
                CreateTileClaimsInProgress(lodBatch);
            }
            else
            {
                CreateArmies(vertexGroupWithAnimation, lodBatch, true);
                CreatePeasants(vertexGroupWithAnimation, lodBatch, true);
                CreateMovementPathes(pathes, true);
                CreateHomeCastles(vertexGroups, lodBatch);
                CreateCastles(vertexGroups, lodBatch);
            }


            _mapEntityMeshes = new MeshRenderBatch[4][];

            // Sized to the total number of materials across both dictionaries, so the two loops
            // below fill every slot exactly once.
            _mapEntityMeshes[0] =
                new MeshRenderBatch[vertexGroupWithAnimation.Sum(x => x.Value.Count)+ vertexGroups.Sum(x => x.Value.Count)];
            var index = 0;
            foreach (var x in vertexGroups)
            {
                foreach (var kv in x.Value)
                {
                    _mapEntityMeshes[0][index++] = World.View.CreateBatch(x.Key, kv.Key, kv.Value.Item1.ToArray(), kv.Value.Item2.ToArray());
                }
            }

            foreach (var x in vertexGroupWithAnimation)
            {
                foreach (var kv in x.Value)
                {
                    // Groups with animation pass their animator list; pointer groups were created
                    // without one, hence the null-conditional.
                    _mapEntityMeshes[0][index++] = World.View.CreateBatch(x.Key, kv.Key, kv.Value.Item1.ToArray(), kv.Value.Item2.ToArray(),kv.Value.Item3?.ToArray(), null);
                }
            }
            _mapEntityMeshes[1] = lodBatch.ToArray();
            // Both far LOD indices share one array, so ShowMapEntities(view, 2) draws the same
            // markers that set 1 holds.
            _mapEntityMeshes[2] = _mapEntityMeshes[1];
            _mapEntityMeshes[3] = pathes.Any() ? pathes.ToArray() : null;
            RecreateLineOfSight();
        }

        

        /// <summary>
        /// Adds soldier instances for each army on the tile, plus one scaled troop marker. Armies
        /// are sorted by size so the largest takes slot 0 of _armyDirection. More than six armies
        /// logs an error and draws nothing, marker included. For each army, a mannequin agent is
        /// spawned for its loadout just to collect armour meshes, and is then removed. Every
        /// soldier adds one transform to each of those mesh and material groups. All soldiers share
        /// a single standing animator, which is attached to the tile entity.
        /// </summary>
        private void CreateArmies(Dictionary<Mesh, Dictionary<Material, Tuple<List<Transform>, List<uint>,List<Animator>>>> meshes, List<MeshRenderBatch> lodBatch, bool mineOnly)
        {
            var armies = Armies.ToList();
            if (mineOnly)
            {
                armies = armies.Where(x => EpicMapHelper.IsMine(x.Data)).ToList();
            }
            if (!armies.Any())
            {
                return;
            }

            // Marker and pointer colour come from the first army in the list, before sorting.
            var color = armies.First().EntityColor;
            var returnArmies = armies.Select(x=>x.Data).OrderByDescending(x => x.Amount).ToList();

            if (returnArmies.Count > 6)
            {
                DebugMessage.Error(returnArmies + " are of size " + returnArmies.Count + " on " + EpicCoords);
                return;
            }
            var parentPosition = TheEpic.Self.Grid.TerrainHexMap.GetHexPositionByCoordinate(EpicCoords);
            int countTroops = 0;

            var skeletonAsset = Assets.Get<Skeleton>("/mod/characters/newmale/guy_rigged/guy3_skeleton");
            var animator = new Animator(skeletonAsset, 1);
            Entity.Animator = animator;
            // Seeded only from the tile coordinates, so the jitter values depend on the tile and
            // not on when the rebuild runs.
            var rand=new Random2(EpicCoords.X*EpicCoords.X, EpicCoords.Y*EpicCoords.Y);
            for (int n = 0; n < returnArmies.Count; n++)
            {
                var direction = _armyDirection[n];
                var edge = new EdgeCoordinates(EpicCoords, direction);
                var armyDto = returnArmies[n];
                // Each army stands 150 units toward its edge, from a point 17 units off the hex
                // centre.
                var loc = TransformHelper.GetTransform(edge, 150).ReplaceTranslation(parentPosition - new Vector3(0, 17, 0));
                // Sizes outside 1..100 are logged; only values above 100 are capped, so each army
                // places at most 100 soldiers.
                if (armyDto.Amount > 100 || armyDto.Amount < 1)
                {
                    DebugMessage.Error("troops have "+ armyDto.Amount);
                }
                if (armyDto.Amount > 100)
                {
                    armyDto.Amount = 100;
                }
                countTroops += armyDto.Amount;

                List<Tuple<Mesh, Material>> armorMeshes = new List<Tuple<Mesh, Material>>();
                var agent=EpicMapHelper.SpawnManekenAgent(TheEpic.Entity<TroopLoadoutDto>(armyDto.LoadoutId));

                if (agent != null)
                {
                    var motion = agent.Get<HumanAgentData>().Combat.SpecificCombat
                        .GetMovementAnim(MovementAction.Stand);
                    animator.Play(0,motion.Animation,motion.StartTime,motion.EndTime,motion.Duration
                        , AnimatorWrapMode.Once,1,null,motion.FadeInDuration,motion.FadeOutDuration);

                    var data = agent.Get<HumanAgentData>();
                    for (int id = 0; id < data.Agent.Entity.ModelInstanceCount; id++)
                    {
                        try
                        {
                            var model = data.Agent.Entity.GetModelInstanceModel(id);

                            // Models with fewer than four LODs are skipped, so the level used
                            // below is always Math.Min(LodCount, 3) - 1 = 2.
                            if (model.LodCount < 4)
                            {
                                continue;
                            }
                            var lod  = Math.Min(model.LodCount, 3) - 1;

                            if (!_skinnedMesh.ContainsKey(model))
                            {
                                
                                // Unskinned parts are moved from bone 8's space into skeleton
                                // space and fully weighted to bone 8, so they follow that bone
                                // under the shared animator like the skinned parts do.
                                if (!model.GetMesh(0, 0).HasSkin)
                                {
                                    var meshesAndMaterials = MeshHelper.GetMeshesAndMaterials(model, lod, true).ToList();
                                    var armorBone = skeletonAsset.GetBoneTransform(8);
                                    var smallSkins = Enumerable.Repeat(
                                        new MeshSkin() { Bone0 = 8, Weight0 = 1.0f }, 10000).ToArray();
                                    _skinnedMesh[model] = new List<Tuple<Mesh, Material>>();
                                    foreach (var mesh in meshesAndMaterials)
                                    {
                                        for (int i = 0; i < mesh.Item1.VertexCount; i++)
                                        {
                                            var vertex = mesh.Item1.Vertices[i];
                                            vertex.Position = armorBone.ParentPos(vertex.Position);
                                            vertex.Normal = armorBone.ParentDir(vertex.Normal);
                                            vertex.Tangent = armorBone.ParentDir(vertex.Tangent);
                                            mesh.Item1.Vertices[i] = vertex;
                                        }

                                        mesh.Item1.ReplaceSkin(smallSkins.Take(mesh.Item1.VertexCount).ToArray());
                                        _skinnedMesh[model].Add(mesh);
                                    }
                                }
                                else
                                {
                                    _skinnedMesh[model] = MeshHelper.GetMeshesAndMaterials(model, lod, false).ToList();
                                }
                            }

                            
                            // Cached pairs are appended once per model instance, so two instances
                            // of one model add the same meshes twice.
                            _skinnedMesh[model].ForEach(x => armorMeshes.Add(x));
                        }
                        catch (Exception e)
                        {
                            DebugMessage.List(e);
                            break;
                        }
                        
                    }

                    // The mannequin is removed once its meshes are copied out, so soldiers exist
                    // only as batch instances.
                    data.Remove();
                    var meshCount = armorMeshes.Count;
                    // One bucket per collected armour mesh. Buckets are shared across every army
                    // and tile call that uses the same mesh and material, so each turns into a
                    // single batch in RecreateTile.
                    var transformListsAndColor = new Tuple<List<Transform>,List<uint>,List<Animator>>[meshCount];
                    for (int i = 0; i < meshCount; i++)
                    {
                        var x = armorMeshes[i];
                        Dictionary<Material, Tuple<List<Transform>, List<uint>, List<Animator>>> dict;
                        if (!meshes.TryGetValue(x.Item1, out dict))
                        {
                            dict = new Dictionary<Material, Tuple<List<Transform>, List<uint>, List<Animator>>>();
                            meshes[x.Item1] = dict;
                        }

                        Tuple<List<Transform>, List<uint>, List<Animator>> transformListAndColor;
                        if (!dict.TryGetValue(x.Item2, out transformListAndColor))
                        {
                            transformListAndColor = new Tuple<List<Transform>, List<uint>, List<Animator>>(
                                                 new List<Transform>(),new List<uint>(),new List<Animator>());
                            dict[x.Item2] = transformListAndColor;
                        }
                        
                        transformListsAndColor[i] = transformListAndColor;
                    }
                    for (int soldier = 0; soldier < armyDto.Amount; soldier++)
                    {
                        // Soldiers stand in rows of ten, 1.5 units apart. Soldier 23 is at x = -16
                        // + 3 * 1.5 = -11.5 and y = 2 * 1.5 = 3 before jitter of up to 0.4 on x
                        // and 0.1 on y.
                        var pos = new Vector3(-16 + (soldier % 10) * 1.5f, (soldier / 10) * 1.5f, 0);
                        pos.X += rand.NextFloat(-0.4f, 0.4f);
                        pos.Y += rand.NextFloat(-0.1f, 0.1f);

                        var trans = TransformHelper.GetAlignedToGround(loc.Translate(loc.Forward * 20 + pos));
                        foreach (var x in transformListsAndColor)
                        {
                            x.Item1.Add(trans);
                            x.Item2.Add(uint.MaxValue);
                            x.Item3.Add(animator);
                        }
                    }

                    // The local player's armies get two pointers. A large one goes into the
                    // distant batch set, and a small one into the per-instance groups shown close
                    // up.
                    if (EpicMapHelper.IsMine(armyDto)) {
                        if (!meshes.ContainsKey(TheEpicVariables.Pointer))
                        {
                            meshes[TheEpicVariables.Pointer] =new Dictionary<Material, Tuple<List<Transform>, List<uint>, List<Animator>>>();
                            meshes[TheEpicVariables.Pointer][TheEpicVariables.BorderMaterial] =
                                new Tuple<List<Transform>, List<uint>,List<Animator>>(new List<Transform>(),
                                    new List<uint>(),null);
                        }

                        var target = loc.Translate(loc.Forward * 20 +
                                    new Vector3(0, 0, 200));
                        var pointer=TheEpicVariables.Pointer;
                        lodBatch.Add(World.View.CreateBatch(pointer,
                        TheEpicVariables.BorderMaterial,
                        new[] { target.Scale(new Vector3(250,250,1000))}, new uint[] {color }));
                        target = loc.Translate(loc.Forward * 20);
                        meshes[TheEpicVariables.Pointer][TheEpicVariables.BorderMaterial].Item1
                                .Add(target.Scale(new Vector3(25, 25, 1000)));
                            meshes[TheEpicVariables.Pointer][TheEpicVariables.BorderMaterial].Item2
                                .Add(uint.MaxValue);

                    }
                }

                
            }
            // Marker size grows with the total capped troop count. For 300 troops the scale is 3 +
            // 300 / 600 * 5 = 5.5.
            lodBatch.Add(World.View.CreateBatch(MapEntities.GetTroopMesh(armies.First().Data), MapEntity._material,
                new[] {new Transform(parentPosition).Scale(3+ countTroops / 600f * 5)}, new[] {color}));
        }

        /// <summary>
        /// Builds one batch per unit that has a movement order, optionally only the player's own
        /// units. Each path entity from CreatePath is detached from the scene, and its first
        /// model's first mesh and material become a batch at identity transform before the entity
        /// is disposed. Units whose path comes back null are skipped.
        /// </summary>
        private void CreateMovementPathes(List<MeshRenderBatch> lodBatch,bool mineOnly)
        {
            if (!Peasants.Any() && !Armies.Any())
                return;
            var peasants = Peasants.ToList();
            var armies = Armies.ToList();
            if (mineOnly)
            {
                peasants = peasants.Where(x => EpicMapHelper.IsMine(x.Data)).ToList();
                armies = armies.Where(x => EpicMapHelper.IsMine(x.Data)).ToList();
            }

            if (!peasants.Any() && !armies.Any())
            {
                return;
            }

            if (peasants.All(x => x.MovementOrder == null))
            {
                if (armies.All(x => x.MovementOrder == null))
                {
                    return;
                }
            }
            foreach (var unit in peasants.Where(x=>x.MovementOrder!=null).Cast<Unit>().Concat(armies.Where(x=>x.MovementOrder!=null)).ToList())
            {
                var path = EpicMapHelper.CreatePath(unit.UnitData.Position, unit.MovementOrder, (int) unit.UnitData.Id,
                    unit.UnitData.SpeedPoints, unit.UnitData.SpeedPointsPerTurn, (int) unit.UnitData.KingdomId,
                    unit.UnitData is PeasantDto, (unit.UnitData as ArmyDto)?.ArmyOrder ?? ArmyOrder.Default,
                    (unit.UnitData as PeasantDto)?.PeasantOrder ?? PeasantOrder.Default);
                if (path == null)
                    continue;
                path.Scene = null;
                lodBatch.Add(World.View.CreateBatch(path.GetModelInstanceModel(0).GetMesh(0, 0), path.GetModelInstanceModel(0).GetMaterial(0, 0), new[] { Transform.Identity }, new[] { uint.MaxValue }));
                path.Dispose();
            }
        }
        /// <summary>
        /// Adds one instance of the shared peasant mesh per peasant, laid out by group on the hex
        /// edges in the same slot order as armies, plus a ring sized by the total count. More than
        /// six groups logs an error and draws nothing. The local player's groups get the same pair
        /// of pointers as armies. Peasant groups have no animator list.
        /// </summary>
        private void CreatePeasants(Dictionary<Mesh, Dictionary<Material, Tuple<List<Transform>, List<uint>, List<Animator>>>> meshes, List<MeshRenderBatch> lodBatch, bool mineOnly)
        {
            if (!Peasants.Any())
                return;
            var peasants = Peasants.ToList();
            if (mineOnly)
            {
                 peasants = peasants.Where(x => EpicMapHelper.IsMine(x.Data)).ToList();
            }
            if (!peasants.Any())
            {
                return;
            }

            var color = peasants.First().EntityColor;
            var returnPeasants = peasants.OrderByDescending(x => x.Data.Amount).ToList();

            if (returnPeasants.Count > 6)
            {
                DebugMessage.Error(returnPeasants + " are of size " + returnPeasants.Count);
                return;
            }
            var parentPosition = TheEpic.Self.Grid.TerrainHexMap.GetHexPositionByCoordinate(EpicCoords);
            int countTroops = 0;

            for (int n = 0; n < returnPeasants.Count; n++)
            {
                var direction = _armyDirection[n];
                var edge = new EdgeCoordinates(EpicCoords, direction);
                

                var peasantMesh = Peasant._peasantMesh;
                Dictionary<Material, Tuple<List<Transform>, List<uint>,List<Animator>>> dict;
                if (!meshes.TryGetValue(peasantMesh, out dict))
                {
                    dict = new Dictionary<Material, Tuple<List<Transform>, List<uint>, List<Animator>>>();
                    dict.Add(Peasant._material, new Tuple<List<Transform>, List<uint>, List<Animator>>(new List<Transform>(),new List<uint>(),null));
                    meshes[peasantMesh] = dict;
                }
                var transformListAndColor = dict[Peasant._material];
                // Each group stands 90 units from the hex centre toward its edge, aligned to the
                // ground.
                var loc = TransformHelper.GetAlignedToGround(TransformHelper.GetTransform(edge, 90).Translate(parentPosition));


                var peasant = returnPeasants[n];
                // Only sizes above 100 are logged and capped; unlike armies, small or zero sizes
                // pass silently and place no instances.
                if (peasant.Data.Amount > 100)
                {
                    DebugMessage.Error("troops have "+ peasant.Data.Amount);
                }
                if (peasant.Data.Amount > 100)
                {
                    peasant.Data.Amount = 100;
                }
                countTroops+= peasant.Data.Amount;
                for (int soldier = 0; soldier < peasant.Data.Amount; soldier++)
                {
                    // Rows of 20 with 4-unit spacing, stepping backward. Soldier 45 is at x = -50
                    // + 5 * 4 = -30 and y = -(45 / 20) * 4 = -8, using integer division.
                    var pos = new Vector3(-50 + (soldier % 20) * 4, -(soldier / 20) * 4, 0);
                    var trans = loc.Translate(loc.Forward * pos.Y + loc.Right * pos.X);
                    trans = TransformHelper.GetAlignedToGround(trans).Scale(6);
                    
                    transformListAndColor.Item1.Add(trans);
                    transformListAndColor.Item2.Add(uint.MaxValue);
                }
                if (EpicMapHelper.IsMine(peasant.SourceData))
                {
                    if (!meshes.ContainsKey(TheEpicVariables.Pointer))
                    {
                        meshes[TheEpicVariables.Pointer] =new Dictionary<Material, Tuple<List<Transform>, List<uint>,List<Animator>>>();
                        meshes[TheEpicVariables.Pointer][TheEpicVariables.BorderMaterial] =
                            new Tuple<List<Transform>, List<uint>, List<Animator>>(new List<Transform>(),
                                new List<uint>(),null);
                    }

                    var target = loc.Translate(loc.Forward * 10 +
                                new Vector3(0, 0, 200));
                    var pointer=TheEpicVariables.Pointer;
                    lodBatch.Add(World.View.CreateBatch(pointer,
                        TheEpicVariables.BorderMaterial,
                        new[] { target.Scale(new Vector3(250, 250, 1000))}, new uint[] {uint.MaxValue}));
                    target = loc.Translate(loc.Forward * 10);
                    meshes[TheEpicVariables.Pointer][TheEpicVariables.BorderMaterial].Item1
                            .Add(target.Scale(new Vector3(25, 25, 1000)));
                    meshes[TheEpicVariables.Pointer][TheEpicVariables.BorderMaterial].Item2
                            .Add(uint.MaxValue);

                }
            }
            // The ring is stretched between the highest corner and the opposite one, and then
            // rolled to match the slope across the hex. For a highest corner of 4, it looks at
            // corner (4 + 3) % 6 = 1, and is rolled by the vertical angle between the midpoints of
            // corners 5 and 0 and of corners 2 and 3.
            var corners = HexagonCorners;
            var highestCorner = LinqHelper.MaxIndex(corners.Select(x => x.Z).ToArray());
            var transformOfRing = new Transform(corners[highestCorner]);
            transformOfRing = transformOfRing.LookAt(corners[(highestCorner + 3) % 6]).ReplaceTranslation((corners[highestCorner]+corners[(highestCorner+3)%6])/2);

            var Rotation=-GeomHelper.GetVerticalAngleDifference((corners[(highestCorner+1)%6]+corners[(highestCorner+2)%6])/2, (corners[(highestCorner+4)%6]+corners[(highestCorner+5)%6])/2);
            transformOfRing = transformOfRing.RotateForward(Rotation);
            // The ring's height scale grows with the troop count. 200 peasants give 0.5 + 200 /
            // 600 * 15 = 5.5.
            lodBatch.Add(World.View.CreateBatch(Peasant._ringMesh,
                MapEntity._material,
                new[] { transformOfRing.Parent(Transform.Identity.Scale(new Vector3(4, 4, 0.5f + countTroops / 600f * 15))) }, new uint[] { color }));
        }

        /// <summary>
        /// Draws the first castle on the tile as a town model, lowered by BuildingHeight, in the
        /// castle's colour. It also draws the outline of the castle's area, adds template
        /// decoration and sets the name tag. A castle with a blank name draws nothing at all.
        /// </summary>
        private void CreateCastles(Dictionary<Mesh, Dictionary<Material, Tuple<List<Transform>, List<uint>>>> meshes, List<MeshRenderBatch> lodBatch)
        {
            if (!Castles.Any())
                return;
            var castle = Castles.First();
            if (string.IsNullOrWhiteSpace(castle.Data.Name))
            {
                return;
            }
            var parentTransform = new Transform(TheEpic.Self.Grid.TerrainHexMap.GetHexPositionByCoordinate(EpicCoords));
            var groundTrans = TransformHelper.GetAlignedToGround(parentTransform).Translate(-new Vector3(0, 0, TheEpicVariables.BuildingHeight));
            lodBatch.Add(World.View.CreateBatch(Castle._town, MapEntity._material, new[] {groundTrans.Scale(8) }, new[] {castle.EntityColor}));

            lodBatch.Add(AreaMesh(castle.Area.Coordinates.ToList(), 0x06FFFFFFU));

            #region from file
            
            CreateByTemplate(meshes,BelroTo.DataFolder+"/epicTemplates/epicTemplateVillage.json",groundTrans);
            #endregion

            CreateNameTag(castle.Data.Name);
        }


        /// <summary>
        /// Rebuilds the text mesh only when the name changes, disposing the previous one. A blank
        /// name leaves no mesh, so ShowMapEntities skips the scroll.
        /// </summary>
        private void CreateNameTag(string name)
        {
            if (_nameText!=name)
            {
                if (_nameMesh != null)
                {
                    _nameMesh.Dispose();
                    _nameMesh = null;
                }
                
                if (string.IsNullOrWhiteSpace(name))
                {
                    _nameText = null;
                }
                else
                {
                    _nameText = name;
                    _nameMesh = new Mesh();
                    TheEpicVariables.ScrollFont.DrawText(_nameMesh,_nameText,new Vector2(50,50),uint.MaxValue,new Vector2(-120,0),new Vector2(120,10),10, TextHorizontalAlignment.Center,TextVerticalAlignment.Center);
                }
            }
        }

        /// <summary>
        /// Draws the first home castle in its kingdom's colour, blended 30 percent toward white,
        /// and names it after the kingdom. The kingdom is looked up by the castle's SourceId. When
        /// it is the local player's kingdom, the camera is also moved to 1000 units above it, which
        /// happens on every rebuild of this tile.
        /// </summary>
        private void CreateHomeCastles(Dictionary<Mesh, Dictionary<Material, Tuple<List<Transform>, List<uint>>>> meshes, List<MeshRenderBatch> lodBatch)
        {
            if (!HomeCastles.Any())
                return;
            var castle = HomeCastles.First();
            var parentTransform = TheEpic.Self.Grid.TerrainHexMap.GetHexPositionByCoordinate(EpicCoords);
            if (castle.Data.KingdomId == TheEpic.Self.Data.MyKingdom.Id)
            {
                TheEpic.Self.Camera.SetTheEpicCamera(new Transform(parentTransform+new Vector3(0,0,1000)),1000);
            }
            var groundTrans = TransformHelper.GetAlignedToGround(new Transform(parentTransform)).Translate(-new Vector3(0, 0, TheEpicVariables.BuildingHeight));
            var kingdom = TheEpic.Entity<KingdomDto>(castle.SourceId);
            lodBatch.Add(World.View.CreateBatch(HomeCastle._castle, MapEntity._material, new[] { groundTrans.Scale(8) }, new []{new Color(kingdom.Color).Lerp(Color.White,0.3f).Value}));

            CreateByTemplate(meshes, BelroTo.DataFolder + "/epicTemplates/epicTemplateHomeCastle.json", groundTrans);

            CreateNameTag(kingdom.Name);
        }

        private void CreateByTemplate(Dictionary<Mesh, Dictionary<Material, Tuple<List<Transform>, List<uint>>>> meshes, string path, Transform position)
        {
        }

        /// <summary>
        /// Draws one claim marker at 5x scale, in the colour of the first claim, however many
        /// claims are listed.
        /// </summary>
        private void CreateTileClaimsInProgress(List<MeshRenderBatch> lodBatch)
        {
            if (!TileClaimsInProgress.Any())
                return;
            var parentTransform = new Transform(TheEpic.Self.Grid.TerrainHexMap.GetHexPositionByCoordinate(EpicCoords));
            var groundTrans = TransformHelper.GetAlignedToGround(parentTransform).Translate(-new Vector3(0, 0, TheEpicVariables.BuildingHeight));
            lodBatch.Add(World.View.CreateBatch(TileClaimInProgress._castle, MapEntity._material, new[] { groundTrans.Scale(5) }, new[] { TileClaimsInProgress.First().EntityColor }));
        }
        /// <summary>
        /// Draws the first battle's marker at the centre of its area, and a red border around that
        /// area. The area radius is the largest distance below 5 from the battle to any involved
        /// army's position, with a minimum of 1. Army distances of 2, 3 and 7 give range 3, with 7
        /// ignored. The marker sits at the average position of every hex in range.
        /// </summary>
        private void CreateBattles(List<MeshRenderBatch> lodBatch)
        {
            if (!Battles.Any())
                return;
            var battle = Battles.First().Data;
            var allCoords = TheEpic.Entities<ArmyDto>(battle.AttackerArmiesIds.Concat(battle.DefenderArmiesIds)).ToList().Select(x => x.Position).Distinct().ToList();
            var epicCoord = new CubeCoordinates(battle.Position);
            var range = 1;
            foreach (var coord in allCoords)
            {
                var dist = new CubeCoordinates(coord).IntDistance(epicCoord);
                if (dist < 5)
                {
                    if (range < dist)
                    {
                        range = dist;
                    }
                }
                   
            }

            allCoords = epicCoord.CoordinatesInRange(range).Select(b => (DiscretePointDto)b).ToList();
            var parentTransform = TransformHelper.GetAlignedToGround(
                new  Transform(allCoords.Select(x => TheEpic.Self.Grid.TerrainHexMap.GetHexPositionByCoordinate(x)).Average())).Translate(-new Vector3(0, 0, TheEpicVariables.BuildingHeight));
            lodBatch.Add(World.View.CreateBatch(Battle._battle, MapEntity._material, new[] { parentTransform.Scale(10) }, new[] { uint.MaxValue }));
            lodBatch.Add(AreaMesh(allCoords, 0x50FF0000U));
        }

        /// <summary>
        /// Builds a border batch around the given hexes. Each outline edge point is pushed along
        /// its edge's forward direction by NextFloat(5, 50) from a generator seeded by that point's
        /// position. The same outline therefore gets the same jagged border each time. Any
        /// exception while building yields an empty mesh rather than stopping the rebuild.
        /// </summary>
        private MeshRenderBatch AreaMesh(List<DiscretePointDto> coordinates, uint color)
        {
            var parentMap = TheEpic.Self.Grid.TerrainHexMap;
            var armyArea = new HexArea<EpicMapGridHex, AreaDto>(parentMap.Board, coordinates);
            var area = new SettlementArea(null)
            {AreaColor= 0x10FF0000, AreaMaterial = TheEpicVariables.AreaMaterial, BorderSize = 100, BorderMaterial = AssetsHelper.Material("/mod/icons/Map/areaBorder"), BorderHeight = 0, BorderColor = color};
            Mesh mesh;
            try
            {
                area.Initialise(
                    armyArea.OrderedOutlinesEdges().Select(x => parentMap.HexEdgePosition(x)).Select(
                        n => (n.Translation + n.Forward *
                              new Random2((int) (n.Translation.X * n.Translation.X),
                                  (int) (n.Translation.Y * n.Translation.Y)).NextFloat(5, 50)).XY).ToList(),
                    1);
                mesh = area.CreateBorderMesh();
            }
            catch (Exception)
            {
                mesh = new Mesh();
            }
            return World.View.CreateBatch(mesh, area.BorderMaterial, new[] { Transform.Identity }, new[] { uint.MaxValue });
        }

        #endregion
    }
}
