namespace BelroTo.Common
{
    /// <summary>
    /// Orders an army can take; the numeric values follow declaration order.
    /// </summary>
    public enum ArmyOrderType
    {
        MoveToPoint,
        GarrisonIn,
        AttackArmy,
        AttackSettlement,
        MergeArmy,
    }
}
