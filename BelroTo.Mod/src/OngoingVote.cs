/*
 * Holds the state of one running vote: its id, reason, target Steam id, team, deadline, yes and no
 * tallies, and the players who voted yes.
 */
using BelroTo.Common.Common;
using BelroTo.Sdk.Internals.Network;
using System.Collections.Generic;

namespace BelroTo.Mod
{
  public class OngoingVote
  {
    public List<Player> YesVoters = new List<Player>();

    public int Id { get; set; }

    public double Deadline { get; set; }

    public VotingReason Reason { get; set; }

    public ulong TargetSteamId { get; set; }

    public int Yes { get; set; }

    public int No { get; set; }

    public int TeamID { get; set; }
  }
}
