/*
 * Static handlers for capturable-point network events. Two predicates decide whether a player may
 * capture a point. Server handlers log activation starts and captures and apply them to the point.
 * Client handlers log events and move a point's status between Inactive, Activating and Capturing.
 * Each handler that reads a point looks it up by id in the manager's ActivatableCapturablePoints
 * list, which is rebuilt on every access. On a failed lookup the handlers throw SystemException,
 * while the predicates return false. Several handlers only log.
 */
using System.Linq;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals.Network;
using Player = BelroTo.Sdk.Internals.Network.Player;
using Point = BelroTo.Sdk.Gui.Point;

namespace BelroTo.Mod
{
    internal static class DefaultCapturablePointHandlers
    {
        /// <summary>
        /// Returns true only when the point exists and is enabled, and the player exists with an
        /// agent within 5 units (2D) of the point's prop. The player's team must also not be the
        /// activating team, nor the holder while no team is activating. Example: a point held by
        /// team A with ActivatedTeam null gives false for an A player and true for a B player.
        /// </summary>
        public static bool PointCanBeCaptured(int pointId, int playerId)
        {
            var point = BelroTo.Game.NewCapturablePointsManager.ActivatableCapturablePoints.FirstOrDefault(p => p.Id == pointId);
            if (point == null)
                return false;

            var player = Network.GetPlayerById(playerId);
            if (player == null)
                return false;

            if (!point.Enabled)
                return false;

            // The 5-unit limit is wider than the 3.0 radius the manager's client update uses to
            // pick a nearby point, so a point picked there also passes this distance test.
            if (player.Agent == null || GeomHelper.GetDistance2D(point.Prop.Position.Translation, player.Agent.Position.Translation) > 5)
                return false;

            var playerData = player.Get<PlayerData>();

            // Refuses the team that already activated the point; with no activation in progress,
            // it refuses the current holder, so only another team can start a capture.
            if (point.ActivatedTeam == playerData.Team || (point.ActivatedTeam == null && point.TeamHolder == playerData.Team))
                return false;

            return true;
        }

        /// <summary>
        /// Same checks as PointCanBeCaptured. In addition, on the server it refuses an agent
        /// already listed in the point's Activators, so several different agents can activate one
        /// point but none twice.
        /// </summary>
        public static bool PointCanBeCapturedByMultiple(int pointId, int playerId)
        {
            var point = BelroTo.Game.NewCapturablePointsManager.ActivatableCapturablePoints.FirstOrDefault(p => p.Id == pointId);
            if (point == null)
                return false;

            var player = Network.GetPlayerById(playerId);
            if (player == null)
                return false;

            if (!point.Enabled)
                return false;

            if (player.Agent == null || GeomHelper.GetDistance2D(point.Prop.Position.Translation, player.Agent.Position.Translation) > 5)
                return false;

            // The cast throws InvalidCastException unless the point is a
            // MultiManActivatableCapturablePoint; clients skip this test entirely.
            if (Network.IsServer && ((MultiManActivatableCapturablePoint) point).Activators.ContainsKey(player.Agent))
                return false;

            var playerData = player.Get<PlayerData>();

            if (point.ActivatedTeam == playerData.Team || (point.ActivatedTeam == null && point.TeamHolder == playerData.Team))
                return false;

            return true;
        }

        /// <summary>
        /// Resolves the player's agent and hands it to the point to begin server-side activation.
        /// </summary>
        public static void PointActivatingStartedServer(int pointId, int playerId)
        {
            Sdk.Internals.Game.Message("PointActivatingStartedServer " + pointId + " " + playerId);
            var point = BelroTo.Game.NewCapturablePointsManager.ActivatableCapturablePoints.FirstOrDefault(p => p.Id == pointId);
            if (point == null)
                throw new System.SystemException("PointActivatingStartedServer fails");

            var agent = Network.GetPlayerById(playerId).Agent;

            point.StarPointActivationServer(agent);
        }

        public static void PointCapturedServer(int pointId, int teamid)
        {
            Sdk.Internals.Game.Message("PointCapturedServer " + pointId + " " + teamid);
            var point = BelroTo.Game.NewCapturablePointsManager.ActivatableCapturablePoints.FirstOrDefault(p => p.Id == pointId);
            if (point == null)
                throw new System.SystemException("PointActivatingStartedServer fails");

            // teamid indexes BelroTo.Game.Teams directly, so it must be a valid index there.
            point.TeamHolder = BelroTo.Game.Teams[teamid];
        }

        /// <summary>
        /// Only logs; no point state changes here or in the next two server handlers.
        /// </summary>
        public static void PointActivatedServer(int pointId, int playerId)
        {
            Sdk.Internals.Game.Message("PointActivatedServer " + pointId + " " + playerId);
        }

        public static void PointCapturingAvailableServer(int pointId)
        {
            Sdk.Internals.Game.Message("PointCapturingAvailableServer " + pointId);
        }

        public static void PointCapturingCanceledServer(int pointId)
        {
            Sdk.Internals.Game.Message("PointCapturingCanceledServer " + pointId);
        }


        /// <summary>
        /// Enables the client copy of the point as well as marking it Activating, so a point
        /// disabled locally becomes visible to the capture logic.
        /// </summary>
        public static void PointActivatingStartedClient(int pointId, int playerId)
        {
            Sdk.Internals.Game.Message("PointActivatingStartedClient " + pointId + " " + playerId);
            var point = BelroTo.Game.NewCapturablePointsManager.ActivatableCapturablePoints.FirstOrDefault(p => p.Id == pointId);
            if (point == null)
                throw new System.SystemException("PointActivatingStartedClient fails");

            point.Enabled = true;
            point.PointStatus = ActivatableCapturablePoint.Status.Activating;
        }

        /// <summary>
        /// Sets the new holder, re-enables the point and returns it to Inactive.
        /// </summary>
        public static void PointCapturedClient(int pointId, int teamId)
        {
            Sdk.Internals.Game.Message("PointCapturedClient " + pointId + " " + teamId);
            var point = BelroTo.Game.NewCapturablePointsManager.ActivatableCapturablePoints.FirstOrDefault(p => p.Id == pointId);
            if (point == null)
                throw new System.SystemException("PointCapturedClient fails");

            point.Enabled = true;
            point.TeamHolder = BelroTo.Game.Teams[teamId];
            point.PointStatus = ActivatableCapturablePoint.Status.Inactive;
        }

        /// <summary>
        /// Same reset as PointCapturedClient, but TeamHolder stays as it was; playerId is only
        /// logged.
        /// </summary>
        public static void PointCapturedAndResetClient(int pointId, int playerId)
        {
            Sdk.Internals.Game.Message("PointCapturedClient " + pointId + " " + playerId);
            var point = BelroTo.Game.NewCapturablePointsManager.ActivatableCapturablePoints.FirstOrDefault(p => p.Id == pointId);
            if (point == null)
                throw new System.SystemException("PointCapturedClient fails");

            point.Enabled = true;
            point.PointStatus = ActivatableCapturablePoint.Status.Inactive;
        }

        /// <summary>
        /// Sets the holder and Inactive status but, unlike PointCapturedClient, leaves Enabled
        /// untouched.
        /// </summary>
        public static void PointCapturedAndLockClient(int pointId, int team_id)
        {
            Sdk.Internals.Game.Message("PointCapturedClient " + pointId + " " + team_id);
            var point = BelroTo.Game.NewCapturablePointsManager.ActivatableCapturablePoints.FirstOrDefault(p => p.Id == pointId);
            if (point == null)
                throw new System.SystemException("PointCapturedClient fails");

            point.TeamHolder = BelroTo.Game.Teams[team_id];
            point.PointStatus = ActivatableCapturablePoint.Status.Inactive;
        }

		public static void PointActivatedClient(int pointId, int playerId)
        {
            Sdk.Internals.Game.Message("PointActivatedClient " + pointId + " " + playerId);
            var point = BelroTo.Game.NewCapturablePointsManager.ActivatableCapturablePoints.FirstOrDefault(p => p.Id == pointId);
            if (point == null)
                throw new System.SystemException("PointCapturedClient fails");

            // Capturing follows Activating once the server reports the activation finished.
            point.PointStatus = ActivatableCapturablePoint.Status.Capturing;
        }

        public static void PointCapturingAvailableClient(int pointId)
        {
            Sdk.Internals.Game.Message("PointCapturingAvailableClient " + pointId);
        }

        public static void PointCapturingCanceledClient(int pointId)
        {
            Sdk.Internals.Game.Message("PointCapturingCanceledClient " + pointId);
            var point = BelroTo.Game.NewCapturablePointsManager.ActivatableCapturablePoints.FirstOrDefault(p => p.Id == pointId);
            if (point == null)
                throw new System.SystemException("PointCapturedClient fails");

            // Returns the point to Inactive without changing its holder or Enabled flag.
            point.PointStatus = ActivatableCapturablePoint.Status.Inactive;
        }

		/// <summary>
		/// Only logs, as does StopPointInteractionClient below.
		/// </summary>
		public static void PointInteractionResponseClient()
        {
            Sdk.Internals.Game.Message("PointInteractionResponseClient ");
        }

        public static void StopPointInteractionClient()
        {
            Sdk.Internals.Game.Message("StopPointInteractionClient ");
        }
    }
}
