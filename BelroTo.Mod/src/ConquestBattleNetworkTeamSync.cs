/*
 * Declares three messages that update team state on a client: troop totals for both teams, victory
 * points for both teams, and a player joining a team along with kill and death counts. Each
 * handler reads its elements and passes them straight to ConquestBattle.Client. The constructor
 * fills the static properties and must run before any of them is sent.
 */
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class ConquestBattleNetworkTeamSync
    {
        public ConquestBattleNetworkTeamSync()
        {
            PlayerJoinTeamMessage = new JoinTeamNetworkAction();
            SynchronizeTroopsCount = new SynchronizeTroopsCountNetworkAction();
            SynchronizeVictoryPointsCount = new SynchronizeVictoryPointsCountNetworkAction();
        }

        public static AbstractNetmsgAction SynchronizeTroopsCount { get; private set; }

        public static AbstractNetmsgAction PlayerJoinTeamMessage { get; private set; }

        public static AbstractNetmsgAction SynchronizeVictoryPointsCount { get; private set; }

        #region NetworkActions

        private class SynchronizeVictoryPointsCountNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _team1points;

            private readonly IntNetworkElementBits _team2points;

            public SynchronizeVictoryPointsCountNetworkAction()
            {
                _team1points = new IntNetworkElementBits(this, 14, 0);
                _team2points = new IntNetworkElementBits(this, 14, 0);
            }

            public override string Name
            {
                get { return "SynchronizeVictoryPointsCountNetworkAction"; }
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Team 1's value comes first and team 2's second, matching the team ids in
                // Game.Teams.
                BelroTo.ConquestBattle.Client.SynchronizeVictoryPointsCount(_team1points.Value,
                    _team2points.Value);
            }
        }

        private class SynchronizeTroopsCountNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _team1troops;

            private readonly IntNetworkElementBits _team2troops;

            public SynchronizeTroopsCountNetworkAction()
            {
                _team1troops = new IntNetworkElementBits(this, 14, 0);
                _team2troops = new IntNetworkElementBits(this, 14, 0);
            }

            public override string Name
            {
                get { return "SynchronizeTroopsCount"; }
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Carries both teams' totals at once, so one message refreshes both sides.
                BelroTo.ConquestBattle.Client.SynchronizeTroopsCount(_team1troops.Value, _team2troops.Value);
            }
        }

        private class JoinTeamNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _dataId;

            private readonly IntNetworkElementBits _deaths;

            private readonly IntNetworkElementBits _kills;

            private readonly IntNetworkElementBits _playerId;

            private readonly IntNetworkElementBits _teamId;

            public JoinTeamNetworkAction()
            {
                // Two bits cover the team ids 0, 1 and 2 used in Game.Teams.
                _teamId = new IntNetworkElementBits(this, 2, 0);
                _playerId = new IntNetworkElementBits(this, 14, 0);
                // The data id gets the full 32 bits, like the player data ids sent in the welcome
                // message.
                _dataId = new IntNetworkElementBits(this, 32, 0);
                _kills = new IntNetworkElementBits(this, 14, -1000);
                _deaths = new IntNetworkElementBits(this, 14, 0);
            }

            public override string Name
            {
                get { return "JoinTeamConquest"; }
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // The assignment comes before the statistics, which are looked up by the same data
                // id.
                BelroTo.ConquestBattle.Client.AssignPlayerToTeam(_playerId.Value, _teamId.Value, _dataId.Value);
                BelroTo.ConquestBattle.Client.SetPlayerStatistics(_dataId.Value, _kills.Value, _deaths.Value);
            }
        }

        #endregion
    }
}
