/*
 * Map picks a case by the record's runtime type and wraps the given grid object in the matching
 * prop. Stored items and resources go through Items and Resources, and both kinds of construction
 * site go through FillSite. Settlement and owner ids are looked up in the server's loaded tables
 * and become null when not found. A record of any other type yields null.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Containers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Server;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;

namespace BelroTo.Mod
{
    /// <summary>
    /// Rebuilds a prop's logic from the record the server loads (the reverse of each prop's
    /// MapDto). Settlements and players must be loaded first: bases and wall sites look them up.
    /// </summary>
    internal static class PropDtoMapper
    {
        public static EpicProp Map(this AbstractPropDto dto, PropGridCellObject obj)
        {
            // WallConstructionPropDto is also a ConstructionSitePropDto, since it is passed to
            // FillSite, so its case must stay above the site case or walls would load as plain
            // sites.
            switch (dto)
            {
                case WallConstructionPropDto wall:
                {
                    // Settlement is set here because FillSite fills only the fields every site
                    // shares, and it returns this same object.
                    var prop = new WallConstructionProp { Settlement = FindSettlement(wall.SettlementId) };
                    return FillSite(prop, wall, obj);
                }
                case ConstructionSitePropDto site:
                    return FillSite(new ConstructionSiteProp(), site, obj);
                case HomePropDto home:
                    return new HomeProp(obj, Items(home.ContainedItems), Resources(home.ContainedResources));
                case ContainerPropDto container:
                    return new EpicContainerProp(obj, Items(container.ContainedItems), Resources(container.ContainedResources));
                case SettlementBaseDto settlementBase:
                {
                    // An unknown player id leaves owner null, so the base loads without an owner.
                    BelroTo.EpicMode.Server.Players.TryGetValue(settlementBase.PlayerId, out var owner);
                    return new SettlementBaseProp(obj, obj.PropType.HasGroup(GroupType.GroupHome))
                    {
                        Owner = owner,
                        Settlement = FindSettlement(settlementBase.SettlementId)
                    };
                }
                case ItemPropDto item:
                    return new ItemProp(obj, item.Item.Map());
                case GravePropDto _:
                    return new GraveProp { PropObject = obj };
                default:
                    return null;
            }
        }

        /// <summary>
        /// A loaded site has no running construction process, so it starts in container mode.
        /// </summary>
        private static ConstructionSiteProp FillSite(ConstructionSiteProp prop, ConstructionSitePropDto dto, PropGridCellObject obj)
        {
            prop.PropObject = obj;
            prop.BuildingAction = EpicTypesClasses.TypeById<BuildingAction>(dto.ActionId);
            prop.Stage = dto.Stage;
            prop.ConstructionProgress = dto.Progress;
            prop.Status = ConstructionSitePropStatus.ContainerMode;
            prop.Container = new EpicConstructionPropContainer(Resources(dto.ContainedResources));
            // The container is built first and then pointed back at its prop, so the site and its
            // container refer to each other.
            prop.Container.Prop = prop;
            return prop;
        }

        /// <summary>
        /// -1 (and any unknown id) gives no settlement.
        /// </summary>
        private static EpicSettlement FindSettlement(long id) =>
            EpicServerController.Self.Settlements.TryGetValue(id, out var settlement) ? settlement : null;

        /// <summary>
        /// Select throws on a null list, so a stored record needs an empty list rather than none.
        /// </summary>
        private static List<EpicItem> Items(List<EpicItemDto> dtos) =>
            dtos.Select(dto => dto.Map()).ToList();

        private static List<EpicResource> Resources(List<EpicResourceDto> dtos) =>
            dtos.Select(dto => dto.Map()).ToList();
    }
}
