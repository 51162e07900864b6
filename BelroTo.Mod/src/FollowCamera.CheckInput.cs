using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal partial class FollowCamera
    {
        /// <summary>
        /// Runs every battle frame while the local player has no living agent: the camera follows
        /// one of SpectatableAgents, the left mouse button switches to the next and the right one
        /// to the previous. With a living agent the label is hidden and nothing is followed.
        /// </summary>
        private void CheckInput(float time)
        {
            if (Supress)
                return;

            var myAgent = Network.MyPlayer?.Agent;
            if (myAgent != null && myAgent.Valid && myAgent.IsAlive)
            {
                if (_followingAgentName.Visible)
                {
                    _followingAgentName.Visible = false;
                    BelroTo.Game.LogicCamera.ObserveredAgent = null;
                }
                return;
            }

            var agents = SpectatableAgents(World.Agents.Where(agent => agent.Valid && agent.IsAlive).ToList());
            if (agents.Count == 0)
                return;

            var step = InputHandler.KeyClicked(KeyCode.MouseLeft) ? 1 : InputHandler.KeyClicked(KeyCode.MouseRight) ? -1 : 0;
            var followed = BelroTo.Game.LogicCamera.ObserveredAgent;
            if (step == 0 && followed != null && agents.Contains(followed))
                return;

            _followingAgentNumber = ((_followingAgentNumber + step) % agents.Count + agents.Count) % agents.Count;
            SetAgentToFollow(agents[_followingAgentNumber]);
        }
    }
}
