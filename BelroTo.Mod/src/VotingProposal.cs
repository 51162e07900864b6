/*
 * Declares a callback that receives a voting reason and a Steam id.
 */
using BelroTo.Common;

namespace BelroTo.Mod
{
    public delegate void VotingProposal(Common.Common.VotingReason reason, long steamId);
}
