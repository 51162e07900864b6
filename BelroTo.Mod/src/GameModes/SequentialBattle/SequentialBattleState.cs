/*
 * Tracks the battle phase on the client (not started, started, finished) and the absolute start
 * time. Its three nested actions handle the server's phase messages and update the shared state
 * object. Building a new state replaces the static message handlers so that they point at it. The
 * started and finished handlers also notify the client's status checker, so the client must
 * already exist.
 */
using System;
using BelroTo.Mod.GameModes.SequentialBattle;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.SequentialBattle
{
    internal class SequentialBattleState
    {
        private class BattleNotStartedNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _secondsToStart;
            private readonly SequentialBattleState _state;

            public BattleNotStartedNetworkAction(SequentialBattleState state)
            {
                // 8 bits limits the countdown to 0 to 255 seconds.
                _secondsToStart = new IntNetworkElementBits(this, 8);
                _state = state;
            }

            public override string Name => "BattleNotStarted";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                {
                    throw new SystemException("Must be client");
                }
                _state.BattleStatus = SequentialBattleStatus.NotStarted;
                // Turns the relative countdown into an absolute time. Example: 30 seconds received
                // at Engine.Time 100.7 gives BattleStarts = 130, with the fraction dropped.
                _state.BattleStarts =  _secondsToStart.Value + (int) Engine.Time;
            }
        }

        private class BattleStartedNetworkAction : AbstractNetmsgAction
        {
            private readonly SequentialBattleState _state;

            public BattleStartedNetworkAction(SequentialBattleState state)
            {
                _state = state;
            }

            public override string Name => "BattleStarted";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                {
                    throw new SystemException("Must be client");
                }
                _state.BattleStatus = SequentialBattleStatus.Started;
                BelroTo.SequentialBattle.Client.StatusChecker.BattleStarted();
            }
        }

        private class BattleFinishedNetworkAction : AbstractNetmsgAction
        {
            private readonly SequentialBattleState _state;
            private readonly IntNetworkElementBits _winnerTeamId;

            public BattleFinishedNetworkAction(SequentialBattleState state)
            {
                // 2 bits covers team indices 0 to 3, which are then looked up with GetTeam.
                _winnerTeamId = new IntNetworkElementBits(this, 2);
                _state = state;
            }

            public override string Name => "BattleFinished";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                {
                    throw new SystemException("Must be client");
                }
                _state.BattleStatus = SequentialBattleStatus.Finished;
                var winner = BelroTo.SequentialBattle.GetTeam(_winnerTeamId.Value);
                BelroTo.SequentialBattle.Client.StatusChecker.ProcessBattleFinish(winner);
            }
        }

        public static AbstractNetmsgAction BattleNotStartedMessage { get; private set; }

        public static AbstractNetmsgAction BattleStartedMessage { get; private set; }
        public static AbstractNetmsgAction BattleFinishedMessage { get; private set; }

        /// <summary>
        /// Neither BattleEnds nor WinnerTeam is set by the message handlers in this class.
        /// </summary>
        public long BattleStarts { get; set; }
        public long BattleEnds { get; set; }


        public SequentialBattleStatus BattleStatus { get; set; }
        public SequentialBattleTeam WinnerTeam { get; set; }


        /// <summary>
        /// Each new state rebinds the static messages, so messages go only to the most recently
        /// created state.
        /// </summary>
        public SequentialBattleState()
        {
            BattleFinishedMessage = new BattleFinishedNetworkAction(this);
            BattleStartedMessage = new BattleStartedNetworkAction(this);
            BattleNotStartedMessage = new BattleNotStartedNetworkAction(this);
        }

        public Transform FreeCameraSpawn { get; set; }
    }
}
