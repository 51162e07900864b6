/*
 * Holds the capturable points and drives them each frame. On a dedicated server the update
 * advances every enabled point. On a client it picks the first activatable point within 3 units
 * and asks the PointCanBeCaptured delegate whether the local player may take it. If the player
 * faces it within 45 degrees, a "press to capture" label is projected above it. Pressing Interact
 * sends a request to the server and starts a local timed progress bar, which
 * StopPointInteractionClient ends. Points are added only on the server and pushed to initialized
 * players; later joiners receive them through SyncStateWithNewPlayer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using static BelroTo.Sdk.Internals.UI;
using static BelroTo.Sdk.Internals.World;
using Point = BelroTo.Sdk.Gui.Point;
using BelroTo.Sdk;

namespace BelroTo.Mod
{
	internal class NewCapturablePointsManager
	{
		public event PlayerEventHandler PlayerInitialized;

		private CapturablePointsNetworkMessages _networkMessages;

		public List<AbstractNewCapturablePoint> Points = new List<AbstractNewCapturablePoint>();

		/// <summary>
		/// Builds a new filtered list on every access.
		/// </summary>
		public List<ActivatableCapturablePoint> ActivatableCapturablePoints => Points
			.Where(p => p is ActivatableCapturablePoint)
			.Cast<ActivatableCapturablePoint>()
			.ToList();

		public CapturablePointsEvents CapturablePointsEvents = new CapturablePointsEvents();

		/// <summary>
		/// Invoked by the client update without a null check, so it must be assigned before a point
		/// comes into range.
		/// </summary>
		public Func<int, int, bool> PointCanBeCaptured;

		/// <summary>
		/// Next id to hand out; post-increment makes the first id 0. Ids kept via override_id false
		/// do not advance it.
		/// </summary>
		private int _maxId;

		private PhysicsFilter _raycastFilter;

		private Label _activateLabel;

		private ProgressBar _activatingProgressBar;

		public bool IsActivating;

		/// <summary>
		/// Start and finish times in Engine.Time used to compute the bar's fill fraction.
		/// </summary>
		private double _pointInteractionFinish;

		private double _pointInteractionStart;

		public bool SupressPopups = false;

		public NewCapturablePointsManager()
		{
			_networkMessages = new CapturablePointsNetworkMessages();

			BattleEvent.BattleFrameStarted(Update, true);

			// The label, bar and raycast filter exist only on clients; the client branch of Update
			// relies on them.
			if (Network.IsClient)
			{
				_raycastFilter = PhysicsHelper.GetQueryFilter(
					PhysicsObjectFlags.ObjectsAndTerrain,
					PhysicsQueryFlags.None,
					0u,
					PhysicsFilterType.AlwaysHit);

				_activateLabel = new Label
				{
					Text = $"Press {Helper.GetMappingName(MappedInputKey.Interact)} to capture.",
					Size = new Size(350, 75),
					Position = new Point(200, 200),
					ControlStyle = Gui1.Appearances.WindowThinBorderWithMinShadow,
					ForeColor = Color.White,
					Font = Gui1.Appearances.SongStd.Regular(40),
					Dock = DockStyle.None,
					Visible = false,
				};

				_activatingProgressBar = new ProgressBar
				{
					Size = new Size(400, 20),
					Direction = ProgressBarDirection.Horizontal,
					Minimum = 0,
					Maximum = 1,
					ForeColor = Colors.DarkYellow,
					BackColor = Colors.Black,
					Visible = false,
				};

				// Anchored bottom centre, raised by a fifth of the UI height.
				BelroTo.Game.NewGui.Add(_activatingProgressBar, Alignment.BottomCenter, new Padding(0.0f,0.0f,0.0f, UI.Size.Y / 5));

				BelroTo.Game.NewGui.Add(_activateLabel, _activatingProgressBar);
			}
		}

		/// <summary>
		/// Throws on non-servers. With override_id the point gets _maxId, which then increments,
		/// and the point is sent to every player except the server player whose PlayerData is
		/// initialized.
		/// </summary>
		public void AddNewPoint(AbstractNewCapturablePoint capturablePoint, bool override_id = true)
		{
			if (!Network.IsServer)
				throw new Exception("Server-only method");

			if (override_id)
				capturablePoint.Id = _maxId++;
			
			Points.Add(capturablePoint);
			foreach (var player in Network.Players.Where(player => player != Network.ServerPlayer && player.Get<PlayerData>() != null && player.Get<PlayerData>().Initialized))
			{
				capturablePoint.SendToPlayer(player);
			}
		}

		/// <summary>
		/// Returns null or throws when the id is absent; the cast throws InvalidCastException if
		/// the point is not a T.
		/// </summary>
		public T Get<T>(int id, bool returnNullIfNotExist = false) where T : AbstractNewCapturablePoint
		{
			var point = Points.FirstOrDefault(capturablePoint => capturablePoint.Id == id);
			if(point == null)
			{
				if (returnNullIfNotExist)
				{
					return null;
				}
				else
				{
					throw new Exception("Point with id: " + id + " is not found");
				}
			}
			
			return (T) point;
		}

		/// <summary>
		/// Sends every point first, then raises PlayerInitialized so subscribers see a player with
		/// full point state.
		/// </summary>
		public void SyncStateWithNewPlayer(Player player)
		{
			foreach (var point in Points)
			{
				point.SendToPlayer(player);
			}

			PlayerInitialized?.Invoke(player);
		}

		private void Update(float time)
		{
			// Points advance only on a dedicated server, and only while enabled.
			if (Sdk.Internals.Game.IsDedicatedServer)
			{
				for (var index = 0; index < Points.Count; index++)
				{
					if (Points[index].Enabled)
						Points[index].Update(time);
				}
			}

			if (Network.IsClient)
			{
				// Early exit: the label is hidden, and the bar is shown (and its fill refreshed)
				// only while activating and popups are not suppressed.
				if (Network.MyPlayer.Agent == null || !Network.MyPlayer.Agent.IsAlive || IsActivating ||
					!Points.Any(point => point.Enabled && point is ActivatableCapturablePoint))
				{
					_activatingProgressBar.Visible = (IsActivating) && !SupressPopups;

					if (_activatingProgressBar.Visible)
						UpdateProgressBar();

					_activateLabel.Visible = false;
					
					return;
				}

				// Takes the first point in list order within 3.0 units in 2D, not the nearest one.
				var pointNearby = ActivatableCapturablePoints
					.FirstOrDefault(p => GeomHelper.GetDistance2D(p.Prop.Position.Translation, Network.MyPlayer.Agent.Position.Translation) < 3.0);



				if (pointNearby != null && PointCanBeCaptured(pointNearby.Id, Network.MyPlayer.Id))
				{
					// Facing more than 45 degrees away hides the label and returns, which also
					// skips the Interact check below.
					if (GeomHelper.GetAngleDifferenceInDegrees(
							Network.MyPlayer.Agent.Position.Forward,
							(pointNearby.Prop.Position.Translation - Network.MyPlayer.Agent.Position.Translation)
							.Normalize()) > 45.0f)
					{
						_activateLabel.Visible = false;
						return;
					}

					_activateLabel.Visible = !SupressPopups;

					var positionAbove = pointNearby.Prop.Position.Translation + Vector3.Up * 2;
					var screenPoint = new Point(World.View.Project(positionAbove).XY);
					// Project's XY is scaled by UI.Size, e.g. 0.5,0.5 on a 1920x1080 UI gives
					// 960,540.
					_activateLabel.Position = new Point(screenPoint.X * UI.Size.X, screenPoint.Y * UI.Size.Y);
				}
				else
				{
					_activateLabel.Visible = false;
				}

				// Interact resets movement whenever the label is shown, but starts an interaction
				// only while the bar is hidden.
				if (_activateLabel.Visible && MappedInputHandler.KeyClicked(MappedInputKey.Interact, false) &&
					pointNearby != null)
				{
					PlayerControl.ResetMovement();
					if (!_activatingProgressBar.Visible)
						InteractWithPoint(pointNearby.Id);
				}
			}
		}

		/// <summary>
		/// Sends the request before starting the local bar, so the client shows progress without
		/// waiting for the server's answer; the camera look direction stays locked until
		/// StopPointInteractionClient.
		/// </summary>
		public virtual void InteractWithPoint(int pointId)
		{
			CapturablePointsNetworkMessages.PointInteractionRequest.SendToServer(pointId);

			var point = ActivatableCapturablePoints.FirstOrDefault(p => p.Id == pointId);
			StartInteractionWithPoint(point.ActivatingDuration);
			Camera.LookDirectionLocked = true;
		}

		/// <summary>
		/// Undoes StartInteractionWithPoint and stops the agent's special action, if an agent
		/// exists.
		/// </summary>
		public void StopPointInteractionClient()
		{
			Network.MyPlayer.Agent?.Get<HumanAgentData>().Combat.SpecificCombat.StopSpecialAction();
			_activatingProgressBar.Visible = false;
			IsActivating = false;
			Camera.LookDirectionLocked = false;
		}

		public void StartInteractionWithPoint(double duration)
		{
			_activatingProgressBar.Value = 0;
			_pointInteractionStart = Engine.Time;
			_pointInteractionFinish = Engine.Time + duration;
			_activatingProgressBar.Visible = true;
			_activateLabel.Visible = false;

			IsActivating = true;
		}

		/// <summary>
		/// Elapsed fraction clamped to 0..1; e.g. start 10, finish 14, time 12 gives 0.5.
		/// </summary>
		protected virtual void UpdateProgressBar()
		{
			_activatingProgressBar.Value = Mathf.Saturate(
				(float) ((Engine.Time - _pointInteractionStart) / (_pointInteractionFinish - _pointInteractionStart)));
		}
	}
}
