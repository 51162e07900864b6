/*
 * Handles the InitialState message, which carries a full snapshot of the skirmish state for a
 * newly joined client. Win counts, the round status and the round timing are copied into
 * BelroTo.Skirmish. Client initialization runs only after all of that is set.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    class SkirmishNetworkPlayerInitialization
    {
        public static AbstractNetmsgAction InitialState { get; private set; }

        public SkirmishNetworkPlayerInitialization()
        {
            InitialState = new InitialStateNetworkAction();
        }

        private class InitialStateNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _teamAWin;
            private IntNetworkElementBits _teamBWin;
            private EnumNetworkElement<SkirmishRoundStatus> _status;
            private IntNetworkElementBits _roundStart;
            private IntNetworkElementBits _roundTimeUntilEnd;

            public InitialStateNetworkAction()
            {
                // Win counts are sent in 8 bits each, and the round times in 32 bits each.
                _teamAWin = new IntNetworkElementBits(this, 8);
                _teamBWin = new IntNetworkElementBits(this, 8);
                _status = new EnumNetworkElement<SkirmishRoundStatus>(this);

                _roundStart = new IntNetworkElementBits(this, 32);
                _roundTimeUntilEnd = new IntNetworkElementBits(this, 32);
            }

            public override string Name => "InitialState";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                BelroTo.Skirmish.GetTeam(BelroTo.Skirmish.TEAM_A_ID).WinCount = _teamAWin.Value;
                BelroTo.Skirmish.GetTeam(BelroTo.Skirmish.TEAM_B_ID).WinCount = _teamBWin.Value;
                BelroTo.Skirmish.Status = _status.Value;
                BelroTo.Skirmish.RoundStarted = _roundStart.Value;
                // The remaining time is relative, so it is added to the local clock: 120 remaining
                // at local time 50 gives RoundEnd 170.
                BelroTo.Skirmish.RoundEnd = _roundTimeUntilEnd.Value + World.Time;

                if (BelroTo.Skirmish.Status == SkirmishRoundStatus.PostBattle)
                    BelroTo.Skirmish.BattleEnded = Engine.Time;

                BelroTo.Skirmish.Client.Initialize();
            }
        }
    }
}
