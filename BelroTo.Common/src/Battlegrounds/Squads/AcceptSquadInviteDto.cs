/*
 * Holds a squad, a leave-current-server flag and a failure-reason string as public fields.
 */
namespace BelroTo.Common.Battlegrounds.Squads
{
    public class AcceptSquadInviteDto
    {
        public SquadDto Squad;
        public bool LeaveCurrentServer;
        public string ReasonAcceptingFailed;
    }
}
