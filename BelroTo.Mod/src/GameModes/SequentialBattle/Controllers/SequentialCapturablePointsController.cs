/*
 * Holds the capture logic for capturable points. Initialize pairs each map-area polygon with the
 * point that lies inside it. PointCaptured forwards a capture's point id and team id to
 * initialized clients, excluding the server. The client handlers change
 * SequentialBattlePointClientInfo objects that AddCapturablePointsClient stores in the client's
 * CapturablePoints dictionary, and the label code reads that dictionary every frame. Along the way
 * they post chat messages, recolour flag props, play sounds and raise events. Initialize reads the
 * polygons and the points only once, so both must be loaded before it runs.
 */
using System;
using BelroTo.Mod.GameModes.SequentialBattle.Client;
using BelroTo.Mod.GameModes.SequentialBattle.Controllers;
using BelroTo.Mod.GameModes.SequentialBattle.NetworkInteraction;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using System.Linq;
using System.Collections.Generic;
using BelroTo.Sdk.Internals.Network;
using System.Runtime;

namespace BelroTo.Mod.GameModes.SequentialBattle.Controllers
{
    class SequentialCapturablePointsController
    {
        /// <summary>
        /// Maps each map-area polygon to the capturable point found inside it; only Initialize
        /// fills it.
        /// </summary>
        private readonly Dictionary<Polygon, SequentialBattlePoint> _reinforcementPointAreas = new Dictionary<Polygon, SequentialBattlePoint>();
        public static int[] VALID_POINTS_CASTLE_TEMP = new int[] { 1, 4, 2, 7 };
        public static int[] VALID_POINTS_OTHER = new int[] { 1, 2, 3, 4, 5, 6, 7 };

        public SequentialCapturablePointsController()
        {

        }

        public void Initialize()
        {
            // Every point is tested against every polygon, so the cost is polygons × points.
            foreach(Polygon polygon in BelroTo.SequentialBattle.Server.MapAreaPolygons)
            {
                // for every point if it is inside the polygon add this point to the list
                foreach(var point in BelroTo.SequentialBattle.CapturablePointsManager.SequentialBattlePoints)
                {
                    if(GeomHelper.PointInPolygon(point.Position, polygon.Vertices.ToArray()))
                    {
                        // Dictionary.Add throws ArgumentException when a polygon already has an
                        // entry, so each area may contain at most one point and Initialize may run
                        // only once per controller.
                        _reinforcementPointAreas.Add(polygon, point);
                    }
                }
            }
        }

        public void PointCaptured(SequentialBattlePoint point)
        {
            // Only the point id and the capturing team id are sent.
            SequentialBattleNetworkCapurablePoints.PointCaptured.SendToInitializedClientsExcludeServer(point.Id, point.Team.Id);
        }

        /// <summary>
        /// PointCaptureSuccess and PointBecameNeutralEvent are the only events in this class that
        /// are raised.
        /// </summary>
        public event EventHandler PointCaptureAvailable;
        public event EventHandler<int> PointCaptureStarted;
        public event EventHandler PointCaptureCancelled;
        public event EventHandler<int> PointCaptureActivated;
        public event EventHandler<int> PointCaptureSecured;
        public event EventHandler<int> PointCaptureSuccess;
        public event EventHandler PointBecameNeutralEvent;

        public void PointCapturingStartedClient(SequentialBattlePointClientInfo point, int teamId)
        {
            // A contested point makes its flag indicator flash in the label code.
            point.ContestedPoint = true;
        }

        public void PointCapturingCanceledClient(SequentialBattlePointClientInfo point)
        {
            point.ContestedPoint = false;
        }

        public void PointBecameNeutral(SequentialBattlePointClientInfo point)
        {
            // TeamId -1 is the value the label code treats as neutral, drawing the label grey and
            // the flag white.
            point.ActivatingInProgress = false;
            point.TeamId = -1;

            GeneralClientMessages.AddMessage("Point " + point.Name + " neutralised.", GuiColor.Gray);

            // update point flag color through all viable clients
            Prop flag_to_change = World.Props.FirstOrDefault(p => p.Id == point.FlagPropId);
            // When the flag prop is not found the method stops here, so neither the sound nor
            // PointBecameNeutralEvent happens.
            if(flag_to_change == null)
                return;
            flag_to_change.Entity.SetColor(Color.Gray.Value);

            // play flag stolen sound for all
            String event_selected = "_flag_lost";
            // The dictionary indexer throws KeyNotFoundException if this sound rule key is
            // missing.
            SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict[event_selected].GetSound());

            PointBecameNeutralEvent?.Invoke(this, null);
        }

        public void PointReinforcedClient(SequentialBattlePointClientInfo point, int teamId, bool message)
        {
            if(message)
            {
                SequentialBattleTeam team = BelroTo.SequentialBattle.GetTeam(teamId);
                GeneralClientMessages.AddMessage("Point " + point.Name + " reinforced by Team " + teamId, teamId == 1 ? GuiColor.Blue : GuiColor.Red);
            }

            point.Reinforced = true;
            point.TeamId = teamId;
        }

        public void PointWeakenedClient(SequentialBattlePointClientInfo point, int teamId)
        {
            // Picks the other team: teamId 1 gives 2, and any other value gives 1.
            int weakenedTeamId = (teamId == 1) ? 2 : 1;
            SequentialBattleTeam weakenedTeam = BelroTo.SequentialBattle.GetTeam(weakenedTeamId);

            GeneralClientMessages.AddMessage("Point " + point.Name + " weakened by Team " + weakenedTeamId, GuiColor.Gray);

            // Only Reinforced is cleared; TeamId keeps the current owner.
            point.Reinforced = false;
        }

        public void PointCapturedClient(SequentialBattlePointClientInfo point, int teamId)
        {
            Sdk.Internals.Game.Message("PointCapturedClient");
            SequentialBattleTeam team = BelroTo.SequentialBattle.GetTeam(teamId);
            GeneralClientMessages.AddMessage("Point " + point.Name + " taken by Team " + teamId, new GuiColor(team.Color.Value));

            // TeamId is set before the flag lookup, so ownership changes even when the flag prop
            // is missing.
            point.TeamId = teamId;

            // update point flag color through all viable clients
            Prop flag_to_change = World.Props.FirstOrDefault(p => p.Id == point.FlagPropId);
            // A missing flag prop ends the method here, which skips PointCaptureSuccess and the
            // sound.
            if(flag_to_change == null)
                return;
            flag_to_change.Entity.SetColor(team.Color.Value);

            PointCaptureSuccess?.Invoke(this, teamId);

            // Spectators get the recolour and the event but no sound, since there is no player
            // team to compare.
            if(BelroTo.SequentialBattle.Client.PlayerMode == PlayerMode.Spectator)
            {
                return;
            }

            // If the capturing team equals the local player's team, the captured sound plays; any
            // other team plays the lost sound.
            string event_selected = BelroTo.SequentialBattle.Client.PlayerTeam.Id == teamId ? "_flag_captured" : "_flag_lost";
            SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict[event_selected].GetSound());
        }

        public void AddCapturablePointsClient(List<SequentialBattlePointClientInfo> points)
        {
            foreach(SequentialBattlePointClientInfo point in points)
            {
                // Dictionary.Add throws on an id already present, so each point may be added only
                // once.
                BelroTo.SequentialBattle.Client.CapturablePoints.Add(point.Id, point);
            }
        }
    }
}
