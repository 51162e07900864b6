/*
 * Pairs a voting reason with an integer target id, with no behaviour.
 */
using BelroTo.Common.Common;

namespace BelroTo.Mod
{
  public class VoteProposal
  {
    public VotingReason Reason { get; set; }

    public int TargetId { get; set; }
  }
}
