/*
 * Declares the message announcing a team's leader. Each client keeps the id only when it names its
 * own team. The constructor must run to set the static property before sending.
 */
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class ConquestBattleNetworkTeamLeader
    {
        public ConquestBattleNetworkTeamLeader()
        {
            TeamLeaderAssigned = new TeamLeaderAssignedNetworkActon();
        }

        public static AbstractNetmsgAction TeamLeaderAssigned { get; private set; }

        #region NetworkActions

        private class TeamLeaderAssignedNetworkActon : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _teamLeaderId;

            private readonly IntNetworkElementBits _teamId;

            public override string Name
            {
                get { return "TeamLeaderAssignedNetworkActon"; }
            }

            public TeamLeaderAssignedNetworkActon()
            {
                _teamLeaderId = new IntNetworkElementBits(this, 16, 0);
                _teamId = new IntNetworkElementBits(this, 16, 0);
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Handling anywhere but on a client throws, so this message only makes sense sent
                // toward clients.
                if (connection != NetmsgConnection.Client)
                    throw new System.SystemException("Should be Client!");

                // Announcements for the other team are ignored, so the message can go to every
                // client.
                if (BelroTo.ConquestBattle.Client.PlayerTeam.Id != _teamId.Value)
                    return;

                BelroTo.ConquestBattle.Client.PlayerTeam.TeamLeaderId = _teamLeaderId.Value;
            }
        }

        #endregion
    }
}
