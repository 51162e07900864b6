/*
 * Distinguishes reinforcement points from victory points in conquest.
 */
namespace BelroTo.Mod.GameModes.ConquestBattle
{
    public enum CapturablePointType
    {
        ReinforcementPoint,
        VictoryPoint
    }
}
