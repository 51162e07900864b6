/*
 * Tracks one circular capture zone on the server and moves its capture score according to who
 * stands inside it. The manager calls Update every battle frame. Update refreshes PlayersInArea
 * from the world's character agents, raises enter and leave events, then shifts PointsCaptured by
 * the balance of attackers against owners. Progress and result messages go to the clients of
 * players in the zone, split into owner and attacker groups by comparing each player's team with
 * Team. When the score reaches PointsRequired, the point raises PointCaptured and queues itself
 * for removal, and the manager drops it after the current frame.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    #pragma warning disable 67
    internal class CapturablePoint
    {
        /// <summary>
        /// Shared id counter. Each constructor pre-increments it, so the first point gets 101 and
        /// ids stay distinct as long as the counter is not reset.
        /// </summary>
        public static int MaxId = 100;

        /// <summary>
        /// Truncated World.Time of the last Update that passed the guard. Update compares against
        /// it, so the zone logic runs at most once per whole unit of World.Time even when it is
        /// called every frame.
        /// </summary>
        protected int _lastUpdated;
        /// <summary>
        /// Update subtracts this from PointsCaptured on each update that has no attackers, before
        /// it subtracts the owner count.
        /// </summary>
        protected const float timeForAssist = 10;
        /// <summary>
        /// Gates only the progress and hide messages. Result messages in Update are sent whatever
        /// this flag holds.
        /// </summary>
        protected bool _standardProgressDisplay = true;
        /// <summary>
        /// Set when the first attacker appears and cleared when none remain, so CapturingStart and
        /// CapturingCancel fire once per attack rather than once per update.
        /// </summary>
        public bool CapturingInProcess;
        /// <summary>
        /// Zone membership, maintained by Update. Every client filter in the sends below tests
        /// players against this list.
        /// </summary>
        public List<PlayerData> PlayersInArea = new List<PlayerData>();
        public Dictionary<PlayerData, float> PlayersWhoAssisted = new Dictionary<PlayerData, float>();
        public CapturablePoint()
        {
            Id = ++MaxId;
        }

        public int Id { get; set; }
        public Team Team { get; set; }
        public Vector3 Position { get; set; }
        public float Radius { get; set; }
        public int PointsRequired { get; set; }
        public float PointsCaptured { get; set; }

        public bool StandardProgressDisplay
        {
            get => _standardProgressDisplay;
            set => _standardProgressDisplay = value;
        }
        public event VoidEventHandler PointCaptured;
        public event EventHandler<int> CapturingStart;
        public event VoidEventHandler CapturingCancel;
        public event PlayerDataEventHandler PlayerEnterArea;
        public event PlayerDataEventHandler PlayerLeaveArea;

        public virtual void Update(float time)
        {
            if (_lastUpdated == (int)World.Time)
                return;

            _lastUpdated = (int)World.Time;
            // Only agents whose HumanAgentData reports a character agent are considered, so other
            // agents never join the list.
            foreach (Agent agent in World.Agents
                .Where(agent => agent.Get<HumanAgentData>().IsCharacterAgent())
            )
            {
                // An agent joins only when it is inside, alive and not yet listed. The Contains
                // check keeps one entry per PlayerData even though this test repeats on every
                // accepted update.
                if (IsInArea(agent) && agent.IsAlive && !PlayersInArea.Contains(agent.GetPlayerData<PlayerData>()))
                {
                    PlayerData playerData = agent.GetPlayerData<PlayerData>();
                    PlayersInArea.Add(playerData);
                    PlayerEnterArea?.Invoke(agent.GetPlayerData<PlayerData>());
                }
                else if (!IsInArea(agent) || !agent.Valid || agent.IsDead)
                {
                    // Leaving covers walking out, becoming invalid or dying. Only players already
                    // listed get the hide message, removal and PlayerLeaveArea.
                    if (PlayersInArea.Contains(agent.GetPlayerData<PlayerData>()))
                    {
                        // The hide message needs a Player to send to, so an agent without one is
                        // removed without a message.
                        if (agent.Player != null && StandardProgressDisplay)
                            CapturablePointsManager.CapturingPointHideProgress.SendToClient(agent.Player, Id);
                        PlayersInArea.Remove(agent.GetPlayerData<PlayerData>());
                        PlayerLeaveArea?.Invoke(agent.GetPlayerData<PlayerData>());
                    }
                }
            }

            // Anyone in the zone whose team differs from Team counts as an attacker, so players
            // from several foreign teams add together.
            int ownerCount = PlayersInArea.Count(data => data.Team == Team);
            int attackerCount = PlayersInArea.Count(data => data.Team != Team);

            if (attackerCount == 0)
            {
                // With no attackers, the score drops by timeForAssist and then by the owner count
                // at the addition below. For example, 15 with 2 owners becomes 15 - 10 - 2 = 3,
                // and the clamp after the addition stops it at 0.
                if (PointsCaptured > 0)
                    PointsCaptured -= timeForAssist;
                if (CapturingInProcess)
                {
                    CapturingInProcess = false;
                    CapturingCancel?.Invoke();
                    // Cancelled result with isCaptured false. Owners get isAttacker false and
                    // everyone else inside gets true.
                    CapturablePointsManager.CapturingPointResult.SendToInitializedClients(
                        player =>
                            PlayersInArea.Contains(player.Get<PlayerData>()) &&
                            player.Get<PlayerData>().Team == Team, Id, false, false);
                    CapturablePointsManager.CapturingPointResult.SendToInitializedClients(
                        player =>
                            PlayersInArea.Contains(player.Get<PlayerData>()) &&
                            !(player.Get<PlayerData>().Team == Team), Id, false, true);
                }
            }
            else
            {
                if (!CapturingInProcess)
                {
                    CapturingInProcess = true;
                    // Reports the team of the first listed attacker, also when an owner stands
                    // inside before it.
                    CapturingStart?.Invoke(null, PlayersInArea.First(data => data.Team != Team).Team.Id);
                }
            }
            // Net pressure per update: 3 attackers against 1 owner add 2, and an even split adds
            // nothing.
            PointsCaptured += attackerCount - ownerCount;
            if (PointsCaptured < 0)
                PointsCaptured = 0;

            if (attackerCount > 0 && StandardProgressDisplay)
            {
                // Runs on every update while attackers are present, not only when capturing
                // begins.
                Game.Message("Capturing in progress");
                // Percentage for clients: 12 captured of 30 required gives 12 * 100 / 30 = 40,
                // truncated by the int cast.
                int progress = (int)(PointsCaptured * 100 / PointsRequired);
                CapturablePointsManager.CapturingPointProgress.SendToInitializedClients(
                    player =>
                        PlayersInArea.Contains(player.Get<PlayerData>()) && player.Get<PlayerData>().Team == Team,
                    Id, progress,
                    ownerCount, attackerCount, false);
                CapturablePointsManager.CapturingPointProgress.SendToInitializedClients(
                    player =>
                        PlayersInArea.Contains(player.Get<PlayerData>()) && !(player.Get<PlayerData>().Team == Team),
                    Id, progress,
                    ownerCount, attackerCount, true);
            }

            // Capture is checked after the progress send, so the last progress message can report
            // 100 or more before the result arrives.
            if (PointsCaptured >= PointsRequired)
            {
                PointCaptured?.Invoke();
                CapturablePointsManager.CapturingPointResult.SendToInitializedClients(
                    player =>
                        PlayersInArea.Contains(player.Get<PlayerData>()) && player.Get<PlayerData>().Team == Team, Id,
                    true, false);
                CapturablePointsManager.CapturingPointResult.SendToInitializedClients(
                    player =>
                        PlayersInArea.Contains(player.Get<PlayerData>()) && !(player.Get<PlayerData>().Team == Team),
                    Id, true, true);
                // RemovePoint only queues the point, and the manager removes it after its loops.
                // This keeps the list the manager is walking unchanged during this call.
                BelroTo.Game.CapturablePointsManager.RemovePoint(this);
            }
        }
        
        /// <summary>
        /// Hides the bar for the player of every character agent, not only those in the zone, then
        /// queues removal in the same way a capture does.
        /// </summary>
        public void Remove()
        {
            foreach (Agent agent in World.Agents
                .Where(agent => agent.Get<HumanAgentData>().IsCharacterAgent())
            )
            {
                if (agent.Player != null && StandardProgressDisplay)
                    CapturablePointsManager.CapturingPointHideProgress.SendToClient(agent.Player, Id);
            }
            BelroTo.Game.CapturablePointsManager.RemovePoint(this);
        }
        /// <summary>
        /// The comparison is strict, so an agent exactly Radius away counts as outside.
        /// </summary>
        protected bool IsInArea(Agent agent)
        {
            return GeomHelper.GetDistance(agent.Position.Translation, Position) < Radius;
        }

        /// <summary>
        /// Update invokes the events directly, so overriding these raisers has an effect only where
        /// a subclass calls them.
        /// </summary>
        protected virtual void OnPointCaptured()
        {
            PointCaptured?.Invoke();
        }

        /// <summary>
        /// CapturingStart is raised with a null sender and the team id as its argument.
        /// </summary>
        protected virtual void OnCapturingStart(int teamId)
        {
            CapturingStart?.Invoke(null, teamId);
        }

        protected virtual void OnCapturingCancel()
        {
            CapturingCancel?.Invoke();
        }

        protected virtual void OnPlayerEnterArea(PlayerData player)
        {
            PlayerEnterArea?.Invoke(player);
        }

        protected virtual void OnPlayerLeaveArea(PlayerData player)
        {
            PlayerLeaveArea?.Invoke(player);
        }
    }
    #pragma warning restore 67
}
