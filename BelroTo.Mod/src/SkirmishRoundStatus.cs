/*
 * Lists skirmish round phases 0 to 4; Waiting and WaitingForNextRound both equal WaitingForRound,
 * 3.
 */
namespace BelroTo.Mod
{
    internal enum SkirmishRoundStatus
    {
        PreBattle,
        Preparing,
        Started,
        WaitingForRound,
        PostBattle,

        // Other spellings callers use
        Waiting = WaitingForRound,
        WaitingForNextRound = WaitingForRound
    }
}
