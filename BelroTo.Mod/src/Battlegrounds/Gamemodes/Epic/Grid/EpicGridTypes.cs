/*
 * Prop records are pooled slots in a tile's ReusableList. The tile obtains a slot and fills its
 * type, model, position, used flag and a server-issued Id. SyncProp pushes any change: it
 * increments the tile's version, copies the new value into the prop, and sends the prop to players
 * whose active characters are on tiles in the sync range. On clients, a tile spawns or removes
 * prop entities by their horizontal distance from the camera, and billboard grids turn entities
 * toward the viewer. A null Entity means the prop currently has no engine object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid
{
    class PropGridCellObject : IReusable, IGridType
    {
        public PropType PropType;

        public byte ModelId;

        public GridTransform Position;

        public long Id { get; set; }

        public Entity Entity;
        public EpicProp Prop;

        /// <summary>
        /// A prop with a custom model supplies its own blueprint; otherwise the model is looked up
        /// on the prop type by ModelId.
        /// </summary>
        public Blueprint Blueprint
        {
            get
            {
                if (Prop != null && Prop.IsCustomModel)
                    return Prop.Blueprint;

                return PropType.ModelById(ModelId);
            }
        }

        public int Version;

        /// <summary>
        /// Marks this Element stiack element of prop container as used
        /// </summary>
        public bool IsUsed { get; set; }

        public int LocalId { get; set; }

        public byte Quality { get; set; }

        public void SetVersion(int version)
        {
            Version = version;
        }

        public override string ToString()
        {
            return $"Id: {LocalId}, Position: {Position}, Type: {PropType.MachineName}";
        }

        /// <summary>
        /// IsUsed stays false and Id stays zero until a tile fills them in AddNewProp.
        /// </summary>
        public PropGridCellObject(PropType propType, byte modelId, GridTransform pos)
        {
            PropType = propType;
            ModelId = modelId;
            Position = pos;

            Entity = null;
        }

        public PropGridCellObject()
        {
        }

        /// <summary>
        /// Physical remove from the world
        /// </summary>
        public void RemoveProp()
        {
            // Position is still needed after the entity is gone, to find the owning tile whose
            // slot is released.
            if (Entity != null) SuperKludge.RemoveEntity(Entity);
            Entity = null;

            Position.GetTile<PropGridTile>().Props.FreeObject(this);

            // The version bump and broadcast follow the release, so nearby players receive the
            // prop as it is after removal.
            SyncProp();
        }

        public void UpdateProp(bool changePhysics = false)
        {
            if(changePhysics)
            {
                // The old entity is removed before a new one is built, so only one physics body
                // exists for this prop.
                if(Entity != null)
                    SuperKludge.RemoveEntity(Entity);
                CreatePropsPhysics();
            }

            SyncProp();
        }

        public void SyncProp()
        {
            // The debugger hook runs only when the active gamemode's Name is exactly "Epic".
            if (My.Gamemode.Name == "Epic")
            {
                Debug.PropSyncDebugger.Instance.UpdateProp(this);
            }

            PropGridTile tile = Position.GetTile<PropGridTile>();

            // Tile and prop share one incremented counter, e.g. a tile at version 7 moves to 8 and
            // this prop records 8; clients report tile versions when requesting updates.
            Version = tile.Version = tile.Version + 1;

            // One message is sent per active character found on the synced tiles, each carrying a
            // single-element list with this prop.
            foreach (var player in tile.GetTilesToSync()
                .SelectMany(tile1 => GridHelper.GetActiveCharacters(tile1))
                .Select(agent => agent.Player))
            {
                NetworkInteraction.EpicNetworkPropsSync.UpdateTileProps.SendToClient(player.EnginePlayer
                    , new List<PropGridCellObject> { this }
                    );
            }
        }

        /// <summary>
        /// Creates the entity with physical collisions on
        /// </summary>
        public void CreatePropsPhysics()
        {
            // Custom-model props build their own entity; others get a kinematic body from the
            // type's blueprint at the prop's global transform.
            if (Prop != null && Prop.IsCustomModel)
            {
                Entity = Prop.CreateEntity(Position.GetGlobalTransform());
            }
            else Entity = SuperKludge.CreateEntityFromPropBlueprint
               (PropType.ModelById(ModelId), Position.GetGlobalTransform(), EntityBodyPhysicsMode.Kinematic);
        }

        /// <summary>
        /// Builds the entity exactly as CreatePropsPhysics does; the tile's visibility pass calls
        /// it when a prop enters view range.
        /// </summary>
        public void ShowPropClient()
        {
            if (Prop != null && Prop.IsCustomModel)
            {
                Entity = Prop.CreateEntity(Position.GetGlobalTransform());
            }
            else Entity = SuperKludge.CreateEntityFromPropBlueprint
                (PropType.ModelById(ModelId), Position.GetGlobalTransform(), EntityBodyPhysicsMode.Kinematic);
        }

        /// <summary>
        /// The null check makes repeated hides harmless and leaves Entity null afterwards.
        /// </summary>
        public void HidePropClient()
        {
            if (Entity != null)
            {
                SuperKludge.RemoveEntity(Entity);
                Entity = null;
            }
        }

        internal Transform GetGlobalPosition() => Position.GetGlobalTransform();

        public Transform Transform => GetGlobalPosition();
    }

    class PropGridTile : AbstractGridTile<PropGridCellObject, PropGrid, PropGridTile>
    {
        public ReusableList<PropGridCellObject> Props;

        /// <summary>
        /// Incremented by SyncProp on every change to any prop in the tile.
        /// </summary>
        public int Version;

        public override IEnumerable<PropGridCellObject> Elements => Props;


        public override string ToString()
        {
            return $"[{Grid.Id}|{TileId}] {Coordinate}(P.#{Props.Count}, tts:{Version}";
        }

        public PropGridCellObject GetProp(int id)
        {
            // The id is a list position; a slot that is empty or marked unused reads as no prop.
            PropGridCellObject prop = Props[id];
            if (prop == null || !prop.IsUsed)
            {
                return null;
            }
            else
            {
                return prop;
            }
        }

        public PropGridTile()
        { }

        public PropGridTile(GridCoordinate tile, PropGrid grid, Vector3? tilecenter = null, int tileVersion = 0)
            : base(tile, grid, tilecenter)
        {
            Version = tileVersion;

            Props = new ReusableList<PropGridCellObject>();
        }

        public IEnumerable<PropGridTile> GetTilesToSync()
        {
            return GetNearbyTiles(Grid.NetworkDistance, false);
        }

        public bool IsVisibleFrom(Vector3 position)
        {
            return true;
        }

        /// <summary>
        /// Reuses a pooled slot and overwrites every field set here; LocalId is not assigned in
        /// this method.
        /// </summary>
        internal PropGridCellObject AddNewProp(PropType propType, byte modelId, GridTransform transform, bool exists = true)
        {
            var obj = Props.ObtainObject();

            obj.Id = Server.EpicServerController.Self.ObtainPropObjectId();

            obj.PropType = propType;
            obj.ModelId = modelId;
            obj.Position = transform;
            obj.IsUsed = exists;

            return obj;
        }

        internal void UpdatePropsVisibility()
        {
            Vector3 toCheckPos = Camera.ViewerPosition.Translation;
            foreach (var obj in Props.Where(o => o.IsUsed))
            {
                Vector3 objPos = obj.Position.GlobalOrigin;
                // Distance is the larger of the X and Y gaps to the camera. For example, a gap of
                // 250 lies in range for bounds 0 and 300, while 350 does not. A value exactly at a
                // bound neither shows nor hides, so the prop keeps its current state.
                float toCheckDelta = Math.Max(Math.Abs(objPos.X - toCheckPos.X), Math.Abs(objPos.Y - toCheckPos.Y));

                if (obj.Entity == null && toCheckDelta > Grid.ViewDistanceMin && toCheckDelta < Grid.ViewDistanceMax)
                {
                    obj.ShowPropClient();
                }
                else if (obj.Entity != null)
                {
                    if (toCheckDelta < Grid.ViewDistanceMin || toCheckDelta > Grid.ViewDistanceMax)
                    {
                        obj.HidePropClient();
                    }
                }
            }
        }

        internal void UpdateBillboard()
        {
            foreach (var obj in Props)
            {
                if (obj.Entity != null)
                {
                    // Only spawned entities are turned; each is rotated to face the camera
                    // position every call.
                    obj.Entity.Position = obj.Entity.Position.LookAt(Camera.ViewerPosition.Translation);
                }
            }
        }
        internal PropGridCellObject GetProp(Entity entity)
        {
            // Linear search over all slots, including unused ones, for the slot holding this
            // entity.
            return Props.FirstOrDefault(x => x != null && x.Entity == entity);
        }

        public int UsedPropsCount => Props.Count(o => o.IsUsed);

        /// <summary>
        /// Only the tile summary is returned; per-slot lines go to Profile.Message instead.
        /// </summary>
        internal string Debug()
        {
            var res = "";

            res += ToString();
            for (var i = 0; i < Props.Count; i++)
            {
                Profile.Message($"{(PropGridType) Grid.Id} i: {i} {Props[i]}");
            }
            return res;
        }
    }
}
