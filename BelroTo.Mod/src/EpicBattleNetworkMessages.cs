/*
 * Creating EpicBattleNetworkMessages builds the message objects and publishes ReadyToSpawn through
 * a static property. Battle_Started must therefore run before the client controller can send it.
 * The client sends a bool, and on receipt the sender's AwaitingSpawn is set to that value. The
 * server's company spawning then acts on the flag.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Color = BelroTo.Sdk.Color;

namespace BelroTo.Mod
{
    class EpicBattleNetworkMessages
    {
        EpicBattlePlayerInputNetworkMessages _playerInput;
        EpicBattleStateSyncNetworkMessages _stateSyncNetworkMessages;

        public EpicBattleNetworkMessages()
        {
            _playerInput = new EpicBattlePlayerInputNetworkMessages();
            _stateSyncNetworkMessages = new EpicBattleStateSyncNetworkMessages();
        }
    }

    class EpicBattlePlayerInputNetworkMessages
    {
        public static AbstractNetmsgAction ReadyToSpawn { get; private set; }
        
        public EpicBattlePlayerInputNetworkMessages()
        {
            ReadyToSpawn = new ReadyToSpawnMessage();
        }

        class ReadyToSpawnMessage : AbstractNetmsgAction
        {
            private BoolNetworkElement _ready;

            public ReadyToSpawnMessage()
            {
                // The bool element is bound to this message; its received Value is read in
                // OnMessageReceived.
                _ready = new BoolNetworkElement(this);
            }

            public override string Name => "ReadyToSpawn";
            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                sender.Get<EpicBattlePlayerData>().AwaitingSpawn = _ready.Value;
            }
        }
    }
}
