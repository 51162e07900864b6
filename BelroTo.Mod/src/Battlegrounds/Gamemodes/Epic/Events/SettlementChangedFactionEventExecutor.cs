/*
 * SettlementChangedFactionEventExecutor marks a settlement as belonging to a faction. It then
 * updates ownership visibility for every nearby player based on faction membership.
 */
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Server;
using BelroTo.Sdk.Internals.Network;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Events
{
    internal class SettlementChangedFactionEventExecutor : AbstractEpicEventExecutor<SettlementChangedFactionEventDto>
    {
        protected override void ExecuteInternal(SettlementChangedFactionEventDto dto)
        {

            Game.Message($"&&&&&&SettlementChangedFactionEventDto {dto.FactionId}");            
            EpicSettlement settlement = EpicServerController.Self.Settlements[dto.SettlementId];
            // The affected tiles are materialised once, so they can be expanded into nearby
            // players.
            List<OwnershipGridTile> tiles = EpicServerController.Self.Settlements[dto.SettlementId].Ownership.AffectedTiles().ToList();
            settlement.InFaction = true;
            // Players within one tile of any affected tile are collected. Distinct makes a player
            // near several tiles get one message.
            foreach (
                Player player in
                tiles.SelectMany(tile => tile.GetPlayersInTileRadius(1)).Distinct())
            {
                // A player with no faction compares null to the event's faction id, so canSee is
                // false. Only members of that faction see the ownership.
                bool canSee = EpicHelper.GetEpicAgent(player).Player.Faction?.Id == dto.FactionId;
                Game.Message("player " + player.Name + canSee);
                EpicNetworkOwnership.ChangeOwnershipOwner.SendToClient(player, settlement.Ownership.LocalId, canSee);
            }
            // Reports completion for this event id with an empty body.
            My.Gamemode.MasterServer.Post($"api/Events/SettlementChangedFactionCompleted/{dto.Id}", "");            
        }        
    }
}
