/*
 * SettlementLeftFactionEventExecutor clears a settlement's faction membership. It then restricts
 * ownership visibility among nearby players to the settlement's owner alone.
 */
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Server;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Events
{
    internal class SettlementLeftFactionEventExecutor : AbstractEpicEventExecutor<SettlementLeftFactionEventDto>
    {
        protected override void ExecuteInternal(SettlementLeftFactionEventDto dto)
        {
            Game.Message($"&&&&&&SettlementLeftFactionEventDto {dto.FactionId}");
            var settlement = EpicServerController.Self.Settlements[dto.SettlementId];
            var settlementAffectedTiles = EpicServerController.Self.Settlements[dto.SettlementId].Ownership.AffectedTiles().ToList();
            
            // Cleared before the messages go out, so the flag already reflects the new state.
            settlement.InFaction = false;
            
            // Players within one tile of any affected tile are gathered, and Distinct means each
            // gets one update.
            foreach (
                var player in
                    settlementAffectedTiles.SelectMany(tile => tile.GetPlayersInTileRadius(1))
                        .Distinct())
            {
                // Only the owning player gets true. Every other nearby player, including former
                // faction mates, gets false.
                var canSee = EpicHelper.GetEpicAgent(player).Player == settlement.Owner;
                EpicNetworkOwnership.ChangeOwnershipOwner.SendToClient(player, settlement.Ownership.LocalId, canSee);
            }

            // Reports completion for this event id with an empty body.
            My.Gamemode.MasterServer.Post($"api/Events/SettlementLeftFactionCompleted/{dto.Id}", "");           
        }        
    }
}
