/*
 * Keeps the server's lists of capturable points, drives their per-frame updates, and defines the
 * three network messages that carry capture progress and results to clients. On the server, the
 * constructor builds the lists and hooks Update to the battle frame event. Points call RemovePoint
 * during their own Update, and the manager applies those removals only after it has walked every
 * list. The message objects sit in static fields so that points can send without a manager
 * reference. On clients, their handlers only show, update or hide the HUD bar through Hud.
 */
using System;
using System.Collections.Generic;
using BelroTo.Mod.GameModes.SequentialBattle.Client.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    #pragma warning disable 659, 660
    internal class CapturablePointsManager
    {
        public const string CapturingProgressPanelName = "CapturingProgressPanel";
        /// <summary>
        /// These fields are static and every manager constructor reassigns them. Points send
        /// through the actions of the most recently constructed manager, and that manager's Hud
        /// receives client messages.
        /// </summary>
        public static AbstractNetmsgAction CapturingPointProgress;
        public static AbstractNetmsgAction CapturingPointResult;
        public static AbstractNetmsgAction CapturingPointHideProgress;
        /// <summary>
        /// Must be assigned before any capture message reaches a client, because every client
        /// handler dereferences it.
        /// </summary>
        public HudManager Hud;
        /// <summary>
        /// Holds points queued by RemovePoint during an update pass. Update empties it at its end.
        /// </summary>
        private readonly List<CapturablePoint> _pointsToRemove;

        public CapturablePointsManager()
        {
            CapturingPointResult = new CapturingPointResultNetworkAction(this); 
            CapturingPointHideProgress = new CapturingPointHideProgressNetworkAction(this); 
            CapturingPointProgress = new CapturingPointProgressNetworkAction(this);

            // The lists and the frame hook exist only on the server. On a client the list
            // properties stay null, so AddPoint, Update and Clear would throw there.
            if (Network.IsServer)
            {
                Points = new List<CapturablePoint>();
                ReinforcementPoints = new List<ConquestReinforcementPoint>();
                SequentialBattlePoints = new List<SequentialBattlePoint>();
                VictoryPoints = new List<ConquestVictoryPoint>();
                _pointsToRemove = new List<CapturablePoint>();
                BattleEvent.BattleFrameStarted(Update);
            }
        }
        public List<CapturablePoint> Points { get; }
        public List<ConquestReinforcementPoint> ReinforcementPoints { get; }
        public List<SequentialBattlePoint> SequentialBattlePoints { get; }
        public List<ConquestVictoryPoint> VictoryPoints { get; }

        /// <summary>
        /// Reads each field by key with an unboxing cast, so every entry must hold a boxed int. It
        /// shows the bar before updating it, so the first progress message also makes the bar
        /// visible.
        /// </summary>
        private void ReceiveCapturingProgressMessage(Dictionary<string, object> elements, Player player,
            NetmsgConnection connection)
        {
            int pointId = (int) elements["pointId"];
            int progress = (int) elements["progress"];
            int team1Count = (int) elements["team1Count"];
            int team2Count = (int) elements["team2Count"];
            Hud.ShowBar();
            Hud.UpdateBar(team1Count, team2Count, progress);
        }

        /// <summary>
        /// Any result, captured or cancelled, only hides the bar.
        /// </summary>
        private void ReceiveCapturingResultMessage(Dictionary<string, object> elements, Player player,
            NetmsgConnection connection)
        {
            int pointId = (int) elements["pointId"];
            Hud.HideBar();
        }

        private void ReceiveCapturingLeavingAreaMessage(Dictionary<string, object> elements, Player player,
            NetmsgConnection connection)
        {
            int pointId = (int) elements["pointId"];
            Hud.HideBar();
        }

        public void DisableCapturablePoints()
        {
            // Calls BattleFrameStarted with false, the counterpart of the registration made in the
            // server constructor, to stop the per-frame Update.
            BattleEvent.BattleFrameStarted(Update, false);
        }

        /// <summary>
        /// Lists are updated in a fixed order: plain points, reinforcement, victory, then
        /// sequential battle points. Removals wait until after the loops, because changing a
        /// List&lt;T&gt; while foreach walks it throws InvalidOperationException.
        /// </summary>
        public void Update(float time)
        {
            foreach (CapturablePoint point in Points)
            {
                point.Update(time);
            }
            foreach (var point in ReinforcementPoints)
            {
                point.Update(time);
            }
            foreach(var point in VictoryPoints)
            {
                point.Update(time);
            }
            foreach(var point in SequentialBattlePoints)
            {
                point.Update(time);
            }
            // Only Points is filtered. Queued entries are matched by reference, since
            // CapturablePoint does not override Equals.
            Points.RemoveAll(point => _pointsToRemove.Contains(point));
            _pointsToRemove.Clear();
        }

        public void AddPoint(CapturablePoint point)
        {
            Points.Add(point);
        }

        public void AddPoint(ConquestReinforcementPoint point)
        {
            ReinforcementPoints.Add(point);
        }

        public void AddPoint(SequentialBattlePoint point)
        {
            SequentialBattlePoints.Add(point);
        }
        public void AddPoint(ConquestVictoryPoint point)
        {
            VictoryPoints.Add(point);
        }
        /// <summary>
        /// Queues instead of removing, so a point can call this from inside its own Update.
        /// </summary>
        public void RemovePoint(CapturablePoint point)
        {
            _pointsToRemove.Add(point);
        }

        /// <summary>
        /// Each Remove sends hide messages and queues the point, so Points still holds the points
        /// until the next Update applies the queue. The other three lists are left as they are.
        /// </summary>
        public void Clear()
        {
            foreach (var point in Points)
            {
                point.Remove();
            }
        }

        /// <summary>
        /// Fields are created in the order pointId, progress, team1Count, team2Count.
        /// CapturablePoint passes values after its client filter in that same order, with the owner
        /// count in the team1Count position.
        /// </summary>
        private class CapturingPointProgressNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _team1Count;
            private readonly CapturablePointsManager _manager;
            private readonly IntNetworkElementBits _team2Count;
            private readonly IntNetworkElementBits _pointId;
            private readonly IntNetworkElementBits _progress;

            public CapturingPointProgressNetworkAction(CapturablePointsManager manager)
            {
                _manager = manager;
                _pointId = new IntNetworkElementBits(this, 16); 
                _progress = new IntNetworkElementBits(this, 7);
                _team1Count = new IntNetworkElementBits(this, 8);
                _team2Count = new IntNetworkElementBits(this, 8);
            }

            public override string Name
            {
                get { return "CapturingPointProgress"; }
            }

            /// <summary>
            /// Any delivery other than to a client throws, so the HUD is only touched on clients.
            /// The bar receives team1Count first, then team2Count, then the progress.
            /// </summary>
            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.ToClient)
                    throw new Exception("Client-only method");
                
                _manager.Hud.ShowBar();
                _manager.Hud.UpdateBar(_team1Count.Value, _team2Count.Value, _progress.Value);
            }
        }

        /// <summary>
        /// Carries pointId, isCaptured and isAttacker in that order. The client handler reads none
        /// of them and only hides the bar.
        /// </summary>
        private class CapturingPointResultNetworkAction : AbstractNetmsgAction
        {
            private BoolNetworkElement _isAttacker;
            private BoolNetworkElement _isCaptured;
            private readonly CapturablePointsManager _manager;
            private readonly IntNetworkElementBits _pointId;

            public CapturingPointResultNetworkAction(CapturablePointsManager manager)
            {
                _manager = manager;
                _pointId = new IntNetworkElementBits(this, 16); 
                _isCaptured = new BoolNetworkElement(this);
                _isAttacker = new BoolNetworkElement(this);
            }

            public override string Name
            {
                get { return "CapturingPointResult"; }
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.ToClient)
                    throw new Exception("Client-only method");

                _manager.Hud.HideBar();
            }
        }

        /// <summary>
        /// Sent to one player when that player leaves a zone or a point is removed with the display
        /// enabled. The client hides the bar.
        /// </summary>
        private class CapturingPointHideProgressNetworkAction : AbstractNetmsgAction
        {
            private readonly CapturablePointsManager _manager;
            private readonly IntNetworkElementBits _pointId;

            public CapturingPointHideProgressNetworkAction(CapturablePointsManager manager)
            {
                _manager = manager;
                _pointId = new IntNetworkElementBits(this, 16);
            }

            public override string Name
            {
                get { return "CapturingPointHideProgress"; }
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.ToClient)
                    throw new Exception("Client-only method");

                _manager.Hud.HideBar();
            }
        }
    }
    #pragma warning restore 659, 660
}
