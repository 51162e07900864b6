/*
 * Defines the messages that drive the sequential battle timers on clients: reset, preparation
 * countdown, both team times, freeze, and a time divider. The constructor creates one action of
 * each kind and publishes it through static properties. Those properties stay null until
 * construction and are replaced if it runs again. Each action binds its value elements to itself
 * when built. On receipt, it throws on any connection other than Client, then passes the element
 * values to the client's Timers.
 */
using System;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.SequentialBattle.NetworkInteraction
{
    class SequentialBattleNetworkTimers
    {
        public SequentialBattleNetworkTimers()
        {
            ResetTimers = new ResetTimersNetworkAction();
            SetPreparationTimer = new SetPreparationTimerNetworkAction();
            SetTeamTimers = new SetTeamTimersNetworkAction();
            FreezeTeamTimers = new FreezeTeamTimersNetworkAction();
            SetTimeDivider = new SetTimeDividerNetworkAction();
        }

        /// <summary>
        /// The static setters are private, so this constructor is the only place that assigns them.
        /// </summary>
        public static AbstractNetmsgAction ResetTimers { get; private set; }
        public static AbstractNetmsgAction SetPreparationTimer { get; private set; }

        public static AbstractNetmsgAction SetTeamTimers { get; private set; }
        public static AbstractNetmsgAction FreezeTeamTimers { get; private set; }
        public static AbstractNetmsgAction SetTimeDivider { get; private set; }

        #region Actions
        class SetTimeDividerNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _divider;

            public SetTimeDividerNetworkAction()
            {
                // The this argument binds the element to this action; its Value is read when a
                // message arrives.
                _divider = new IntNetworkElementBits(this, 16);
            }

            public override string Name { get { return "SetTimeDividerNetworkAction"; } }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // The throw stops the handler on any non-client connection before the timers are
                // touched.
                if(connection != NetmsgConnection.Client)
                    throw new SystemException("Must be Client!");

                BelroTo.SequentialBattle.Client.Timers.SetTimeDivider(_divider.Value);
            }
        }
        class FreezeTeamTimersNetworkAction : AbstractNetmsgAction
        {
            public override string Name { get { return "FreezeTeamTimersNetworkAction"; } }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if(connection != NetmsgConnection.Client)
                    throw new SystemException("Must be Client!");

                // This message has no value elements; receiving it is the whole signal.
                BelroTo.SequentialBattle.Client.Timers.FreezeTeamTimers();
            }
        }

        class SetTeamTimersNetworkAction : AbstractNetmsgAction
        {
            private readonly BoolNetworkElement _team1leading;
            private readonly IntNetworkElementBits _team1Time;
            private readonly IntNetworkElementBits _team2Time;

            public SetTeamTimersNetworkAction()
            {
                // Elements are created as team 1 time, team 2 time and then the leading flag.
                _team1Time = new IntNetworkElementBits(this, 16);
                _team2Time = new IntNetworkElementBits(this, 16);
                _team1leading = new BoolNetworkElement(this);
            }

            public override string Name { get { return "SetTeamTimersNetworkAction"; } }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if(connection != NetmsgConnection.Client)
                    throw new SystemException("Must be Client!");

                // Values go to SetTeamTimers in the same order the elements were created, with the
                // flag last.
                BelroTo.SequentialBattle.Client.Timers.SetTeamTimers(_team1Time.Value, _team2Time.Value,
                    _team1leading.Value);

            }
        }

        class SetPreparationTimerNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _time;

            public SetPreparationTimerNetworkAction()
            {
                _time = new IntNetworkElementBits(this, 16);
            }

            public override string Name { get { return "SetPreparationTimerNetworkAction"; } }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if(connection != NetmsgConnection.Client)
                    throw new SystemException("Must be Client!");

                // The received time goes unchanged to the client's preparation timer.
                BelroTo.SequentialBattle.Client.Timers.SetPreparationTimer(_time.Value);
            }
        }

        class ResetTimersNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _team1HoldFlag;
            private readonly IntNetworkElementBits _team2HoldFlag;
            private readonly IntNetworkElementBits _preparationPhase;

            public ResetTimersNetworkAction()
            {
                // Created as preparation time, team 1 time, then team 2 time, which matches the
                // argument order of Reset below.
                _preparationPhase = new IntNetworkElementBits(this, 16);
                _team1HoldFlag = new IntNetworkElementBits(this, 16);
                _team2HoldFlag = new IntNetworkElementBits(this, 16);
            }

            public override string Name { get { return "ResetTimersNetworkAction"; } }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if(connection != NetmsgConnection.Client)
                    throw new SystemException("Must be Client!");

                // A single message sets all three timer values at once through Reset.
                BelroTo.SequentialBattle.Client.Timers.Reset(_preparationPhase.Value, _team1HoldFlag.Value,
                    _team2HoldFlag.Value);
            }
        }
        #endregion 
    }
}
