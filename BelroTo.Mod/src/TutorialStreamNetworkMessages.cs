/*
 * Defines two network actions that each carry a 32-bit agent id and act only when received on the
 * server connection. One kills the agent with a fall death animation, and the other tells the
 * agent's combat system to take a weapon switch. Building the class creates both and publishes
 * them through static properties. Until an instance is built, KillAgent and SwitchWeapon are null.
 */
using System;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    /// <summary>
    /// Requests the tutorial client sends to its server: kill an agent (to reset a lesson) and
    /// switch an agent's weapon (the opponent bot's).
    /// </summary>
    public class TutorialStreamNetworkMessages
    {
        public TutorialStreamNetworkMessages()
        {
            KillAgent = new KillAgentNetworkAction();
            SwitchWeapon = new SwitchWeaponNetworkAction();
        }

        /// <summary>
        /// Each construction reassigns these, so they hold the actions made by the latest instance.
        /// </summary>
        public static AbstractNetmsgAction KillAgent { get; private set; }
        public static AbstractNetmsgAction SwitchWeapon { get; private set; }

        private class KillAgentNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _agentId;

            public override string Name => "TutorialKillAgentNetworkAction";

            public KillAgentNetworkAction()
            {
                // Binds the id element to this action with a width of 32 bits, so any int agent id
                // fits.
                _agentId = new IntNetworkElementBits(this, 32);
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // A message that arrives on any other connection throws instead of acting.
                if (connection != NetmsgConnection.Server)
                {
                    throw new Exception("Server-only method");
                }
                Agent agent = World.GetAgentById(_agentId.Value);
                // Unknown ids and agents that are already dead are ignored, so a repeated kill
                // request does nothing.
                if (agent != null && agent.IsAlive)
                {
                    agent.Get<HumanAgentData>().Die(HitAnimations.Instance.GetFallDeathAnimation(agent, 100));
                }
            }
        }

        private class SwitchWeaponNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _agentId;

            public override string Name => "TutorialSwitchWeaponNetworkAction";

            public SwitchWeaponNetworkAction()
            {
                _agentId = new IntNetworkElementBits(this, 32);
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Server)
                {
                    throw new Exception("Server-only method");
                }
                Agent agent = World.GetAgentById(_agentId.Value);
                if (agent != null && agent.IsAlive)
                {
                    // Runs after the same id and liveness check as the kill action, and passes
                    // true to the combat system.
                    agent.Get<HumanAgentData>().Combat.ReceivedWeaponSwitchMessage(true);
                }
            }
        }
    }
}
