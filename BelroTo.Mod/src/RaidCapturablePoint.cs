/*
 * Raid capture point whose activation time depends on whether the raid adjacency map lets the
 * point be captured right now.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class RaidCapturablePoint : MultiManActivatableCapturablePoint
    {
        public const float UnconnectedActivatablePointTime = 15f;

        public override void StarPointActivationServer(Agent agent)
        {

            // Points the map allows take the normal ActivatingDuration, and all others take a
            // fixed 15 s.
            var activationTime = BelroTo.Raid.Server.AdjacencyMap.PointCanBeCaptured(Id) ? ActivatingDuration : UnconnectedActivatablePointTime;
            // Stores the agent's finish time as an absolute world time.
            Activators.Add(agent, (float)World.Time + activationTime);
            agent.Get<HumanAgentData>().Combat.SpecificCombat.StartSpecialAction(SpecialActionHandler.SpecialActionsTypes.FlagActivation);
            Enabled = true;
            PointStatus = Status.Activating;
            ActivatedPlayerId = agent.GetPlayerData<PlayerData>().Id;
            LastInteractedAgent = agent;
            CapturablePointsNetworkMessages.PointActivatingStarted.SendToInitializedClients(Id, ActivatedPlayerId);
            // If the agent dies during activation, the point interaction is stopped.
            agent.Died += StopPointInteractionInternal;
        }
    }
}
