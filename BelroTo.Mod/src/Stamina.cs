/*
 * Runs stamina updates every battle frame and carries stamina values from server to client. The
 * constructor registers UpdateAgents with BattleFrameStarted and creates the SendStaminaLoss
 * action. Where the code is not a client, every agent in the world is updated; a client advances
 * only its own agent. Values sent by AgentStamina.SendToPlayer arrive in OnMessageReceived and
 * overwrite the local ones through Override.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod;

public class Stamina
{
    public AbstractNetmsgAction SendStaminaLossMessage;

    private class SendStaminaLossNetworkAction : AbstractNetmsgAction
    {
        private readonly FloatNetworkElement _stamina;
        private readonly FloatNetworkElement _balance;
        private readonly FloatNetworkElement _longStamina;

        public SendStaminaLossNetworkAction()
        {
            _balance = new FloatNetworkElement(this, float.MinValue, float.MaxValue, 0.00001f);
            _stamina = new FloatNetworkElement(this, float.MinValue, float.MaxValue, 0.00001f);
            _longStamina = new FloatNetworkElement(this, float.MinValue, float.MaxValue, 0.00001f);
        }

        public override string Name => "SendStaminaLoss";

        public override void OnMessageReceived(Player sender, NetmsgConnection connection)
        {
            // Only server-to-client messages are applied, and always to the local player's agent,
            // not to the sender; they are ignored when that agent or its stamina is missing.
            if (connection == NetmsgConnection.ServerToClient && Network.MyPlayer.Agent != null && Network.MyPlayer.Agent.Get<HumanAgentData>().Stamina != null)
                Network.MyPlayer.Agent.Get<HumanAgentData>().Stamina.Override(_balance.Value, _stamina.Value, _longStamina.Value);
        }
    }

    public Stamina()
    {
        BattleEvent.BattleFrameStarted(UpdateAgents, true);
        SendStaminaLossMessage = new SendStaminaLossNetworkAction();
    }

    private void UpdateAgents(float time)
    {
        if (!Network.IsClient)
        {
            foreach (var agent in World.Agents)
            {
                // Errors are caught per agent, so one failing agent is logged and the remaining
                // agents are still updated in the same frame.
                try
                {
                    agent.Get<HumanAgentData>().Stamina.UpdateStamina(time);
                }
                catch (System.Exception e)
                {
                    Engine.Log(LogType.Error, "Error while upating stamina: " + e);
                }
            }
        }
        else
        {
            if (Network.MyPlayer.Agent != null && Network.MyPlayer.Agent.Get<HumanAgentData>().Stamina != null)
                Network.MyPlayer.Agent.Get<HumanAgentData>().Stamina.UpdateStamina(time);
        }
    }
}
