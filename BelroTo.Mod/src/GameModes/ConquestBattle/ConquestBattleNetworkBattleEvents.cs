/*
 * Both messages run only on clients and throw on any other connection. Each writes the shared
 * ConquestBattle.State first and only then calls the client's StatusChecker, so the checker reads
 * the new status and winner. BattleStarted carries no payload; BattleFinished carries a two-bit
 * winner id.
 */
using System;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    /// <summary>
    /// Tells the clients that the battle started, or finished with a winner (team id, 0 for
    /// none); the client state follows and the status checker shows the result.
    /// </summary>
    internal class ConquestBattleNetworkBattleEvents
    {
        private class BattleStartedNetworkAction : AbstractNetmsgAction
        {
            public override string Name => "ConquestBattleStarted";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                {
                    throw new SystemException("Must be client");
                }
                // State and Client must both have been set in Battle_Started on this client; if
                // either is null, this line or the next throws a NullReferenceException.
                BelroTo.ConquestBattle.State.BattleStatus = ConquestBattleStatus.Started;
                BelroTo.ConquestBattle.Client.StatusChecker.ProcessBattleStart();
            }
        }

        private class BattleFinishedNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _winnerTeamId;

            public BattleFinishedNetworkAction()
            {
                _winnerTeamId = new IntNetworkElementBits(this, 2);
            }

            public override string Name => "ConquestBattleFinished";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                {
                    throw new SystemException("Must be client");
                }
                var state = BelroTo.ConquestBattle.State;
                state.BattleStatus = ConquestBattleStatus.Finished;
                // A winner id of 0 becomes null, meaning no winner; 1 or 2 picks that team, e.g.
                // an id of 2 sets WinnerTeam to GetTeam(2).
                state.WinnerTeam = _winnerTeamId.Value == 0 ? null : BelroTo.ConquestBattle.GetTeam(_winnerTeamId.Value);
                BelroTo.ConquestBattle.Client.StatusChecker.ProcessBattleFinish();
            }
        }

        public static AbstractNetmsgAction BattleStarted { get; private set; }
        public static AbstractNetmsgAction BattleFinished { get; private set; }

        /// <summary>
        /// Constructing this class replaces both static actions with fresh instances.
        /// </summary>
        public ConquestBattleNetworkBattleEvents()
        {
            BattleStarted = new BattleStartedNetworkAction();
            BattleFinished = new BattleFinishedNetworkAction();
        }
    }
}
