/*
 * A construction site for wall segments that keeps all of the base site's behaviour and adds
 * settlement and segment ids.
 */
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Containers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props
{
    internal class WallConstructionProp : ConstructionSiteProp
    {
        public override PropLogicType Type => PropLogicType.WallConstruction;

        public EpicSettlement Settlement { get; set; }

        public int SegmentId { get; set; }

        /// <summary>
        /// Unlike the base DTO, this one carries SettlementId instead of Progress, so Settlement
        /// must be set; SegmentId is not included.
        /// </summary>
        public override AbstractPropDto MapDto()
        {
            return new WallConstructionPropDto
            {
                ContainedResources = Container.Resources.Select(resource => ResourceMapper.Map(resource)).ToList(),
                Stage = Stage,
                ActionId = BuildingAction.Id,
                SettlementId = Settlement.Id
            };
        }
    }
}
