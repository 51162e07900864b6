/*
 * Names the order kinds an army can receive; the last seven members are aliases that reuse the
 * first five values.
 */
namespace BelroTo.Common
{
    public enum ArmyOrderType
    {
        MoveToPoint,
        GarrisonIn,
        AttackArmy,
        AttackSettlement,
        MergeArmy,
        Attack = AttackArmy,
        AttackArmyOrderDto = AttackArmy,
        Garrison = GarrisonIn,
        GarrisonArmyOrderDto = GarrisonIn,
        Merge = MergeArmy,
        Move = MoveToPoint,
        MoveArmyOrderDto = MoveToPoint,
    }
}
