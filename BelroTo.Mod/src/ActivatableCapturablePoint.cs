/*
 * Runs a server-side, two-phase capture of a map point. First a player's agent holds a special
 * action to activate the point, then a capture timer counts down for that agent's team.
 * StarPointActivationServer starts the cycle, and Update advances whichever timer PointStatus
 * selects. PointActivatedInternal, PointCapturedInternal and StopPointInteractionInternal move the
 * point between states, broadcasting network messages and raising manager events as they go.
 * LastInteractedAgent is the state these steps share, and it is cleared after activation or
 * cancellation. FlagIsSurrounded runs a client-side proximity check from the local player's team.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Player = BelroTo.Sdk.Internals.Network.Player;

namespace BelroTo.Mod {
    internal class ActivatableCapturablePoint : AbstractNewCapturablePoint  {
        public Agent LastInteractedAgent { get; set; }
        public float ClientCapTime;
        /// <summary>
        /// Per-team override of CapturingDuration, keyed by team id; teams with no entry fall back
        /// to CapturingDuration in ProcessCapturingTimer.
        /// </summary>
        public Dictionary<int, float> TeamCaptureDuration = new Dictionary<int, float>();
        public int ActivatingDuration;
        public int CapturingDuration;
        public int DecayingDuration;
        public bool StopProgressWhenActivating;
        /// <summary>
        /// An agent counts as near the point in FlagIsSurrounded only when it is strictly closer
        /// than this to the point's prop.
        /// </summary>
        public const float FLAG_PROXIMITY_RANGE = 20;
        public Team ActivatedTeam;
        public float ActivatingProgress;
        public float CapturingProgress;
        public Prop Prop;
        public PointInactiveMode InactiveMode;
        public Status PointStatus;
        protected float _activatingTimer;
        protected float _capturingTimer;
        /// <summary>
        /// Stays -1 until StarPointActivationServer sets it, and no method here resets it
        /// afterwards.
        /// </summary>
        public int ActivatedPlayerId = -1;
        public enum PointInactiveMode {
            None,
            Decaying,
            Reset
        }
        public enum Status {
            Inactive,
            Activating,
            Capturing
        }
        /// <summary>
        /// Only Activating and Capturing advance a timer, Inactive does nothing, and any other enum
        /// value, such as a cast integer, throws.
        /// </summary>
        public override void Update(float time) {
            switch (PointStatus) {
                case Status.Activating:
                    ProcessActivatingTimer(time);
                    break;
                case Status.Capturing:
                    ProcessCapturingTimer(time);
                    break;
                case Status.Inactive:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override void CancelInteraction() {
            StopPointInteractionInternal();
        }

        protected virtual void ProcessActivatingTimer(float time) {
            if (this.LastInteractedAgent == null) {
                throw new SystemException("Agent is null");
            }

            // Activation requires the agent to keep performing the special action started in
            // StarPointActivationServer; once its combat action changes, the interaction is
            // stopped.
            if (this.LastInteractedAgent.Get<HumanAgentData>().Combat.SpecificCombat.Action != CombatAction.Special) {
                StopPointInteractionInternal();
            }


            _activatingTimer += time;
            // Progress is a fraction of ActivatingDuration; for example, with a duration of 5 and
            // 2.5 accumulated, progress is 0.5.
            ActivatingProgress = _activatingTimer / ActivatingDuration;
            if (_activatingTimer >= ActivatingDuration) {
                PointActivatedInternal();
            }
        }
        /// <summary>
        /// The agent must be set here before Update runs in the Activating state, because
        /// ProcessActivatingTimer throws on a null agent and checks the FlagActivation special
        /// action started here.
        /// </summary>
        public virtual void StarPointActivationServer(Agent agent) {
            agent.Get<HumanAgentData>().Combat.SpecificCombat.StartSpecialAction(SpecialActionHandler.SpecialActionsTypes.FlagActivation);
            Enabled = true;
            PointStatus = Status.Activating;
            ActivatedPlayerId = agent.GetPlayerData<PlayerData>().Id;
            this.LastInteractedAgent = agent;
            CapturablePointsNetworkMessages.PointActivatingStarted.SendToInitializedClients(Id, ActivatedPlayerId);
            // The Died handler is detached again once the activation completes or is stopped.
            agent.Died += StopPointInteractionInternal;
        }
        protected virtual void PointActivatedInternal() {
            Game.Message("PointActivatedInternal");

            _activatingTimer = 0;
            ActivatingProgress = 0;
            _capturingTimer = 0;
            PointStatus = Status.Capturing;
            // The capturing team comes from the activating agent, so LastInteractedAgent must
            // still be set here; it is cleared only at the end of this method.
            ActivatedTeam = this.LastInteractedAgent.GetPlayerData<PlayerData>().Team;

            // An agent without a Player is reported as player id -1 to both the server event and
            // the clients.
            BelroTo.Game.NewCapturablePointsManager.CapturablePointsEvents.OnPointActivatedServer(Id,this.LastInteractedAgent.Player?.Id ?? -1);
            CapturablePointsNetworkMessages.PointActivated.SendToInitializedClients(Id, this.LastInteractedAgent.Player?.Id ?? -1);
            CapturablePointsNetworkMessages.StopPointInteraction.SendToClient(this.LastInteractedAgent.Player);
            this.LastInteractedAgent.Get<HumanAgentData>().Combat.SpecificCombat.StopSpecialAction();

            if (this.LastInteractedAgent != null && this.LastInteractedAgent.Valid) {
                BelroTo.QuestEvents?.OnPlayerFlagCapture(this.LastInteractedAgent.Player);
            }
            this.LastInteractedAgent.Died -= StopPointInteractionInternal;
            this.LastInteractedAgent = null;
            
        }
        protected void PointCapturedInternal() {
            Game.Message("PointCapturedInternal");
            _capturingTimer = 0;
            CapturingProgress = 0;
            PointStatus = Status.Inactive;
            BelroTo.Game.NewCapturablePointsManager.CapturablePointsEvents.OnPointCapturedServer(Id, ActivatedTeam.Id);
            CapturablePointsNetworkMessages.PointCaptured.SendToInitializedClients(Id, ActivatedTeam.Id);
        }
        /// <summary>
        /// This overload matches the agent's Died event so it can be subscribed and unsubscribed;
        /// the dying agent argument is not used.
        /// </summary>
        protected virtual void StopPointInteractionInternal(Agent a) {
            StopPointInteractionInternal();
        }
        protected virtual void StopPointInteractionInternal() {
            Game.Message("StopPointInteractionInternal");
            // Notifying the client and stopping the special action happen only for an agent that
            // is still valid; the cancel broadcast, state reset and event below run in every case.
            if (this.LastInteractedAgent != null && this.LastInteractedAgent.Valid) {
                CapturablePointsNetworkMessages.StopPointInteraction.SendToClient(this.LastInteractedAgent.Player);
                this.LastInteractedAgent.Get<HumanAgentData>().Combat.SpecificCombat.StopSpecialAction();
            }

            CapturablePointsNetworkMessages.PointCapturingCanceled.SendToInitializedClientsExcludeServer(Id);
            PointStatus = Status.Inactive;
            if (this.LastInteractedAgent != null) {
                this.LastInteractedAgent.Died -= StopPointInteractionInternal;
            }
            this.LastInteractedAgent = null;
            BelroTo.Game.NewCapturablePointsManager.CapturablePointsEvents.OnPointCapturingCanceledServer(Id);
            _activatingTimer = 0;
        }
        protected virtual void ProcessCapturingTimer(float time) {
            // Uses the team's override when present, else CapturingDuration. For example, with
            // CapturingDuration 60 and no entry for the team, 15 accumulated gives
            // CapturingProgress 0.25, and the capture fires once the timer reaches 60.
            var captureDuration = TeamCaptureDuration.ContainsKey(ActivatedTeam.Id)
                ? TeamCaptureDuration[ActivatedTeam.Id]
                : CapturingDuration;
            _capturingTimer += time;
            CapturingProgress = _capturingTimer / (captureDuration);
            if (_capturingTimer >= captureDuration) {
                PointCapturedInternal();
            }
        }
       


        public override void SendToPlayer(Player player) {
            // The arguments follow the element order declared in
            // AddActivatablePointNetworkMessage; null teams are sent as -1, and the receiver maps
            // -1 back to null.
            CapturablePointsNetworkMessages.AddActivatablePoint.SendToClient(player, Id,Enabled,TeamHolder?.Id??-1,ActivatingDuration, CapturingDuration, DecayingDuration, StopProgressWhenActivating, ActivatedTeam?.Id??-1, ActivatingProgress, CapturingProgress, Prop.Id, PointStatus,InactiveMode);
        }
        /// <summary>
        /// Judged from the local player's team. While another team is activating against the
        /// holder, only the activating team can get true; otherwise only the holding team can, and
        /// never for a point listed in AttackersCapturedPoints.
        /// </summary>
        public bool FlagIsSurrounded() {

           
            if (this.ActivatedTeam != null && this.TeamHolder !=this.ActivatedTeam) {
                if (this.ActivatedTeam.Id!= Network.MyPlayer.Get<PlayerData>().Team.Id) {
                    return false;
                }

                var point_pos = Prop.Position.Translation;
                
                
                // True when at least one valid agent within range that has player data belongs to
                // a team other than the activating one.
                return World.Agents.Where(a => GeomHelper.GetDistance(a.Position.Translation, point_pos, false) < FLAG_PROXIMITY_RANGE).ToList().Any(a=>a!=null && a.Valid && a.GetPlayerData<PlayerData>()!=null&&this.ActivatedTeam!=null && a.GetPlayerData<PlayerData>().Team!= this.ActivatedTeam);
            }
            else {

                if (BelroTo.Raid.Client.AdjacencyMap.AttackersCapturedPoints.Contains(Id)||this.TeamHolder.Id!=Network.MyPlayer.Get<PlayerData>().Team.Id) {
                    return false;
                }

                var point_pos = Prop.Position.Translation;
                
                
                // The same proximity test, measured against the holding team instead.
                return World.Agents.Where(a => GeomHelper.GetDistance(a.Position.Translation, point_pos, false) < FLAG_PROXIMITY_RANGE).ToList().Any(a=>a!=null && a.Valid && a.GetPlayerData<PlayerData>()!=null &&  a.GetPlayerData<PlayerData>().Team!= this.TeamHolder);
            }
 
        }
    }
}
