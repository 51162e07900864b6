/*
 * Keeps the props of grid tiles in sync between server and clients. A client sends
 * RequestGridUpdate with a grid index, tile ids and the version it holds for each tile. The server
 * checks these values and, for grid 0, moves the sender's character to its current tile. It then
 * visits the tiles one delayed task at a time, collecting props newer than the client's versions,
 * and sends them in batches of up to 100 through UpdateTileProps. It ends with ResponseGridUpdate
 * carrying the tiles' current versions, which the client stores before clearing locked tiles and
 * sending any queued follow-up request. The constructor fills the shared static properties, so an
 * instance must exist before any action is used.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction.Elements;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction
{
    internal class EpicNetworkPropsSync
    {
        /// <summary>
        /// Each construction replaces all three static actions with fresh instances.
        /// </summary>
        public EpicNetworkPropsSync()
        {
            RequestGridUpdate = new RequestGridUpdateNetworkAction();
            ResponseGridUpdate = new ResponseGridUpdateNetworkAction();
            UpdateTileProps = new UpdateTilePropsNetworkAction();
        }

        public static AbstractNetmsgAction RequestGridUpdate { get; private set; }
        public static AbstractNetmsgAction ResponseGridUpdate { get; private set; }
        public static AbstractNetmsgAction UpdateTileProps { get; private set; }

        private class RequestGridUpdateNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _gridId;
            private readonly ListNetworkElement<int> _tilesIds;
            private readonly ListNetworkElement<int> _versions;


            public RequestGridUpdateNetworkAction()
            {
                _gridId = new IntNetworkElementBits(this, 3);
                _tilesIds = new ListNetworkElement<int>(this, 8, new IntNetworkElementBits(null, 16));
                _versions = new ListNetworkElement<int>(this, 8, new IntNetworkElementBits(null, 32));
            }

            protected override int Channel => 0;

            public override string Name => "RequestGridUpdate";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Only the server handles this message; a client that receives it throws.
                if (connection != NetmsgConnection.Server)
                {
                    throw new Exception("Should be received only by server");
                }

                var gridId = _gridId.Value;
                var tileIds = _tilesIds.Value;
                var versions = _versions.Value;

                Agent playersAgent = sender.Agent;
                EpicCharacter character = BelroTo.EpicMode.Server.GetEpicPlayer(sender).ActiveCharacter;
                var propsToSend = new List<PropGridCellObject>();
                var versionsToSend = new List<int>();

                // The grid index and tile ids come from the client, so they are range-checked
                // before indexing. The two lists must have equal length because versions are
                // paired with tile ids by position.
                if (gridId < 0 || gridId >= GridHelper.PropGrids.Count())
                {
                    throw new ArgumentException("Requested update for unknown grid from " + sender.Name);
                }

                var grid = GridHelper.PropGrids[gridId];
                int tileCount = grid.Tiles.Count();
                if (tileIds.Count != versions.Count || tileIds.Any(id => id < 0 || id >= tileCount))
                {
                    throw new ArgumentException("Requested update for unknown tile from " + sender.Name);
                }

                // For grid 0 the character is moved between ActiveAgentGrid tiles when its
                // position lies in a tile other than the stored TileId. A TileId of -1 means no
                // tile yet, so nothing is removed. Bot and ownership grids get the old id from
                // character.TileId, so TileId is overwritten only after both calls.
                if (gridId == 0)
                {
                    var newTile = GridHelper.ActiveAgentGrid.GetTile(playersAgent.Position.Translation, false);
                    if (character.TileId != newTile.TileId)
                    {
                        if (character.TileId != -1)
                        {
                            GridHelper.ActiveAgentGrid.Tiles[character.TileId].Characters.Remove(character);
                        }

                        newTile.Characters.Add(character);
                        BotGrid.Grid.OnPlayerTileSwitching(sender, character.TileId, newTile.TileId);
                        OwnershipGrid.Grid.OnPlayerTileSwitching(sender, character.TileId, newTile.TileId);
                        character.TileId = newTile.TileId;
                    }
                }

                // The agent position is read when this first task runs and is then passed
                // unchanged as the origin for every tile.
                DelayedActionController.Self.AddTask(() => FillPropsToSendForTile(propsToSend, versionsToSend, tileIds, versions, grid, playersAgent.Position.Translation, sender, 0), 1);
            }

            /// <summary>
            /// Handles one tile per delayed task and queues the next index. For tileIds [4, 9],
            /// tasks run for index 0 and 1, and index 2 starts the sending.
            /// </summary>
            private static void FillPropsToSendForTile(List<PropGridCellObject> propsToSend, List<int> versionsToSend, List<int> tileIds, List<int> versions, PropGrid grid, Vector3 origin, Player sender, int index)
            {
                if (index == tileIds.Count)
                {
                    SendResponseToClient(propsToSend, grid.Id, sender, tileIds, versionsToSend, 0);
                    return;
                }

                int tileId = tileIds[index];
                var tile = grid.Tiles[tileId];
                // The version is recorded before the visibility check. If the check throws, the
                // chain stops and the client gets no response.
                versionsToSend.Add(tile.Version);

                if (!tile.IsVisibleFrom(origin))
                {
                    throw new ArgumentException("Requested update for unavailable tile from " + sender.Name);
                }

                // Only props newer than the client's copy are sent. For a client at version 5 and
                // a tile at 8, props with versions 6 to 8 are added. A client already at 8 gets
                // none from this tile.
                if (versions[index] < tile.Version)
                {
                    propsToSend.AddRange(tile.Props.Where(o => o.Version > versions[index]));
                }

                DelayedActionController.Self.AddTask(() => FillPropsToSendForTile(propsToSend, versionsToSend, tileIds, versions, grid, origin, sender, index + 1), 1);
            }

            /// <summary>
            /// The index is an offset into propsToSend, and the call is last when at most 100 props
            /// remain. For 250 props the batches are 0–99, 100–199 and 200–249. With no props, an
            /// empty message is still built and sent before the response.
            /// </summary>
            private static void SendResponseToClient(List<PropGridCellObject> propsToSend, int gridId, Player sender, List<int> tileIds, List<int> versionsToSend, int index)
            {
                bool isLast = propsToSend.Count - index <= 100;
                // Each message is built on a worker task and sent from the delayed-action queue.
                // The next batch starts only after the previous one is sent, which keeps the
                // batches in order.
                Task.Factory.StartNew(() => ((UpdateTilePropsNetworkAction)UpdateTileProps).CreateMessage(propsToSend.GetRange(index, isLast ? propsToSend.Count - index : 100)))
                        .ContinueWith(task => DelayedActionController.Self.AddTask(() =>
                        {
                            UpdateTileProps.FinishSendingToPlayer(task.Result, sender, false);
                            if (isLast)
                            {
                                // The versions response goes out after every prop batch, so the
                                // client stores new versions only once the props have arrived.
                                ResponseGridUpdate.SendToClient(sender, gridId, tileIds.ToList(), versionsToSend);
                                return;
                            }

                            SendResponseToClient(propsToSend, gridId, sender, tileIds, versionsToSend, index + 100);
                        }, 1));
            }
        }

        private class ResponseGridUpdateNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _gridId;
            private readonly ListNetworkElement<int> _tilesIds;
            private readonly ListNetworkElement<int> _versions;


            public ResponseGridUpdateNetworkAction()
            {
                _gridId = new IntNetworkElementBits(this, 3);
                _tilesIds = new ListNetworkElement<int>(this, 8, new IntNetworkElementBits(null, 16));
                _versions = new ListNetworkElement<int>(this, 8, new IntNetworkElementBits(null, 32));
            }

            protected override int Channel => 0;

            public override string Name => "ResponseGridUpdate";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Only clients handle this message; the server throws.
                if (connection != NetmsgConnection.Client)
                {
                    throw new Exception("Client-only method");
                }

                var grid = GridHelper.PropGrids[_gridId.Value];
                var tileIds = _tilesIds.Value;
                var versions = _versions.Value;

                // A received version of 0 makes the client hide every used prop on that tile and
                // mark it unused. Each tile is then queued for a visibility update.
                for (int i = 0; i < tileIds.Count; i++)
                {
                    var tile = grid.Tiles[tileIds[i]];
                    tile.Version = versions[i];
                    if (tile.Version == 0)
                    {
                        foreach (var prop in tile.Props.Where(o => o.IsUsed))
                        {
                            prop.IsUsed = false;
                            prop.HidePropClient();
                        }
                    }
                    EpicClientController.Self.PropVisibilityUpdater.RequestUpdateForTile(tile);
                }

                // Once the response arrives, locked tiles are released. Tiles queued in
                // AnotherRequestNeededTiles in the meantime are sent together as one new request,
                // and the queue is then cleared.
                grid.LockedTileIds.Clear();
                if (grid.AnotherRequestNeededTiles.Count > 0)
                {
                    grid.RequestTilesUpdates(grid.AnotherRequestNeededTiles.Select(i => grid.Tiles[i]).ToList());
                    grid.AnotherRequestNeededTiles.Clear();
                }
            }
        }

        private class UpdateTilePropsNetworkAction : AbstractNetmsgAction
        {
            private readonly PropsUpdateNetworkElement _props;
            /// <summary>
            /// Worker tasks can call CreateMessage at the same time, and all of them fill the one
            /// shared _props element. The lock keeps their calls apart.
            /// </summary>
            private readonly object _messageLock = new object();

            public UpdateTilePropsNetworkAction()
            {
                _props = new PropsUpdateNetworkElement(this);
            }

            protected override int Channel => 0;

            public override string Name => "UpdateTileProps";

            public Message CreateMessage(List<PropGridCellObject> props)
            {
                lock (_messageLock)
                {
                    _props.OnRequest = true;
                    return CreateAndFillMessage(props);
                }
            }

            /// <summary>
            /// Unlike CreateMessage, this path sets OnRequest and sends without taking
            /// _messageLock.
            /// </summary>
            public void SendAsResponse(Player player, List<PropGridCellObject> props)
            {
                _props.OnRequest = true;
                SendToClient(player, props);
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Each received prop has its entity hidden if it has one. Used props are also
                // passed to the visibility updater.
                foreach (var prop in _props.Value)
                {
                    if (prop.Entity != null)
                    {
                        prop.HidePropClient();
                    }

                    if (prop.IsUsed)
                    {
                        EpicClientController.Self.PropVisibilityUpdater.OnPropSynced(prop);
                    }
                }
            }
        }
    }
}
