/*
 * Pairs a voting reason with a target Steam id, with no behaviour.
 */
using BelroTo.Common.Common;

namespace BelroTo.Mod
{
  public class ServerVoteProposal
  {
    public VotingReason Reason { get; set; }

    public ulong TargetSteamId { get; set; }
  }
}
