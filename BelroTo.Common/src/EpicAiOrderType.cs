/*
 * Names AI order kinds with eight values, 0 through 7; every later member is an alias reusing one
 * of them.
 */
namespace BelroTo.Common
{
    /// <summary>
    /// Values follow declaration order; append new ones at the end.
    /// </summary>
    public enum EpicAiOrderType
    {
        MoveToPoint,
        Craft,
        Harvesting,
        Production,
        ContainerInteraction,
        ConstructionSiteUpdate,
        SettlementUpdate,
        NonPlayerUseContainer,
        /// <summary>
        /// Aliases share values, so ToString of a shared value may return any of its names.
        /// </summary>
        CONSTRUCTION_SITE_UPDATE = ConstructionSiteUpdate,
        CONTAINER_INTERACTION = ContainerInteraction,
        CRAFT = Craft,
        HARVEST = Harvesting,
        Harvest = Harvesting,
        MOVE_TO_POINT = MoveToPoint,
        PRODUCTION = Production,
        SETTLEMENT_UPDATE = SettlementUpdate,
        UpdateConstructionSite = ConstructionSiteUpdate,
    }
}
