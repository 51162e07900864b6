/*
 * Collects the capturable point lifecycle notifications as events. One group is raised on clients
 * by network message handlers, the other on the server by point logic. Each On method invokes its
 * event through a null-conditional call, so raising an event with no subscribers does nothing. The
 * methods are virtual, so a subclass can intercept them.
 */
using BelroTo.Sdk.Internals;
namespace BelroTo.Mod  {
    internal class CapturablePointsEvents {
        /// <summary>
        /// Client-only events with no payload: the server's answer to an interaction request, and
        /// the order to stop interacting.
        /// </summary>
        public event VoidEventHandler PointInteractionResponseClient;
        public event VoidEventHandler StopPointInteractionClient;
        public virtual void OnPointInteractionResponseClient() {
            PointInteractionResponseClient?.Invoke();
        }
        public virtual void OnStopPointInteractionClient() {
            StopPointInteractionClient?.Invoke();
        }
        public event CapturablePointEventHandler PointCapturingAvailableClient;
        public virtual void OnPointCapturingAvailableClient(int pointid) {
            PointCapturingAvailableClient?.Invoke(pointid);
        }
        public event CapturablePointPlayerEventHandler PointActivatedClient;
        /// <summary>
        /// The shown caller, PointActivatedNetworkActon, passes a player id here despite the
        /// parameter name.
        /// </summary>
        public virtual void OnPointActivatedClient(int pointid, int playerData) {
            PointActivatedClient?.Invoke(pointid,playerData);
        }
        public event CapturablePointTeamEventHandler PointCapturedClient;
        public virtual void OnPointCapturedClient(int pointid, int teamid) {
            PointCapturedClient?.Invoke(pointid, teamid);
        }
        public event CapturablePointEventHandler PointCapturingCanceledClient;
        public virtual void OnPointCapturingCanceledClient(int pointid) {
            PointCapturingCanceledClient?.Invoke(pointid);
        }
        public event CapturablePointPlayerEventHandler PointActivatingStartedClient;
        public virtual void OnPointActivatingStartedClient(int pointid, int playerId) {
            PointActivatingStartedClient?.Invoke(pointid,playerId);
        }


        /// <summary>
        /// Server-side counterparts carry the point id and, depending on the handler type, a player
        /// id or team id.
        /// </summary>
        public event CapturablePointEventHandler PointCapturingAvailableServer;
        public virtual void OnPointCapturingAvailableServer(int pointid) {
            PointCapturingAvailableServer?.Invoke(pointid);
        }
        public event CapturablePointPlayerEventHandler PointActivatedServer;
        /// <summary>
        /// The player id is -1 when the activating agent had no Player.
        /// </summary>
        public virtual void OnPointActivatedServer(int pointid, int playerid) {
            PointActivatedServer?.Invoke(pointid, playerid);
        }
        public event CapturablePointPlayerEventHandler PointActivatingStartedServer;
        public virtual void OnPointActivatingStartedServer(int pointid, int playerid) {
            PointActivatingStartedServer?.Invoke(pointid, playerid);
        }
        public event CapturablePointTeamEventHandler PointCapturedServer;
        public virtual void OnPointCapturedServer(int pointid, int teamid) {
            PointCapturedServer?.Invoke(pointid, teamid);
        }
        public event CapturablePointEventHandler PointCapturingCanceledServer;
        public virtual void OnPointCapturingCanceledServer(int pointid) {
            PointCapturingCanceledServer?.Invoke(pointid);
        }

        /// <summary>
        /// Runs the shared reset, so every event starts without subscribers.
        /// </summary>
        public CapturablePointsEvents() {
            CleanUpBattleEnd();
        }

        /// <summary>
        /// Clears the subscribers of all twelve events, seven client and five server; any handler
        /// must subscribe again after this runs.
        /// </summary>
        private void CleanUpBattleEnd() {
            PointInteractionResponseClient = null;
            StopPointInteractionClient = null;

            PointCapturingAvailableClient = null;
            PointActivatedClient = null;
            PointCapturedClient = null;
            PointCapturingCanceledClient = null;
            PointActivatingStartedClient = null;

            PointActivatingStartedServer = null;
            PointCapturedServer = null;
            PointCapturingAvailableServer = null;
            PointCapturingCanceledServer = null;
            PointActivatedServer = null;
        }
    }
}
