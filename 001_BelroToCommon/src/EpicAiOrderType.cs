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
        SettlementUpdate
    }
}
