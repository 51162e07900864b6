/*
 * Base class for AI managers: the constructor subscribes to agent-hit events, tries to load the
 * current map's nav mesh, and registers Update for each battle frame, where it passes the frame
 * time to every bot in Bots. FindPathToTarget falls back to a one-point path straight to the end
 * when the nav mesh is off or the path query throws.
 */
using System;
using System.IO;
using System.Collections.Generic;

using NavMesh = BelroTo.Sdk.Internals.NavMesh;

namespace BelroTo.Mod
{
    internal abstract class AbstractAiManager
    {
        private bool _pathfindingEnabled;

        protected List<AbstractBot> Bots = new List<AbstractBot>();

        private Random _rand = new Random();

        public AbstractAiManager()
        {
            // Hits are routed to the victim's bot through OnAgentHit for as long as this
            // subscription exists.
            BelroTo.Game.AgentHitAgent += OnAgentHit;
            InitPathfinding();

            BattleEvent.BattleFrameStarted(Update, true);
        }


        public void AddBot(AbstractBot bot)
        {
            Bots.Add(bot);
        }

        public bool FindPathToTarget(Sdk.Internals.Vector3 start, Sdk.Internals.Vector3 end, out Sdk.Internals.Vector3[] path)
        {
            if (!_pathfindingEnabled) {
                path = new[] { end };
                return true;
            }

            try {
                return NavHelper.FindPathToTarget(start, end, out path);
            } catch (Exception e) {
                File.AppendAllText("pathfindingExceptions.txt",
                    "Exception occurred while trying to find path from " + start + " to target " + end + ": " + e.ToString());
                path = new[] { end };
                return true;
            }
        }

        protected virtual void CreatePersonalControllerForBot(AbstractBot bot)
        {
            Bots.Add(bot);
        }

        private void InitPathfinding()
        {
            // The nav file name is the current map name plus "-nav.txt", and the loader's boolean
            // result decides whether FindPathToTarget queries the mesh at all.
            _pathfindingEnabled = NavMesh.LoadNavMesh(BelroTo.GetMapPath(Mod.SuperKludge.MapName + "-nav.txt"));
            if (_pathfindingEnabled) {
                Sdk.Internals.Game.Message("[Navmesh] Successfully loaded!", uint.MaxValue);
            } else {
                Sdk.Internals.Game.Message("[Navmesh] Couldn't load nav mesh, pathfinding disabled", uint.MaxValue);
            }
        }

        protected virtual void Update(float time)
        {
            foreach (var bot in Bots) {
                bot.Update(time);
            }
        }

        protected virtual void OnAgentHit(Sdk.Internals.Agent victim, Sdk.Internals.Agent source,
                                          int damage, bool death) {
            // Hits with no victim are ignored, as are hits on agents that have no AbstractBot
            // attached.
            if (victim == null)
                return;
            var bot = victim.GetBot<AbstractBot>();
            if (bot != null)
                bot.OnBotHit(source, damage, death);
        }
    }
}
