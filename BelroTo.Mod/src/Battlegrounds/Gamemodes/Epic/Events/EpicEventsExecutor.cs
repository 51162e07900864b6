/*
 * Routes each incoming epic event DTO to the executor registered for its Type, and runs it with
 * the DTO cast to that executor's concrete type. The two player-faction handlers share one flow.
 * They look up the server's player record and stop early if its engine player is null. Otherwise
 * they update the stored faction and tell that player's client. They then re-send ownership status
 * for ownerships on tiles within 2 of the player's tile. Last, they post a completion call
 * carrying the event Id to the master server.
 */
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;


namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Events
{
    static class EpicEventsExecutor
    {
        /// <summary>
        /// One shared executor instance per event type, six entries in all; an event whose Type has
        /// no entry here cannot be executed.
        /// </summary>
        private static readonly Dictionary<EpicEventType, AbstractEpicEventsExecutor> Executors = new Dictionary<EpicEventType, AbstractEpicEventsExecutor>
        {
            { EpicEventType.SettlementCaptured, new SettlementCapturedEventExecutor() },
            { EpicEventType.SettlementDestroyed, new SettlementDestroyedEventExecutor() },
            {EpicEventType.SettlementChangedFaction,new SettlementChangedFactionEventExecutor() },
            {EpicEventType.PlayerChangedFaction, new PlayerChangedFactionEventExecutor() },
            {EpicEventType.PlayerLeftFaction, new PlayerLeftFactionEventExecutor() },
            {EpicEventType.SettlementLeftFaction, new SettlementLeftFactionEventExecutor() }
        };

        public static void Execute(this AbstractEpicEventDto dto)
        {
            Game.Message("&&&&&&Execute " + dto.Type);

            // The Dictionary indexer throws KeyNotFoundException for an unmapped Type, so such an
            // event never reaches any executor.
            Executors[dto.Type].Execute(dto);
        }
    }

    abstract class AbstractEpicEventsExecutor
    {
        public abstract void Execute(AbstractEpicEventDto dto);
    }

    /// <summary>
    /// Bridges the untyped entry point to typed handlers, so each subclass receives its own DTO
    /// class directly.
    /// </summary>
    abstract class AbstractEpicEventExecutor<TDto> : AbstractEpicEventsExecutor where TDto : AbstractEpicEventDto
    {
        public override void Execute(AbstractEpicEventDto dto)
        {
            // The cast throws InvalidCastException if the DTO's runtime type does not match the
            // TDto this executor was registered for.
            ExecuteInternal((TDto)dto);
        }

        protected abstract void ExecuteInternal(TDto dto);
    }

    class PlayerChangedFactionEventExecutor : AbstractEpicEventExecutor<PlayerChangedFactionEventDto>
    {
        protected override void ExecuteInternal(PlayerChangedFactionEventDto dto)
        {
            Game.Message("&&&&&&PlayerChangedFactionEventDto " + dto.FactionInfo.FactionId);

            var player = BelroTo.EpicMode.Server.Players[dto.PlayerId].EnginePlayer;
            // Returning here also skips the completion post at the end, so the master server gets
            // no completion for this event.
            if (player == null)
            {
                Game.Message("&&&&&&PlayerChangedFactionEventDto player null!");

                return;
            }

            var faction = PlayerMapper.Map(dto.FactionInfo);

            Game.Message("PlayerChangedFactionEventExecutor faction " + faction);

            // The server record gets the new faction before any client message, so later lookups
            // already see it.
            BelroTo.EpicMode.Server.Players[dto.PlayerId].Faction = faction;
            EpicNetworkFactions.PlayerChangedFaction.SendToClient(player, faction);
            // Keeps only ownerships whose owner has a faction with the same Id as the new one;
            // Distinct drops repeats so each ownership is sent at most once.
            var ownerships = OwnershipGrid.Grid.Tiles[player.GetEpicAgent().TileId].GetNearbyTiles(2, false)
                .SelectMany(tile => tile.Ownerships)
                .Where(ownership => ownership.Player.Faction != null && ownership.Player.Faction.Id == faction.Id)
                .Distinct().ToList();

            foreach (var ownership
                in ownerships)
            {
                // The true flag is sent for each matching ownership, to the player who just joined
                // the faction only.
                EpicNetworkOwnership.ChangeOwnershipOwner.SendToClient(
                    player, ownership.LocalId, true);
            }

            // Completion is posted only after the faction update and all client messages have been
            // issued.
            My.Gamemode.MasterServer.Post("api/Events/PlayerChangedFactionCompleted/" + dto.Id);
        }
    }

    class PlayerLeftFactionEventExecutor : AbstractEpicEventExecutor<PlayerLeftFactionEventDto>
    {
        protected override void ExecuteInternal(PlayerLeftFactionEventDto dto)
        {
            Game.Message("&&&&&&PlayerLeftFactionEventDto " + dto.FactionId);

            var player = BelroTo.EpicMode.Server.Players[dto.PlayerId].EnginePlayer;
            if (player == null)
            {
                Game.Message("&&&&&&PlayerLeftFactionEventDto player null!");

                return;
            }

            BelroTo.EpicMode.Server.Players[dto.PlayerId].Faction = null;
            EpicNetworkFactions.PlayerLeftFaction.SendToClient(player);
            // Unlike the join case, this keeps every nearby ownership not owned by the player,
            // whatever its faction.
            var ownerships = OwnershipGrid.Grid.Tiles[player.GetEpicAgent().TileId].GetNearbyTiles(2, false)
                .SelectMany(tile => tile.Ownerships)
                .Where(ownership => ownership.Player.Id != player.Id)
                .Distinct().ToList();

            foreach (var ownership
                in ownerships)
            {
                // Each of those ownerships is re-sent to the leaving player with the flag false.
                EpicNetworkOwnership.ChangeOwnershipOwner.SendToClient(
                    player, ownership.LocalId, false);
            }

            My.Gamemode.MasterServer.Post("api/Events/PlayerLeftFactionCompleted/" + dto.Id);
        }
    }
}
