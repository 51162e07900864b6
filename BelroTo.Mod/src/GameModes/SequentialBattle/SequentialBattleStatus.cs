/*
 * Tracks whether a sequential battle has started or finished.
 */
namespace BelroTo.Mod.GameModes.SequentialBattle
{
    internal enum SequentialBattleStatus
    {
        NotStarted = 0,
        Started = 1,
        Finished = 2
    }
}
