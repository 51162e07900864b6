/*
 * Sends a raid point interaction request, then starts a client timer matching
 * RaidCapturablePoint's server duration and locks the camera direction.
 */
using BelroTo.Sdk.Internals;
using System.Linq;

namespace BelroTo.Mod
{
    internal class RaidCapturablePointsManager : NewCapturablePointsManager
    {
        public override void InteractWithPoint(int pointId)
        {
            CapturablePointsNetworkMessages.PointInteractionRequest.SendToServer(pointId);
            // The point's own duration is read only when the adjacency map allows capture.
            var capturablePoint = ActivatableCapturablePoints.FirstOrDefault(p => p.Id == pointId);
            // Client-side timer must match the server's RaidCapturablePoint choice, including the
            // 15 s value.
            StartInteractionWithPoint(BelroTo.Raid.Client.AdjacencyMap.PointCanBeCaptured(pointId) ? capturablePoint.ActivatingDuration : 15f);
            Camera.LookDirectionLocked = true;
        }
    }
}
