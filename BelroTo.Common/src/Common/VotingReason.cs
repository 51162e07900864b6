/*
 * Vote reasons; the upper-case members alias Kick, Ban and Mute with the same values.
 */
namespace BelroTo.Common.Common {
    public enum VotingReason {
        Kick,
        Ban,
        Mute,
        Rebalance,
        BAN = Ban,
        KICK = Kick,
        MUTE = Mute,
    }
}
