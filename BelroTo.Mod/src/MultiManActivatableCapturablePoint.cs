/*
 * Extends an activatable capture point so that several agents can activate it at once, each with
 * its own deadline. Server activation records the agent with a deadline of world time plus
 * ActivatingDuration. While the point is Activating, each update walks those agents, stops any
 * that have left the special combat action, and activates the point for one whose deadline has
 * passed. Activation switches the point to Capturing, sets the team, notifies events and clients,
 * and stops and clears every activator. When the last activator leaves early, the capture is
 * cancelled and the activation timer reset.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod
{
    class MultiManActivatableCapturablePoint : ActivatableCapturablePoint
    {

        /// <summary>
        /// Maps each activating agent to the absolute world time at which its activation completes.
        /// Add throws if the same agent is added again before being removed.
        /// </summary>
        public Dictionary<Agent, float> Activators = new Dictionary<Agent, float>();

        /// <summary>
        /// Set to the agent whose deadline was reached, just before PointActivated runs for it.
        /// </summary>
        public Agent SuccessfulActivator;

        public override void StarPointActivationServer(Agent agent)
        {
            Activators.Add(agent, (float)Sdk.Internals.World.Time + ActivatingDuration);
            base.StarPointActivationServer(agent);
        }

        protected override void StopPointInteractionInternal(Agent a)
        {
            Sdk.Internals.Game.Message("StopPointInteractionInternal");
            CapturablePointsNetworkMessages.StopPointInteraction.SendToClient(a.Player);
            a.Get<HumanAgentData>().Combat.SpecificCombat.StopSpecialAction();
            Activators.Remove(a);
            if (a == LastInteractedAgent)
                LastInteractedAgent = null;

            // The point only falls back once nobody is left activating: to Capturing when
            // ActivatedTeam differs from TeamHolder, otherwise to Inactive.
            if (Activators.Count == 0)
            {
                if (ActivatedTeam != TeamHolder)
                    PointStatus = Status.Capturing;
                else
                    PointStatus = Status.Inactive;
                BelroTo.Game.NewCapturablePointsManager.CapturablePointsEvents.OnPointCapturingCanceledServer(Id);
                CapturablePointsNetworkMessages.PointCapturingCanceled.SendToInitializedClientsExcludeServer(Id);
                _activatingTimer = 0f;
            }
        }

        public override void Update(float time)
        {
            switch (PointStatus)
            {
                case Status.Activating:
                case Status.Inactive:
                case Status.Capturing:
                    if (PointStatus == Status.Activating)
                        ProcessActivatingTimer(time);
                    // Capture progress also runs during a new activation, as long as the team that
                    // activated the point is not the one holding it.
                    if (PointStatus == Status.Capturing || (PointStatus == Status.Activating && ActivatedTeam != TeamHolder))
                        ProcessCapturingTimer(time);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected override void ProcessActivatingTimer(float time)
        {
            for (int i = 0; i < Activators.Count; i++)
            {
                var element = Activators.ElementAt(i);
                if (element.Key.Get<HumanAgentData>().Combat.SpecificCombat.Action != CombatAction.Special)
                    StopPointInteractionInternal(element.Key);

                // Deadlines are absolute world times: an activation that starts at 100 with
                // ActivatingDuration 5 completes once World.Time reaches 105.
                if (Sdk.Internals.World.Time >= element.Value)
                {
                    SuccessfulActivator = element.Key;
                    PointActivated(element.Key);
                }
            }
        }

        protected override void ProcessCapturingTimer(float time)
        {
            // A per-team entry in TeamCaptureDuration overrides CapturingDuration. The timer adds
            // each frame's time, so 30 seconds out of 60 gives CapturingProgress 0.5. Completion
            // fires only in Capturing status, so progress made while Activating does not capture
            // the point directly.
            var duration = TeamCaptureDuration.ContainsKey(ActivatedTeam.Id) ? TeamCaptureDuration[ActivatedTeam.Id] : CapturingDuration;
            _capturingTimer += time;
            CapturingProgress = _capturingTimer / duration;
            if (_capturingTimer >= duration && PointStatus == Status.Capturing)
            {
                PointCapturedInternal();
            }
        }

        private void PointActivated(Agent activator)
        {
            //Check player is valid and doesn't cause bugs.
            if (activator.Player == null || activator.GetPlayerData<PlayerData>() == null)
                return;

            Sdk.Internals.Game.Message("PointActivatedInternal");
            _activatingTimer = 0f;
            _capturingTimer = 0f;
            ActivatingProgress = 0f;
            PointStatus = Status.Capturing;
            ActivatedTeam = activator.GetPlayerData<PlayerData>().Team;
            BelroTo.Game.NewCapturablePointsManager.CapturablePointsEvents.OnPointActivatedServer(Id, activator.Player.Id);
            CapturablePointsNetworkMessages.PointActivated.SendToInitializedClients(Id, activator.Player.Id);

            // Every remaining activator, the successful one included, is stopped and unsubscribed
            // from Died. Each also counts as a flag capture for quest events, if QuestEvents is
            // set.
            for (int i = 0; i < Activators.Count; i++)
            {
                var element = Activators.ElementAt(i);
                CapturablePointsNetworkMessages.StopPointInteraction.SendToClient(element.Key.Player);
                element.Key.Get<HumanAgentData>().Combat.SpecificCombat.StopSpecialAction();
                element.Key.Died -= StopPointInteractionInternal;

                BelroTo.QuestEvents?.OnPlayerFlagCapture(element.Key.Player);
            }
            Activators.Clear();

            LastInteractedAgent = null;
        }

        protected override void PointActivatedInternal()
        {
        }
    }
}
