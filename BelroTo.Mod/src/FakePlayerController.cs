/*
 * Plays the local network player like a bot on every game frame. It keeps the player moving
 * forward and steers and aims the camera at the nearest other valid living agent. It also keeps
 * pushing the combat action toward a readied attack. The abstract base hooks Update into frame
 * start in its constructor, so building any subclass starts this loop.
 */
using System.Linq;

using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod {
    using global::BelroTo.Sdk.Internals;
    
    internal abstract class AbstractFakePlayerController
    {
        public AbstractFakePlayerController() {
            BattleEvent.GameFrameStarted(Update, true);
        }

        protected abstract void Update(float time);
    }

    internal class FakeDeathmatchPlayerController : AbstractFakePlayerController
    {
        protected override void Update(float time) {
            var player = Network.MyPlayer;
            
            // Clears the bits under the 0x3F mask and keeps the other flags, then adds MoveForward
            // on top.
            var currentControls = (AgentControlFlags)(uint)(player.ControlFlags & ~(uint)0x3F); 
            currentControls |= AgentControlFlags.MoveForward;
            player.ControlFlags = (uint)currentControls;

            var agent = Network.MyPlayer.Agent;
            if (agent != null && agent.Valid && agent.IsAlive) {
                // Sorting by descending squared distance and taking the last item picks the
                // nearest agent, or null if none qualifies. For example, squared distances 25 and
                // 4 sort as 25, 4, so the agent at 4 is chosen.
                var closestAgent = World.Agents.Where((other => other != Network.MyPlayer.Agent && other.Valid && other.IsAlive)).OrderByDescending((other => (other.Position.Translation - agent.Position.Translation).LengthSqr())).LastOrDefault();

                if (closestAgent != null) {
                    player.ControlDirection = (closestAgent.Position.Translation - agent.Position.Translation).Normalize();
                    Camera.ViewerPosition = Camera.ViewerPosition.LookAt(closestAgent.Position.Translation); 
                }

                var action = agent.Get<HumanAgentData>().Combat.Action;

                // An idle agent is asked to ready an attack, and a stance switch is answered with
                // Null and -1.
                if (action == CombatAction.Idle)
                {
                    agent.Get<HumanAgentData>().Combat.SetIntendedAction(CombatAction.AttackReady, 90);
                }
                else if (action == CombatAction.StanceSwitch)
                {
                    agent.Get<HumanAgentData>().Combat.SetIntendedAction(CombatAction.Null, -1);
                }
            }
        }
    }
}
