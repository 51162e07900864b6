/*
 * Watches whether agents are inside a map boundary polygon built from a trail named "mapboundry"
 * or "mapboundary", and kills agents that stay outside too long. The constructor does nothing in
 * the map editor or barracks, or when no such trail exists; otherwise it builds the polygon, hooks
 * CheckAgentOutOfBound onto every battle frame and takes an enumerator over World.Agents. A client
 * checks only its own player's agent each frame. A server checks one agent per frame, cycling
 * through the list. Remove unhooks the frame handler.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Trail;
using Network = BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    public class MapBoundary
    {
        private Polygon _mapArea;
        /// <summary>
        /// Grace period in World.Time units before an agent left outside the boundary is killed.
        /// </summary>
        private const float OutOfBoundsDeath = 10;
        private bool _isGreyed = false;
        /// <summary>
        /// Server-side cursor that advances by one agent per frame so the per-frame cost stays
        /// constant.
        /// </summary>
        private IEnumerator<Agent> _lastAgent;
        public MapBoundary()
        {
            if (BelroTo.Game.Name == "MapEditor" || BelroTo.Game.Name == "Barracks")
                return;
            var boundryTrail = TrailManager.Trails.FirstOrDefault(x => x.Name == "mapboundry" || x.Name == "mapboundary");
            if (boundryTrail == null)
                return;
            _mapArea = new Polygon(boundryTrail.Points.Select(x => x.p).ToArray());
            BattleEvent.BattleFrameStarted(CheckAgentOutOfBound, true);
            _lastAgent = World.Agents.GetEnumerator();
        }

        private void CheckAgentOutOfBound(float time)
        {
            Agent agent;
            if (Network.Network.IsClient)
            {
                agent = Network.Network.MyPlayer.Agent;
            }
            else
            {
                // When the cursor runs out, a fresh enumerator is taken and this frame checks
                // nobody, so a sweep over 5 agents takes 6 frames.
                if (!_lastAgent.MoveNext())
                {
                    _lastAgent = World.Agents.GetEnumerator();
                    return;
                }
                agent = _lastAgent.Current;
                if (!agent.Valid || agent.IsDead || !(agent.UserData is HumanAgentData))
                    return;
            }
            if (agent != null)
            {
                var data = agent.Get<HumanAgentData>();
                float t = data.OutOfMapBoundariesTime;
                // OutOfMapBoundariesTime holds 0 while inside, or the World.Time at which the
                // agent left; a dead or invalid agent counts as inside and clears the timer.
                if (_mapArea.IsPointInPolygon(agent.Position.Translation) || !agent.Valid || agent.IsDead)
                {
                    if (t > 0)
                    {
                        ReturnToNormal();
                        t = 0;
                    }
                }
                else
                {
                    GreyOut();
                    // Example: leaving at time 100 stores 100; the first frame after time 110
                    // resets it to 0 and the server kills the agent. If it is still alive and
                    // outside, the next check starts a new timer.
                    if (t == 0)
                        t = (float)World.Time;
                    else if (World.Time > t + OutOfBoundsDeath)
                    {
                        t = 0;
                        if (Network.Network.IsServer)
                            data.Die(HitAnimations.Instance.GetFallDeathAnimation(agent, 100), true);
                    }
                }
                data.OutOfMapBoundariesTime = t;
            }
            else if (Network.Network.IsClient && _isGreyed)
                ReturnToNormal();
        }

        private void GreyOut()
        {
            if (Sdk.Internals.Game.IsDedicatedServer)
                return;
            // Runs on every outside frame, not just the first; dedicated servers skip it because
            // they have no view.
            World.View.SetColorGrading(new Vector4(0, -1, 0, 0), new Vector4(0, 0, 0, 0), new Vector4(0, 0, 0, 0));
            _isGreyed = true;
        }

        private void ReturnToNormal()
        {
            if (Sdk.Internals.Game.IsDedicatedServer)
                return;
            if(!Sdk.Internals.Game.IsDedicatedServer)
                World.View.SetColorGrading(new Vector4(0,0,0,0), new Vector4(0, 0, 0, 0), new Vector4(0, 0, 0, 0));
            _isGreyed = false;
        }

        /// <summary>
        /// Pass false to unregister the handler that the constructor registered with true.
        /// </summary>
        public void Remove()
        {
            BattleEvent.BattleFrameStarted(CheckAgentOutOfBound, false);
        }
    }
}
