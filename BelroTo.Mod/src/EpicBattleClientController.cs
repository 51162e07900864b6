/*
 * Drives the local player's respawn request each battle frame, once InitialStateReceived has
 * marked it initialized. While the player has no live agent, pressing Space sets AwaitingSpawn and
 * sends ReadyToSpawn to the server. This happens only if the player's company still has tickets
 * and no request is pending. The static Instance lets EpicBattleGui read Initialized.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    class EpicBattleClientController
    {
        public static EpicBattleClientController Instance;

        public bool Initialized { get; set; }
        
        public EpicBattleGui Gui { get; private set; }

        EpicBattle Battle => BelroTo.EpicBattle;

        public EpicBattleClientController()
        {
            Instance = this;
            Initialized = false;
            Gui = new EpicBattleGui();
            BattleEvent.BattleFrameStarted(Update);
        }

        void Update(float time)
        {
            if(!Initialized)
                return;

            if (Network.MyPlayer.Agent == null || Network.MyPlayer.Agent.IsDead)
            {
                // Checking AwaitingSpawn first stops repeated Space presses from sending duplicate
                // requests while one is pending.
                if (Network.MyPlayer.Get<EpicBattlePlayerData>().Company != null &&
                    Network.MyPlayer.Get<EpicBattlePlayerData>().Company.Tickets > 0 && !Network.MyPlayer.Get<EpicBattlePlayerData>().AwaitingSpawn &&
                    InputHandler.KeyClicked(KeyCode.Space))
                {
                    Network.MyPlayer.Get<EpicBattlePlayerData>().AwaitingSpawn = true;
                    EpicBattlePlayerInputNetworkMessages.ReadyToSpawn.SendToServer(true);
                }
            }

            // The local flag is cleared as soon as a live agent appears, which re-enables the
            // Space prompt after the next death.
            if (Network.MyPlayer.Get<EpicBattlePlayerData>().AwaitingSpawn && Network.MyPlayer.Agent != null && Network.MyPlayer.Agent.IsAlive)
            {
                Network.MyPlayer.Get<EpicBattlePlayerData>().AwaitingSpawn = false;
            }
        }

        public void InitialStateReceived()
        {
            Initialized = true;
        }

        public void StateChanged(EpicBattleState state)
        {
            BelroTo.EpicBattle.State = state;
        }

        public void OnTicketsUpdated()
        {

        }

        public void OnCompanyChanged()
        {
            
        }
    }
}
