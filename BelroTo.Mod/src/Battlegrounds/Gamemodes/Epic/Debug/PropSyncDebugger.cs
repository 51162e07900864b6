/*
 * Puts a visible marker on clients for every prop in use on the server's prop grids, as a debug
 * view of prop state. The server side collects tile ids and world positions, either for all used
 * props (sent to one player) or for a single changed prop (sent to every initialized client except
 * the server). The nested message actions carry these as two parallel lists. On receipt, each id
 * gets a flag entity placed near its position, replacing any marker already stored for that id,
 * and a desync message removes markers by id. The constructor must run before any send or receive,
 * because it creates the shared actions and sets Instance, which the receive handlers use to reach
 * the marker map.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Debug
{
    using System.Linq;

    using global::BelroTo.Common;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
    using global::BelroTo.Sdk.Internals;
    using global::BelroTo.Sdk.Internals.Network;

    internal class PropSyncDebugger
    {
        public const bool Enabled = true;
            
        /// <summary>
        /// Last constructed debugger. The receive handlers reach the marker map through it, so it
        /// must be set on the receiving side before messages arrive.
        /// </summary>
        public static PropSyncDebugger Instance;
            
        /// <summary>
        /// Shared by every instance and replaced on each construction.
        /// </summary>
        private static SyncPropsNetworkAction SyncProps;
            
        private static DesyncPropsDebugNetworkAction DesyncProps;

        /// <summary>
        /// Marker entities on this side, keyed by tile id, so a later sync for the same id can
        /// remove the old marker before storing the new one.
        /// </summary>
        private System.Collections.Generic.Dictionary<GridTileIdDto, Entity> _props = new System.Collections.Generic.Dictionary<GridTileIdDto, Entity>();
        
        public PropSyncDebugger()
        {
            Instance = this;
            
            SyncProps = new SyncPropsNetworkAction();
            DesyncProps = new DesyncPropsDebugNetworkAction();
        }

        /// <summary>
        /// Fills ids and positions in lockstep, so index i of both lists describes the same prop.
        /// Tiles with no props and props whose IsUsed is false are skipped.
        /// </summary>
        public void SyncAllPropsToClient(Player player)
        {
            var ids = new System.Collections.Generic.List<GridTileIdDto>();
            var positions = new System.Collections.Generic.List<Vector3>();
            foreach (var propGrid in GridHelper.PropGrids)
            {
                foreach (var propGridTile in propGrid.Tiles.Where(tile => tile.Props.Count > 0))
                {
                    foreach (var prop in propGridTile.Props.Where(o => o.IsUsed))
                    {
                        ids.Add(PropObjectMapper.GridTileId(prop));
                        positions.Add(prop.GetGlobalPosition().Translation);
                    }
                }
            }
            
            SyncProps.SendToClient(player, ids, positions);
        }

        /// <summary>
        /// Routes a changed prop: a used prop is re-sent with its position, and an unused one has
        /// its marker removed by tile id.
        /// </summary>
        public void UpdateProp(PropGridCellObject prop)
        {
            if (prop.IsUsed)
                SyncSingleProp(prop);
            else
                DesyncProp(PropObjectMapper.GridTileId(prop));
        }
        
        public void SyncSingleProp(PropGridCellObject prop)
        {
            SyncProps.SendToInitializedClientsExcludeServer(new System.Collections.Generic.List<GridTileIdDto>{PropObjectMapper.GridTileId(prop)}, new System.Collections.Generic.List<Vector3>{prop.GetGlobalPosition().Translation});
        }

        public void DesyncProp(GridTileIdDto dto)
        {
            DesyncProps.SendToInitializedClientsExcludeServer(new System.Collections.Generic.List<GridTileIdDto>{dto});
        }

        private class SyncPropsNetworkAction : AbstractNetmsgAction
        {
            private ListNetworkElement<GridTileIdDto> _ids;

            private ListNetworkElement<Vector3> _positions;

            public SyncPropsNetworkAction()
            {
                this._ids = new ListNetworkElement<GridTileIdDto>(this, 32, new GridTileIdNetworkElement(null));
                this._positions = new ListNetworkElement<Vector3>(this, 32, new VectorNetworkElement(null));
            }

            public override string Name
            {
                get
                {
                    return "SyncPropsDebug";
                }
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // The two lists are read as pairs by index, matching the order in which the sender
                // filled them.
                var ids = this._ids.Value;
                var positions = this._positions.Value;
                for (var i = 0; i < ids.Count; i++)
                {
                    var entity = new Entity();
                    entity.AddModelInstance(Assets.GetCopy<Model>(Assets.Get<Model>("/mod/props/flags/tertia/flag_tertia_a")), Transform.Identity);
                    entity.EndUpdate(EntityUpdateFlags.Transform);
                    // The marker sits 2 units above the prop along z.
                    entity.Position = new Transform(positions[i] + new Vector3(0, 0, 2f));
                    entity.Scene = World.Scene;
                    for (var j = 0; j < entity.ModelInstanceCount; j++)
                    {
                        entity.SetModelInstanceTransform(j, Transform.Identity.Scale((Vector3)10f));
                        
                        // Markers for grid id 3 are tinted green on every LOD of every model
                        // instance.
                        if (ids[i].GridId == 3)
                        {
                            // Set model tint to green
                            for (int k = 0; k < entity.GetModelInstanceModel(j).LodCount; k++)
                            {
                                entity.GetModelInstanceModel(j).SetTint(k, 0, GuiColor.Green.Value);
                            }
                        }
                    }
                    
                    // Removes the previous marker for this id before the entry is overwritten, so
                    // repeated syncs of one prop leave a single marker.
                    if (PropSyncDebugger.Instance._props.ContainsKey(ids[i]))
                    {
                        SuperKludge.RemoveEntity(PropSyncDebugger.Instance._props[ids[i]]);
                    }
                    
                    PropSyncDebugger.Instance._props[ids[i]] = entity;
                }
            }
        }

        private class DesyncPropsDebugNetworkAction : AbstractNetmsgAction
        {
            private ListNetworkElement<GridTileIdDto> _ids;

            public DesyncPropsDebugNetworkAction()
            {
                this._ids = new ListNetworkElement<GridTileIdDto>(this, 32, new GridTileIdNetworkElement(null));
            }

            public override string Name
            {
                get
                {
                    return "DesyncPropsDebug";
                }
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Ids with no stored marker are ignored.
                foreach (var dto in this._ids.Value)
                {
                    if (PropSyncDebugger.Instance._props.ContainsKey(dto))
                    {
                        SuperKludge.RemoveEntity(PropSyncDebugger.Instance._props[dto]);
                    }
                }
            }
        }
    }
}
