/*
 * SettlementCapturedEventExecutor applies a capture from the master server. It hands the
 * settlement to the new player, moves ownership visibility from the old owner's client to the new
 * one's, then reports completion.
 */
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Server;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Events
{
    internal class SettlementCapturedEventExecutor : AbstractEpicEventExecutor<SettlementCapturedEventDto>
    {
        protected override void ExecuteInternal(SettlementCapturedEventDto dto)
        {
            EpicSettlement settlement = EpicServerController.Self.Settlements[dto.SettlementId];
            EpicPlayer owner = BelroTo.EpicMode.Server.Players[dto.PlayerId];

            // This check runs before reassignment, so it tests the previous owner. That client is
            // told to hide the ownership.
            if (EpicControllers.Settlements.OwnerCanSeeOwnership(settlement))
            {
                EpicNetworkOwnership.ChangeOwnershipOwner.SendToClient(settlement.Owner.EnginePlayer, settlement.Ownership.LocalId, false);
            }

            // Both the settlement and its ownership record must point at the new owner. The
            // visibility check below and later reads rely on them agreeing.
            settlement.Owner = owner;
            settlement.Ownership.Player = owner;

            if (EpicControllers.Settlements.OwnerCanSeeOwnership(settlement))
            {
                EpicNetworkOwnership.ChangeOwnershipOwner.SendToClient(settlement.Owner.EnginePlayer, settlement.Ownership.LocalId, true);
            }

            // Confirms this event id to the master server with an empty body.
            My.Gamemode.MasterServer.Post($"api/Events/SettlementCapturedCompleted/{dto.Id}", "");            
        }        
    }
}
