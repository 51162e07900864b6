using BelroTo.Common.Battlegrounds.Dto;

namespace BelroTo.Mod
{
    /// <summary>
    /// Returns whether the current caller may approve or decline this player.
    /// </summary>
    public delegate bool CanApproveForTeam(BattleSchedulerPlayerDto player);
}
