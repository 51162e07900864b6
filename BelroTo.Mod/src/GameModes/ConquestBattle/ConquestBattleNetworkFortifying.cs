/*
 * The request is acted on only when it arrives over the server connection; on any other connection
 * it is ignored without error. One controller, made when this class is built, answers every
 * request handled by the action.
 */
using BelroTo.Mod.GameModes.ConquestBattle;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    /// <summary>
    /// A client asks the server to send a fortifying wagon of its team to a reinforcement point
    /// (point id); the server's ConquestFortifyingSystemController decides and sends it.
    /// </summary>
    internal class ConquestBattleNetworkFortifying
    {
        private class SendWagonRequestNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _pointId;
            private readonly ConquestFortifyingSystemController _controller;

            public SendWagonRequestNetworkAction(ConquestFortifyingSystemController controller)
            {
                _controller = controller;
                _pointId = new IntNetworkElementBits(this, 32);
            }

            public override string Name => "ConquestSendWagonRequest";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Server)
                {
                    return;
                }
                // The team comes from the sender's PlayerData; a sender without player data, or
                // without a team, is ignored.
                var team = sender.Get<PlayerData>()?.Team;
                if (team == null || !_controller.CanSendWagon(team.Id))
                {
                    return;
                }
                // CanSendWagon is asked first, by team id; the point id is handed to the
                // controller exactly as received.
                _controller.SendWagon(team.Id, _pointId.Value);
            }
        }

        public static AbstractNetmsgAction SendWagonRequest { get; private set; }

        public ConquestBattleNetworkFortifying()
        {
            SendWagonRequest = new SendWagonRequestNetworkAction(new ConquestFortifyingSystemController());
        }
    }
}
