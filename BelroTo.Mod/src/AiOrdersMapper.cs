/*
 * Converts order DTOs into AI order objects for a given player. The extension method Map looks up
 * a mapper by the DTO's Type, and the generic base casts the DTO to the concrete type before
 * building the order. Waypoint ids are resolved against the player's own Waypoints list. Action
 * ids are resolved through the shared EpicTypesClasses tables, and settlement ids through the
 * server controller. Each mapper holds no state, so one static instance per order type is shared
 * by every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Server;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;

namespace BelroTo.Mod
{
    internal static class AiOrdersMapper
    {
        /// <summary>
        /// One entry per supported order type. A Type with no entry makes the lookup in Map throw
        /// KeyNotFoundException.
        /// </summary>
        private static Dictionary<EpicAiOrderType, AbstractAiOrderMapper> Mappers =
            new Dictionary<EpicAiOrderType, AbstractAiOrderMapper> {
                { EpicAiOrderType.Craft, new CraftAiOrderMapper() },
                { EpicAiOrderType.Harvest, new HarvestAiOrderMapper() },
                { EpicAiOrderType.MoveToPoint, new MoveToPointOrderMapper() },
                { EpicAiOrderType.Production, new ProductionOrderMapper() },
                { EpicAiOrderType.ContainerInteraction, new ContainerInteractionOrderMapper() },
                { EpicAiOrderType.ConstructionSiteUpdate, new ConstructionSiteUpdateOrderMapper() },
                { EpicAiOrderType.SettlementUpdate, new SettlementUpdateOrderMapper() }
            };

        public static AbstractEpicAiOrder Map(this AbstractOrderDto dto, EpicPlayer player) {
            // The DTO's Type value picks the mapper. If that value doesn't match the DTO's
            // concrete class, the cast in the generic base throws InvalidCastException.
            return Mappers[dto.Type].Map(dto, player);
        }

        /// <summary>
        /// Non-generic base, so mappers for different order types can sit in one dictionary.
        /// </summary>
        private abstract class AbstractAiOrderMapper
        {
            public abstract AbstractEpicAiOrder Map(AbstractOrderDto dto, EpicPlayer player);
        }

        private abstract class AbstractAiOrderMapper<TType, TDto> : AbstractAiOrderMapper
            where TType : AbstractEpicAiOrder
            where TDto : AbstractOrderDto
        {
            protected abstract TType Map(TDto dto, EpicPlayer player);
            public override AbstractEpicAiOrder Map(AbstractOrderDto dto, EpicPlayer player) {
                // Downcasts to the DTO type this mapper expects, then calls the typed overload.
                return Map((TDto)dto, player);
            }
        }

        private class CraftAiOrderMapper: AbstractAiOrderMapper<EpicCraftAiOrder, CraftOrderDto>
        {
            protected override EpicCraftAiOrder Map(CraftOrderDto dto, EpicPlayer player) {
                return new EpicCraftAiOrder() {
                    Action = EpicTypesClasses.Self.CraftingActions[dto.ActionId],
                    Count = dto.Count
                };
            }
        }
        
        private class HarvestAiOrderMapper: AbstractAiOrderMapper<EpicHarvestingAiOrder, HarvestOrderDto>
        {
            protected override EpicHarvestingAiOrder Map(HarvestOrderDto dto, EpicPlayer player) {
                return new EpicHarvestingAiOrder() {
                    Action = EpicTypesClasses.Self.HarvestingActions[dto.ActionId],
                    HarvestingWaypoint = player.Waypoints.First(waypoint => dto.HarvestingWaypointId == waypoint.Id),
                    DestinationWaypoint = player.Waypoints.FirstOrDefault(waypoint => dto.DestinationWaypointId == waypoint.Id),
                    Radius = dto.Radius,
                    Count = dto.Count,
                    HarvestLimit = dto.HarvestLimit
                };
            }
        }
        
        private class MoveToPointOrderMapper: AbstractAiOrderMapper<EpicMoveToPointAiOrder, MoveToPointOrderDto>
        {
            protected override EpicMoveToPointAiOrder Map(MoveToPointOrderDto dto, EpicPlayer player) {
                return new EpicMoveToPointAiOrder() {
                    Waypoints = dto.Waypoints
                                    .Select(i => player.Waypoints.First(waypoint => waypoint.Id == i))
                                    .ToList()
                };
            }
        }
        
        private class ProductionOrderMapper: AbstractAiOrderMapper<EpicProductionAiOrder, ProductionOrderDto>
        {
            protected override EpicProductionAiOrder Map(ProductionOrderDto dto, EpicPlayer player) {
                return new EpicProductionAiOrder() {
                    Action = EpicTypesClasses.Self.CraftingActions[dto.ActionId],
                    ProductionWaypoint = player.Waypoints.First(waypoint => dto.ProductionWaypointId == waypoint.Id),
                    Count = dto.Count
                };
            }
        }
        
        private class ContainerInteractionOrderMapper: AbstractAiOrderMapper<EpicContainerInteractionAiOrder, ContainerInteractionOrderDto>
        {
            protected override EpicContainerInteractionAiOrder Map(ContainerInteractionOrderDto dto, EpicPlayer player) {
                return new EpicContainerInteractionAiOrder() {
                    Items = dto.Items.Select(item => ItemMapper.Map(item)).ToList(),
                    Resources = dto.Resources.Select(res => ResourceMapper.Map(res)).ToList(),
                    ContainerWaypoint = player.Waypoints.First(waypoint => dto.ContainerWaypointId == waypoint.Id),
                    ToContainer = dto.ToContainer
                };
            }
        }
        
        private class ConstructionSiteUpdateOrderMapper: AbstractAiOrderMapper<EpicConstructionSiteUpdateAiOrder, ConstructionSiteUpdateOrderDto>
        {
            protected override EpicConstructionSiteUpdateAiOrder Map(ConstructionSiteUpdateOrderDto dto, EpicPlayer player) {
                return new EpicConstructionSiteUpdateAiOrder() {
                    ConstructionWaypoint = player.Waypoints.First(waypoint => dto.ConstructionWaypointId == waypoint.Id),
                    ContainerWaypoint = player.Waypoints.FirstOrDefault(waypoint => dto.ContainerWaypointId == waypoint.Id)
                };
            }
        }
        
        private class SettlementUpdateOrderMapper: AbstractAiOrderMapper<EpicSettlementUpdateAiOrder, SettlementUpdateOrderDto>
        {
            protected override EpicSettlementUpdateAiOrder Map(SettlementUpdateOrderDto dto, EpicPlayer player) {
                return new EpicSettlementUpdateAiOrder() {
                    Settlement = EpicServerController.Self.Settlements[dto.SettlementId],
                    ContainerWaypoint = player.Waypoints.FirstOrDefault(waypoint => dto.ContainerWaypointId == waypoint.Id)
                };
            }
        }
    }
}
