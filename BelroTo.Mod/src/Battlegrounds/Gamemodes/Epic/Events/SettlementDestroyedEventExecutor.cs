/*
 * SettlementDestroyedEventExecutor removes a destroyed settlement from the server. It tells nearby
 * clients to drop the ownership and deletes the settlement's props from every prop grid. It then
 * detaches the ownership from its tiles and sends the removed prop ids to the master server.
 */
using Newtonsoft.Json;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Server;
using BelroTo.Sdk.Internals.Network;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Events
{
    internal class SettlementDestroyedEventExecutor : AbstractEpicEventExecutor<SettlementDestroyedEventDto>
    {
        protected override void ExecuteInternal(SettlementDestroyedEventDto dto)
        {
            EpicSettlement settlement = EpicServerController.Self.Settlements[dto.SettlementId];
            // The tile list is taken before anything is removed, so the later steps still know
            // which tiles the settlement covered.
            List<OwnershipGridTile> tiles = EpicServerController.Self.Settlements[dto.SettlementId].Ownership.AffectedTiles().ToList();
            foreach (
                Player player in
                tiles.SelectMany(tile => tile.GetPlayersInTileRadius(1)).Distinct())
            {
                EpicNetworkOwnership.RemoveOwnership.SendToClient(player, settlement.Ownership.LocalId);
            }
            // The dictionary is keyed by settlement id, and the earlier lookup used
            // dto.SettlementId for the same entry.
            EpicServerController.Self.Settlements.Remove(settlement.Id);
            
            List<long> propIds = new List<long>();
            
            // For each affected tile, every prop grid's matching cell is scanned. Props whose
            // ownership equals this settlement's are kept, and Distinct removes any prop reached
            // from more than one tile.
            foreach (var prop in tiles.SelectMany<OwnershipGridTile, PropGridCellObject>(tile => (from grid in GridHelper.PropGrids
                from cellProp in grid.Tiles[tile.TileId].Props
                where OwnershipGrid.GetOwnership(cellProp) == settlement.Ownership
                select cellProp)).Distinct())
            {
                // The id is recorded before RemoveProp, so the master server learns which props
                // went.
                propIds.Add(prop.Id);
                prop.RemoveProp();
            }

            foreach (var tile in tiles)
            {
                // This detachment comes after the prop scan, which checks each prop's ownership
                // against this settlement.
                tile.Ownerships.Remove(settlement.Ownership);
            }

            // The body is a JSON array of the removed prop ids, for example [12,40]. It is empty
            // ([]) if none matched.
            My.Gamemode.MasterServer.Post($"api/Events/SettlementDestroyedCompleted/{dto.Id}", JsonConvert.SerializeObject(propIds));
        }
    }
}
