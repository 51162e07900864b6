using BelroTo.Common.Battlegrounds.Dto;

namespace BelroTo.Mod
{
    /// <summary>
    /// Returns whether the local player counts as signed up for the event.
    /// </summary>
    public delegate bool GetJoinStatusFunction(BattleSchedulerEventDto data);
}
