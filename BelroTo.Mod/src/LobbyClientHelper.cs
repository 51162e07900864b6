/*
 * Picks which nearby agent and interactable prop the local player is facing, testing one candidate
 * per call so the cost is spread over frames. Each call first drops current targets that have
 * become invalid, dead, too far away or outside the view cone. It then samples the next agent or
 * prop by a round-robin index and takes it if it qualifies and beats the current target. Agents
 * occupy the first index range and props the rest.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod
{
    public class LobbyClientHelper
    {
        /// <summary>
        /// Cone limit on 1 minus the dot of the facing and the normalized direction: this is 0
        /// straight ahead and 1 at 90 degrees, so a target qualifies only while the dot is at least
        /// 0.75.
        /// </summary>
        const float MAX_DOT = 0.25f;
        const float MAX_DISTANCE = 5f;

        /// <summary>
        /// Round-robin position over agents, then props; with 3 agents and 2 props, indices 0-2
        /// sample agents, 3-4 sample props, and 5 wraps to 0.
        /// </summary>
        int sampleIndex;

        public Agent CurrentTargetAgent;
        public Prop CurrentTargetProp;
        public List<Prop> InteractableProps;

        public void UpdateSampledTarget()
        {
            // Wrapping before use also covers lists that shrank since the last call.
            if (sampleIndex >= World.Agents.Count() + InteractableProps.Count()) 
            { 
                sampleIndex = 0; 
            }

            CheckCurrentTargets();

            if (sampleIndex < World.Agents.Count())
                UpdateSampledAgent();
            else
                UpdateSampledObject();

            sampleIndex++;
        }

        private void CheckCurrentTargets()
        {
            var myPos = Network.MyPlayer.Agent;
            if (CurrentTargetProp != null && CurrentTargetProp.Valid)
            {
                var CurrentTargetPosition = CurrentTargetProp.Position.Translation - myPos.Position.Translation;

                var dp = myPos.Position.Forward.Dot(CurrentTargetPosition.Normalize());
                // Distance and cone are rechecked on every call, so a target is dropped as soon as
                // the player walks away or turns.
                if (CurrentTargetPosition.Length() > MAX_DISTANCE || 1f - dp > MAX_DOT)
                    CurrentTargetProp = null;
            }
            else
            {
                CurrentTargetProp = null;
            }

            if (CurrentTargetAgent != null && CurrentTargetAgent.Id != -1 && CurrentTargetAgent.IsAlive)
            {
                var CurrentTargetPosition = CurrentTargetAgent.Position.Translation - myPos.Position.Translation;

                var dp = myPos.Position.Forward.Dot(CurrentTargetPosition.Normalize());
                if (CurrentTargetPosition.Length() > MAX_DISTANCE || 1f - dp > MAX_DOT)
                    CurrentTargetAgent = null;
            }
            else
            {
                CurrentTargetAgent = null;
            }
        }

        private void UpdateSampledObject()
        {
            var myPos = Network.MyPlayer.Agent;
            var prop = InteractableProps[sampleIndex - World.Agents.Count()];
            var d = prop.Position.Translation - myPos.Position.Translation;
            var dp = myPos.Position.Forward.Dot(d.Normalize());
            if (prop.Id != -1 && prop.Valid && d.Length() < MAX_DISTANCE && 1f - dp <= MAX_DOT &&
                IsBetterTarget(prop.Entity))
            {
                CurrentTargetProp = prop;
            }
        }

        private void UpdateSampledAgent()
        {
            var myPos = Network.MyPlayer.Agent;
            var agent = World.Agents.ElementAt(sampleIndex);
            // The local agent is never sampled as its own target.
            if (agent != myPos)
            {
                var d = agent.Position.Translation - myPos.Position.Translation;
                var dp = myPos.Position.Forward.Dot(d.Normalize());
                if (agent.Id != -1 && agent.IsAlive && d.Length() < MAX_DISTANCE && 
                    1f - dp <= MAX_DOT && IsBetterTarget(agent.Entity))
                {
                    CurrentTargetAgent = agent;
                }
            }
        }

        /// <summary>
        /// A candidate is compared with the current prop if one is set, otherwise with the current
        /// agent, so an agent can be measured against a prop. It wins only when it is both better
        /// aligned and closer; being only one of these keeps the old target.
        /// </summary>
        private bool IsBetterTarget(Entity e)
        {
            var myPos = Network.MyPlayer.Agent;

            bool better = false;
            Entity current = null;

            if (CurrentTargetProp != null)
            {
                current = CurrentTargetProp.Entity;
            }
            else if (CurrentTargetAgent != null)
            {
                current = CurrentTargetAgent.Entity;
            }
            else
            {
                //no current target, so this is the best
                return true;
            }

            var newTargetPosition = e.Position.Translation - myPos.Position.Translation;
            var newDp = myPos.Position.Forward.Dot(newTargetPosition.Normalize());

            var currentTargetPosition = current.Position.Translation - myPos.Position.Translation;
            var oldDp = myPos.Position.Forward.Dot(currentTargetPosition.Normalize());

            if (1f - oldDp > 1f - newDp && currentTargetPosition.Length() > newTargetPosition.Length())
            {
                better = true;
            }

            return better;
        }
    }
}
