/*
 * Declares the two messages that bring a newly joined client into the battle. The welcome carries
 * team names, troop totals, a camera position, the player's data id and a battle end value. The
 * other message says that initial sync is done. The constructor creates both actions and stores
 * them in static properties, so it must run before either is sent, and running it again replaces
 * them.
 */
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class ConquestBattleNetworkPlayerInitialization
    {
        public ConquestBattleNetworkPlayerInitialization()
        {
            SynchronizingFinishedMessage = new SynchronizingFinishedNetworkAction();
            WelcomeMessage = new WelcomeMessageNetworkAction();
        }

        public static AbstractNetmsgAction WelcomeMessage { get; private set; }

        public static AbstractNetmsgAction SynchronizingFinishedMessage { get; private set; }

        #region NetworkActions

        private class WelcomeMessageNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _battleEnds;

            private readonly TransformNetworkElement _battlePos;

            private readonly IntNetworkElementBits _dataId;

            private readonly StringNetworkElement _team1Name;

            private readonly IntNetworkElementBits _team1Troops;

            private readonly StringNetworkElement _team2Name;

            private readonly IntNetworkElementBits _team2Troops;

            public WelcomeMessageNetworkAction()
            {
                _team1Name = new StringNetworkElement(this);
                _team2Name = new StringNetworkElement(this);
                _team1Troops = new IntNetworkElementBits(this, 14, 0);
                _team2Troops = new IntNetworkElementBits(this, 14, 0);
                _battleEnds = new IntNetworkElementBits(this, 32, 0);
                _dataId = new IntNetworkElementBits(this, 32, 0);
                _battlePos = new TransformNetworkElement(this);
            }

            public override string Name
            {
                get { return "WelcomeMessage"; }
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // The client takes its player data id from the server, so its local data and the
                // server's refer to the same player.
                Network.MyPlayer.GetOrCreate<ConquestBattlePlayerData>().Id = _dataId.Value;
                ConquestBattleTeam blueTeam = BelroTo.ConquestBattle.GetTeam(1);
                ConquestBattleTeam redTeam = BelroTo.ConquestBattle.GetTeam(2);
                blueTeam.Name = _team1Name.Value;
                redTeam.Name = _team2Name.Value;
                blueTeam.Troops = _team1Troops.Value;
                redTeam.Troops = _team2Troops.Value;
                // Unit lists start empty here. Unit types arrive separately through the UnitAdded
                // message.
                blueTeam.ConquestUnits = new System.Collections.Generic.List<ConquestBattleUnit>();
                redTeam.ConquestUnits = new System.Collections.Generic.List<ConquestBattleUnit>();
                // The camera is placed at the transmitted position with both angle arguments 0.
                BelroTo.Game.LogicCamera.SetCameraPos(_battlePos.Value, 0, 0);
                BelroTo.ConquestBattle.Client.Players.Add(Network.MyPlayer.Get<ConquestBattlePlayerData>());
                // The received value is added to this client's Engine.Time with its fraction
                // dropped, so it acts as time left. An engine time of 12.7 and a value of 1200
                // give 1212.
                BelroTo.ConquestBattle.State.BattleEnds = (int) Sdk.Internals.Engine.Time + _battleEnds.Value;
            }
        }

        private class SynchronizingFinishedNetworkAction : AbstractNetmsgAction
        {
            public override string Name
            {
                get { return "SynchronizingFinished"; }
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Marks the end of the initial burst of state messages for this client.
                BelroTo.ConquestBattle.Client.InitialSyncFinished();
            }
        }

        #endregion
    }
}
