/*
 * Draws one capture point on the raid map as a clickable label, rebuilding its image from a
 * capture state that is pushed in through SetState and read back by RaidPointConnection. Each Draw
 * pass clears the container and then stacks its layers: a backing material, the point's letter, an
 * optional overlay for surrounding contested points, a blinking nearby-team icon and, while
 * attackers contest the point, a capture progress bar. Draw runs on creation, on every control
 * update and at the start of every game frame. Clicking forwards the point id to the client, and
 * pressing the call-to-action key while hovering sends a ping for it.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using static BelroTo.Mod.BelroTo;



namespace BelroTo.Mod
{
	public class RaidCapturePointButton : Label

	{

		/// <summary>
		/// Backing materials chosen by state in Draw; the two home-base materials replace the
		/// normal ones only when the point is that team's base.
		/// </summary>
		private Material _attackerBaseMaterial = Assets.Get<Material>("/mod/ui/seige_mode/attacker_home");
		private Material _defenderBaseMaterial = Assets.Get<Material>("/mod/ui/seige_mode/defender_home");
		private Material _attackerContestedMaterial = Assets.Get<Material>("/mod/ui/seige_mode/attacker_capturepoint");
		private Material _attackerCapturedMaterial = Assets.Get<Material>("/mod/ui/seige_mode/attacker_locked_capturepoint");
		private Material _defenderContestedMaterial = Assets.Get<Material>("/mod/ui/seige_mode/defender_capturepoint");
		private Material _assaultedMaterial = Assets.Get<Material>("/mod/ui/seige_mode/contested_capturepoint");

		/// <summary>
		/// Nearby-team markers; which one shows depends on the point's holder and whether attackers
		/// are contesting it.
		/// </summary>
		private Material _defendersNearbyIcon = Assets.Get<Material>("/mod/ui/seige_mode/enemy_point_blue_m");
		private Material _attackersNearbyIcon = Assets.Get<Material>("/mod/ui/seige_mode/enemy_point");

		/// <summary>
		/// Completed with the surrounding contested count, so a count of 2 loads the asset named
		/// with this prefix plus "2".
		/// </summary>
		private string contested_pieces_path = "/mod/ui/seige_mode/spawn timer ";

		/// <summary>
		/// The letter asset path is this prefix, the lower-cased point name and "_m", so a point
		/// named "B" loads ".../alphabet/b_m".
		/// </summary>
		private string _pointNamePath = "/mod/ui/seige_mode/alphabet/";
		private string _pointNameTag = "_m";


		private static Material _basicMaterial = Assets.Get<Material>("core/default");
		private static Material _barBackingMaterial = Assets.Get<Material>("/mod/ui/seige_mode/capturepoint_progressbar");

		public int PointId;

		private bool hovered = false;

		/// <summary>
		/// Re-read through the raid's manager on each access, so Draw always sees the manager's
		/// current list.
		/// </summary>
		private List<ActivatableCapturablePoint> points { get { return Raid.NewCapturablePointsManager.ActivatableCapturablePoints; } }

		/// <summary>
		/// Capture bar fills: the attacker colour grows from the left over a full-width strip in
		/// the defender colour.
		/// </summary>
		public Color AttackersBarColour = new Color(4284823881);
		public Color DefendersBarColour = new Color(4282274408);

		/// <summary>
		/// The frame hook makes the control redraw and check the ping key every frame, even when
		/// the GUI does not call OnUpdate.
		/// </summary>
		public RaidCapturePointButton(int point_id)
		{
			Anchor = AnchorStyle.None;
			this.PointId = point_id;
			this.Size = new Size(BASE_WIDTH, BASE_HEIGHT);
			Click += OnButtonClick;
			Text = "";
			Font = Appearances.SongStd.Regular(30);
			ForeColor = RaidGamemode.RaidGold;
			TextAlign = Alignment.CenterMiddle;
			Padding = new Padding();
			Margin = new Padding();
			BattleEvent.GameFrameStarted(UpdateControl);
		}

		private const float BASE_WIDTH = 100;
		private const float BASE_HEIGHT = 100;

		/// <summary>
		/// Only changed through SetState; Draw reads it on every pass.
		/// </summary>
		private RaidCaptureState _currentState;

		public RaidCaptureState GetState()
		{
			return this._currentState;
		}

		public void SetState(RaidCaptureState cap_state)
		{
			this._currentState = cap_state;
		}



		/// <summary>
		/// A ping needs the key press, visibility and the hover flag kept by OnMouseEnter and
		/// OnMouseLeave.
		/// </summary>
		private void UpdateControl(float time)
		{
			Draw();

			if (MappedInputHandler.KeyClicked(MappedInputKey.Call_To_Action) && Visible && hovered)
			{
				Raid.PingsManager.OnPingSent(true, PointId);
			}
		}

		protected override void OnCreate()
		{
			base.OnCreate();
			Draw();
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();
			Draw();

		}

		protected override void OnMouseEnter()
		{
			this.hovered = true;
			base.OnMouseEnter();
		}

		protected override void OnMouseLeave()
		{
			this.hovered = false;
			base.OnMouseLeave();
		}

		private void Draw()
		{
			// The frame hook can call Draw before the control has a container, so drawing is
			// skipped until one exists.
			if (this.ControlContainer == null) {
				return;
			}

			// Live point data, used below for the surrounded icon and the capture timer.
			ActivatableCapturablePoint point = points.FirstOrDefault(p => (p.Id == PointId));
			// The layers fill the whole control, so horizontal offsets work out to 0 and the
			// vertical one to (100 - 100 - 6) / 2 = -3 at the base size.
			float bar_width = Size.Width;
			float bar_height = Size.Height;

			// Clearing first keeps each redraw from stacking on the parts of the previous one.
			this.ControlContainer.ClearParts();


			Material backing_material = new Material();
			Color backingColour;
			bool is_attackers_base;
			bool is_defenders_base;
			Material raid_select;

			backingColour = Color.White.Alpha(255);
			is_attackers_base = RaidGamemode.IsAttackersBase(PointId);
			is_defenders_base = RaidGamemode.IsDefendersBase(PointId);

			// A state without a case here keeps the freshly constructed Material as its backing.
			switch (_currentState)
			{
				case RaidCaptureState.AttackerContested:
					backing_material = _attackerContestedMaterial;
					break;
				case RaidCaptureState.AttackerCaptured:
					backing_material = is_attackers_base ? _attackerBaseMaterial : _attackerCapturedMaterial;
					break;
				case RaidCaptureState.DefenderContested:
					backing_material = is_defenders_base ? _defenderBaseMaterial : _defenderContestedMaterial;
					break;
				case RaidCaptureState.Assaulted:
					backing_material = _assaultedMaterial;
					break;
			}

			//OVERLAY ICON AND COLOUR
			this.ControlContainer.AddPart(backing_material,backingColour, (Size.Width - bar_width) / 2, (Size.Height - bar_height - 6) / 2, bar_width, bar_height, 0, 0.6f);

			//POINT LETTER
			raid_select = Assets.Get<Material>(_pointNamePath + RaidGamemode.GetPointName(PointId).ToLower() + _pointNameTag);
			this.ControlContainer.AddPart(raid_select, Color.White, (Size.Width - bar_width) / 2, (Size.Height - bar_height - 6) / 2, bar_width, bar_height, 0, 0.7f);



			//CONTESTED NODES
			if (_currentState == RaidCaptureState.DefenderContested && Raid.Client.Type != RaidType.Field && Raid.Client.Type != RaidType.Forest)
			{
				// The count selects the numbered overlay, tinted red when the point is fully
				// surrounded; RaidRespawnManager.AddRespawn uses the same two values to lengthen
				// defender respawns.
				var contested_pieces = Raid.Client.AdjacencyMap.NumberOfSurroundingContestedPoints(PointId);
				var isfully = Raid.Client.AdjacencyMap.FullySurrounded(PointId);
				if (contested_pieces > 0)
				{
					
					var contested_asset = Assets.Get<Material>(contested_pieces_path + contested_pieces.ToString());
					this.ControlContainer.AddPart(contested_asset, isfully ? Color.Red : Color.White, (Size.Width - bar_width) / 2, (Size.Height - bar_height - 6) / 2, bar_width, bar_height, 0, 0.8f);
				}
			}

			// While attackers contest, the icon follows the holder's team; otherwise it follows
			// the team opposite the holder. It is added only while the flash timer is below 0.8,
			// so it blinks.
			if (point.FlagIsSurrounded())
			{
				var icon = _currentState == RaidCaptureState.AttackerContested ? (point.TeamHolder.Id == RaidGamemode.AttackersTeam.Id ? _attackersNearbyIcon : _defendersNearbyIcon) : (RaidGamemode.GetOppositeTeamId(point.TeamHolder.Id) == RaidGamemode.AttackersTeam.Id ? _attackersNearbyIcon : _defendersNearbyIcon);
				if(Raid.Client.GetFlashTimer() < 0.8f)
					this.ControlContainer.AddPart(icon, Color.White, Size.Width/2, Size.Height / 2, 30f, 30f, 0, 0.9f);
			}



			if (_currentState == RaidCaptureState.AttackerContested)
			{
				// Bar height follows ScaleFactor rather than the control's current Size.
				float barHeight = BASE_WIDTH * ScaleFactor * 0.15714286f;
				// Progress is 1 minus remaining time over total capture time, clamped to 0..1:
				// with a 20 s capture and ClientCapTime 15 s ahead of World.Time, 1 - 15/20 =
				// 0.25, giving a 25-wide attacker fill on a 100-wide bar.
				float barProgress = Mathf.Clamp(1 - ((point.ClientCapTime - (float)World.Time) / Raid.GetCapturePointTime()), 0, 1);

				float scaledBarWidth = bar_width * barProgress;


				//Back
				this.ControlContainer.AddPart(_barBackingMaterial, Color.White, -2, -2, bar_width + 4, barHeight + 4, 0, 0.85f);

				this.ControlContainer.AddPart(_basicMaterial, DefendersBarColour, (Size.Width - bar_width) / 2, 0, bar_width, barHeight, 0, 0.9f);


				//Left
				this.ControlContainer.AddPart(_basicMaterial, AttackersBarColour, 0, 0, scaledBarWidth, barHeight, 0, 1);

			}
		}
		/// <summary>
		/// The client handles the click; the button only passes its point id.
		/// </summary>
		private void OnButtonClick(Control sender)
		{
			Raid.Client.OnPointButtonClicked(PointId);
		}
	}

}
