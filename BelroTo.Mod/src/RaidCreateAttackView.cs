/*
 * Builds and runs a form for scheduling either a fief attack or an army ambush. The constructor
 * lays out labels, two read-only combo boxes for date and time, two multiline text boxes and two
 * buttons. SetButtonCallbacks must then be called to attach the button handlers and the text
 * listeners. Edits to the troop count and the two messages are not checked at once. Each listener
 * hands a validation method to BattleEvent.BattleFrameStarted with true, and that method's first
 * step is the same call with false, before it strips or limits the text; the Set methods fill the
 * fields for a chosen target and the Get methods read back what the user entered.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Sdk.Internals;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Gui;
using BelroTo.Common.Battlegrounds.Dto;
using Color = BelroTo.Sdk.Color;

namespace BelroTo.Mod
{
	public class RaidCreateAttackView : AbstractBattleCreateView
	{
		/// <summary>
		/// Positions are absolute within a 634.5 by 590 window, and y grows upward: the
		/// Top-anchored title sits at 552 while the Bottom-anchored buttons sit at 21. The form
		/// rows step down by 32 units, from troops at 482 through target (450), region (418),
		/// duration (386), date (354) and time (322) to the timezone line at 290.
		/// </summary>
		public RaidCreateAttackView()
		{
			ControlStyle = Appearances.WindowThinBorderWithBar;
			Size = new Size(634.516968f, 589.950989f);
			ContentMargin = new Padding(0f, 0f, 0f, 0f);
			Anchor = AnchorStyle.None;
			
			// The title text is replaced by SetObjective and SetAmbushTarget, so this starting
			// value only shows until one of them runs.
			Title = new Label();
			Title.Size = new Size(240f, 23f);
			Title.Position = new global::BelroTo.Sdk.Gui.Point(206.508484f, 552.450989f);
			Title.Anchor = AnchorStyle.Top;
			Title.Text = "ATTACK FIEF";
			Title.Font = Appearances.SongStd.Regular(20f);
			Title.ForeColor = new Color(255, 255, 255, 255);
			Title.BackColor = new Color(0, 255, 255, 255);
			Title.TextSizing = TextSizing.Crop;
			Title.TextAlign = Alignment.MiddleCenter;
			Children.Add(Title);
			
			TroopsLabel = new Label();
			TroopsLabel.Size = new Size(159f, 27f);
			TroopsLabel.Position = new global::BelroTo.Sdk.Gui.Point(35.5f, 482.450989f);
			TroopsLabel.Anchor = AnchorStyle.Top | AnchorStyle.Left;
			TroopsLabel.Text = "TROOPS";
			TroopsLabel.Font = Appearances.SongStd.Regular(20f);
			TroopsLabel.ForeColor = new Color(255, 255, 255, 255);
			TroopsLabel.BackColor = new Color(0, 255, 255, 255);
			TroopsLabel.TextSizing = TextSizing.Crop;
			TroopsLabel.TextAlign = Alignment.MiddleLeft;
			Children.Add(TroopsLabel);
			
			// Troops is a Label holding the count that GetTroops parses; its starting text of 100
			// stays until SetTroops or an edit replaces it, and ValidateTroopsText strips
			// everything but digits from it.
			Troops = new Label();
			Troops.Size = new Size(82f, 27f);
			Troops.Position = new global::BelroTo.Sdk.Gui.Point(201.5f, 482.450989f);
			Troops.Anchor = AnchorStyle.Top | AnchorStyle.Left;
			Troops.Text = "100";
			Troops.Font = Appearances.SongStd.Regular(20f);
			Troops.ForeColor = new Color(255, 255, 255, 255);
			Troops.TextSizing = TextSizing.Crop;
			Troops.TextAlign = Alignment.MiddleLeft;
			Children.Add(Troops);
			
			RegionLabel = new Label();
			RegionLabel.Size = new Size(134f, 27f);
			RegionLabel.Position = new global::BelroTo.Sdk.Gui.Point(35.5f, 418.450989f);
			RegionLabel.Anchor = AnchorStyle.Top | AnchorStyle.Left;
			RegionLabel.Text = "CLAN REGION";
			RegionLabel.Font = Appearances.SongStd.Regular(20f);
			RegionLabel.ForeColor = new Color(255, 255, 255, 255);
			RegionLabel.BackColor = new Color(0, 255, 255, 255);
			RegionLabel.TextSizing = TextSizing.Crop;
			RegionLabel.TextAlign = Alignment.MiddleLeft;
			Children.Add(RegionLabel);
			
			// Region shows placeholder text until SetRegion replaces it; GetRegion reads this same
			// text back, so a view whose region was never set returns the placeholder.
			Region = new Label();
			Region.Size = new Size(107.379997f, 27f);
			Region.Position = new global::BelroTo.Sdk.Gui.Point(201.5f, 418.450989f);
			Region.Anchor = AnchorStyle.Top | AnchorStyle.Left;
			Region.Text = "Region Name";
			Region.Font = Appearances.SongStd.Regular(20f);
			Region.ForeColor = new Color(255, 255, 255, 255);
			Region.BackColor = new Color(0, 0, 0, 0);
			Region.TextSizing = TextSizing.Crop;
			Region.TextAlign = Alignment.MiddleLeft;
			Children.Add(Region);
			
			DateLabel = new Label();
			DateLabel.Size = new Size(134f, 27f);
			DateLabel.Position = new global::BelroTo.Sdk.Gui.Point(35.5f, 354.450989f);
			DateLabel.Anchor = AnchorStyle.Top | AnchorStyle.Left;
			DateLabel.Text = "DATE";
			DateLabel.Font = Appearances.SongStd.Regular(20f);
			DateLabel.ForeColor = new Color(255, 255, 255, 255);
			DateLabel.BackColor = new Color(0, 255, 255, 255);
			DateLabel.TextSizing = TextSizing.Crop;
			DateLabel.TextAlign = Alignment.MiddleLeft;
			Children.Add(DateLabel);
			
			// Date is read-only and no items are added here; other code reaches it only through
			// GetDateField. Anchored Left and Right so it stretches with the window: 200.5 plus
			// 404.017 ends at 604.517, leaving a 30-unit right margin in the 634.517-wide window.
			Date = new ComboBox(Appearances.ComboBox);
			Date.Size = new Size(404.017f, 27f);
			Date.Position = new global::BelroTo.Sdk.Gui.Point(200.5f, 354.450989f);
			Date.Anchor = AnchorStyle.Top | AnchorStyle.Left | AnchorStyle.Right;
			Date.Text = "";
			Date.Font = Appearances.SongStd.Regular(20f);
			Date.ForeColor = new Color(255, 255, 255, 255);
			Date.BackColor = new Color(0, 0, 0, 0);
			Date.ReadOnly = true;
			Date.DropDownHeight = 220f;
			Children.Add(Date);
			
			TimeLabel = new Label();
			TimeLabel.Size = new Size(134f, 27f);
			TimeLabel.Position = new global::BelroTo.Sdk.Gui.Point(35.5f, 322.450989f);
			TimeLabel.Anchor = AnchorStyle.Top | AnchorStyle.Left;
			TimeLabel.Text = "LOCAL TIME";
			TimeLabel.Font = Appearances.SongStd.Regular(20f);
			TimeLabel.ForeColor = new Color(255, 255, 255, 255);
			TimeLabel.BackColor = new Color(0, 255, 255, 255);
			TimeLabel.TextSizing = TextSizing.Crop;
			TimeLabel.TextAlign = Alignment.MiddleLeft;
			Children.Add(TimeLabel);
			
			// Same setup as Date one row lower, and reached through GetTimeField.
			Time = new ComboBox(Appearances.ComboBox);
			Time.Size = new Size(404.017f, 27f);
			Time.Position = new global::BelroTo.Sdk.Gui.Point(199.5f, 322.450989f);
			Time.Anchor = AnchorStyle.Top | AnchorStyle.Left | AnchorStyle.Right;
			Time.Text = "";
			Time.Font = Appearances.SongStd.Regular(20f);
			Time.ForeColor = new Color(255, 255, 255, 255);
			Time.BackColor = new Color(0, 0, 0, 0);
			Time.ReadOnly = true;
			Time.DropDownHeight = 220f;
			Children.Add(Time);
			
			// No Click handler is attached here; SetOnScheduleButtonClicked adds them and records
			// each in ScheduleButtonEventHandlers.
			ScheduleButton = new Button(Appearances.HudButtonSmall);
			ScheduleButton.Size = new Size(134f, 54f);
			ScheduleButton.Position = new global::BelroTo.Sdk.Gui.Point(35.5f, 21f);
			ScheduleButton.Anchor = AnchorStyle.Bottom | AnchorStyle.Left;
			ScheduleButton.Text = "SCHEDULE";
			ScheduleButton.Font = Appearances.SongStd.Regular(20f);
			ScheduleButton.ForeColor = new Color(255, 255, 255, 255);
			ScheduleButton.TextSizing = TextSizing.Crop;
			ScheduleButton.TextAlign = Alignment.TopCenter;
			Children.Add(ScheduleButton);
			
			// Anchored to the bottom-right corner; 471.517 plus 134 ends at 605.517, level with
			// the right edge of the wide fields within a unit.
			CancelButton = new Button(Appearances.HudButtonSmall);
			CancelButton.Size = new Size(134f, 54f);
			CancelButton.Position = new global::BelroTo.Sdk.Gui.Point(471.516968f, 21f);
			CancelButton.Anchor = AnchorStyle.Bottom | AnchorStyle.Right;
			CancelButton.Text = "CANCEL";
			CancelButton.Font = Appearances.SongStd.Regular(20f);
			CancelButton.ForeColor = new Color(255, 255, 255, 255);
			CancelButton.TextSizing = TextSizing.Crop;
			CancelButton.TextAlign = Alignment.TopCenter;
			Children.Add(CancelButton);
			
			// SetTimeZone replaces this text with the zone name and shows the label, and
			// DisableDateAndTime hides it.
			TimeZoneLabel = new Label();
			TimeZoneLabel.Size = new Size(268f, 27f);
			TimeZoneLabel.Position = new global::BelroTo.Sdk.Gui.Point(201.5f, 290.450989f);
			TimeZoneLabel.Anchor = AnchorStyle.Top | AnchorStyle.Left;
			TimeZoneLabel.Text = "Timezone";
			TimeZoneLabel.Font = Appearances.SongStd.Regular(20f);
			TimeZoneLabel.ForeColor = new Color(255, 255, 255, 255);
			TimeZoneLabel.BackColor = new Color(0, 255, 255, 255);
			TimeZoneLabel.TextSizing = TextSizing.Crop;
			TimeZoneLabel.TextAlign = Alignment.MiddleLeft;
			Children.Add(TimeZoneLabel);
			
			ObjectiveLabel = new Label();
			ObjectiveLabel.Size = new Size(134f, 27f);
			ObjectiveLabel.Position = new global::BelroTo.Sdk.Gui.Point(35.5f, 450.450989f);
			ObjectiveLabel.Anchor = AnchorStyle.Top | AnchorStyle.Left;
			ObjectiveLabel.Text = "TARGET";
			ObjectiveLabel.Font = Appearances.SongStd.Regular(20f);
			ObjectiveLabel.ForeColor = new Color(255, 255, 255, 255);
			ObjectiveLabel.BackColor = new Color(0, 255, 255, 255);
			ObjectiveLabel.TextSizing = TextSizing.Crop;
			ObjectiveLabel.TextAlign = Alignment.MiddleLeft;
			Children.Add(ObjectiveLabel);
			
			Objective = new Label();
			Objective.Size = new Size(404.017f, 27f);
			Objective.Position = new global::BelroTo.Sdk.Gui.Point(201.5f, 450.450989f);
			Objective.Anchor = AnchorStyle.Top | AnchorStyle.Left | AnchorStyle.Right;
			Objective.Text = "Objective Name";
			Objective.Font = Appearances.SongStd.Regular(20f);
			Objective.ForeColor = new Color(255, 255, 255, 255);
			Objective.BackColor = new Color(0, 0, 0, 0);
			Objective.TextSizing = TextSizing.Crop;
			Objective.TextAlign = Alignment.MiddleLeft;
			Children.Add(Objective);
			
			BattleLengthLabel = new Label();
			BattleLengthLabel.Size = new Size(159f, 27f);
			BattleLengthLabel.Position = new global::BelroTo.Sdk.Gui.Point(35.5f, 386.450989f);
			BattleLengthLabel.Anchor = AnchorStyle.Top | AnchorStyle.Left;
			BattleLengthLabel.Text = "MAX DURATION";
			BattleLengthLabel.Font = Appearances.SongStd.Regular(20f);
			BattleLengthLabel.ForeColor = new Color(255, 255, 255, 255);
			BattleLengthLabel.BackColor = new Color(0, 255, 255, 255);
			BattleLengthLabel.TextSizing = TextSizing.Crop;
			BattleLengthLabel.TextAlign = Alignment.MiddleLeft;
			Children.Add(BattleLengthLabel);
			
			// 30 minutes is the value SetObjective keeps for an unoccupied target and
			// SetAmbushTarget always uses.
			BattleLength = new Label();
			BattleLength.Size = new Size(107f, 27f);
			BattleLength.Position = new global::BelroTo.Sdk.Gui.Point(201.5f, 386.450989f);
			BattleLength.Anchor = AnchorStyle.Top | AnchorStyle.Left;
			BattleLength.Text = "30 minutes";
			BattleLength.Font = Appearances.SongStd.Regular(20f);
			BattleLength.ForeColor = new Color(255, 255, 255, 255);
			BattleLength.BackColor = new Color(0, 0, 0, 0);
			BattleLength.TextSizing = TextSizing.Crop;
			BattleLength.TextAlign = Alignment.MiddleLeft;
			Children.Add(BattleLength);
			
			SignUpMessageLabel = new Label();
			SignUpMessageLabel.Size = new Size(134f, 23f);
			SignUpMessageLabel.Position = new global::BelroTo.Sdk.Gui.Point(35.5f, 260.450989f);
			SignUpMessageLabel.Anchor = AnchorStyle.Top | AnchorStyle.Left;
			SignUpMessageLabel.Text = "SIGN UP TEXT";
			SignUpMessageLabel.Font = Appearances.SongStd.Regular(20f);
			SignUpMessageLabel.ForeColor = new Color(255, 255, 255, 255);
			SignUpMessageLabel.BackColor = new Color(0, 255, 255, 255);
			SignUpMessageLabel.TextSizing = TextSizing.Crop;
			SignUpMessageLabel.TextAlign = Alignment.MiddleLeft;
			Children.Add(SignUpMessageLabel);
			
			// The box spans y 196.45 to 283.45, so its top edge lines up with the sign-up label,
			// which runs from 260.45 to 283.45.
			SignUpMessage = new TextBox(Appearances.TextBox);
			SignUpMessage.Size = new Size(403.017f, 87f);
			SignUpMessage.Position = new global::BelroTo.Sdk.Gui.Point(201.5f, 196.450989f);
			SignUpMessage.Anchor = AnchorStyle.Top | AnchorStyle.Left | AnchorStyle.Right;
			SignUpMessage.Text = "";
			SignUpMessage.Font = Appearances.SongStd.Regular(20f);
			SignUpMessage.ForeColor = new Color(255, 255, 255, 255);
			SignUpMessage.BackColor = new Color(0, 0, 0, 0);
			SignUpMessage.Multiline = true;
			SignUpMessage.TextAlign = Alignment.MiddleLeft;
			Children.Add(SignUpMessage);
			
			TeamMessageLabel = new Label();
			TeamMessageLabel.Size = new Size(134f, 23f);
			TeamMessageLabel.Position = new global::BelroTo.Sdk.Gui.Point(35.5f, 153.450989f);
			TeamMessageLabel.Anchor = AnchorStyle.Top | AnchorStyle.Left;
			TeamMessageLabel.Text = "TEAM TEXT";
			TeamMessageLabel.Font = Appearances.SongStd.Regular(20f);
			TeamMessageLabel.ForeColor = new Color(255, 255, 255, 255);
			TeamMessageLabel.BackColor = new Color(0, 255, 255, 255);
			TeamMessageLabel.TextSizing = TextSizing.Crop;
			TeamMessageLabel.TextAlign = Alignment.MiddleLeft;
			Children.Add(TeamMessageLabel);
			
			// The team box spans 89.45 to 176.45, topping out level with its label's upper edge at
			// 153.45 plus 23.
			TeamMessage = new TextBox(Appearances.TextBox);
			TeamMessage.Size = new Size(403.017f, 87f);
			TeamMessage.Position = new global::BelroTo.Sdk.Gui.Point(200.5f, 89.450989f);
			TeamMessage.Anchor = AnchorStyle.Top | AnchorStyle.Left | AnchorStyle.Right;
			TeamMessage.Text = "";
			TeamMessage.Font = Appearances.SongStd.Regular(20f);
			TeamMessage.ForeColor = new Color(255, 255, 255, 255);
			TeamMessage.BackColor = new Color(0, 0, 0, 0);
			TeamMessage.Multiline = true;
			TeamMessage.TextAlign = Alignment.MiddleLeft;
			Children.Add(TeamMessage);

		}
	
		/// <summary>
		/// Attaches handler to the schedule button's Click and records it in
		/// ScheduleButtonEventHandlers, which is what lets handlers be detached later. With
		/// removeAllExisting true, the default, every recorded handler is detached first, so
		/// passing null just clears the button. With false, only an earlier copy of the same
		/// handler is detached, so calling twice with h leaves one subscription and one entry
		/// rather than two.
		/// </summary>
		public void SetOnScheduleButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
		{
			// Handlers are tracked manually so that old ones can be removed before new ones are attached.
			if (removeAllExisting)
			{
				// The loop only changes the event and the list is cleared after it; removing from
				// the list inside the foreach would throw.
				foreach (var existingHandler in ScheduleButtonEventHandlers)
				{
					// Remove it!
					ScheduleButton.Click -= existingHandler;
				}
				
				ScheduleButtonEventHandlers.Clear();
			}
			else if (ScheduleButtonEventHandlers.Contains(handler))
			{
				ScheduleButton.Click -= handler;
				ScheduleButtonEventHandlers.Remove(handler);
			}
			
			// A null handler is never added, so the list holds only real subscriptions; with
			// removeAllExisting false, a null call changes nothing.
			if (handler != null)
			{
				ScheduleButton.Click += handler;
				ScheduleButtonEventHandlers.Add(handler);
			}
		}
		
		/// <summary>
		/// Same rules as SetOnScheduleButtonClicked, applied to the cancel button and
		/// CancelButtonEventHandlers.
		/// </summary>
		public void SetOnCancelButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
		{
			// Same as above function, preventing adding handles over again without deleting old ones.
			if (removeAllExisting)
			{
				foreach (var existingHandler in CancelButtonEventHandlers)
				{
					// Remove it!
					CancelButton.Click -= existingHandler;
				}
				
				CancelButtonEventHandlers.Clear();
			}
			else if (CancelButtonEventHandlers.Contains(handler))
			{
				CancelButton.Click -= handler;
				CancelButtonEventHandlers.Remove(handler);
			}
			
			if (handler != null)
			{
				CancelButton.Click += handler;
				CancelButtonEventHandlers.Add(handler);
			}
		}
		
		/// <summary>
		/// Both calls use removeAllExisting true, so any earlier schedule and cancel handlers are
		/// replaced, not stacked, before the text listeners are subscribed.
		/// </summary>
		public override void SetButtonCallbacks(ControlEventHandler onSchedule, ControlEventHandler onCancel)
		{
			SetOnScheduleButtonClicked(onSchedule);
			SetOnCancelButtonClicked(onCancel);
			
			Troops.TextChanged += TroopsTextChanged;
			SignUpMessage.TextChanged += OnTextChanged;
			TeamMessage.TextChanged += OnTextChanged;
		}

		/// <summary>
		/// Shared listener for both message boxes; the sender reference picks which validator to
		/// schedule, and a sender that is neither box schedules nothing.
		/// </summary>
		private void OnTextChanged(Control sender)
		{
			if (sender == SignUpMessage)
			{
				BattleEvent.BattleFrameStarted(ValidateSignUpMessage, true);
			}
			if (sender == TeamMessage)
			{
				BattleEvent.BattleFrameStarted(ValidateTeamMessage, true);
			}
		}
		
		/// <summary>
		/// Called through BattleEvent.BattleFrameStarted; the float parameter is unused and only
		/// fits the callback signature. Its first step passes itself with false, pairing the true
		/// passed from OnTextChanged.
		/// </summary>
		private void ValidateSignUpMessage(float time)
		{
			BattleEvent.BattleFrameStarted(ValidateSignUpMessage, false);
			// OnTextChanged is detached around LimitWordSize so any text change LimitWordSize
			// makes does not schedule this validator again, then reattached so later user edits
			// are still checked.
			SignUpMessage.TextChanged -= OnTextChanged;
			SignUpMessage.LimitWordSize(140, 25);
			SignUpMessage.TextChanged += OnTextChanged;
		}
		
		/// <summary>
		/// Mirrors ValidateSignUpMessage for the team box, with the same LimitWordSize arguments.
		/// </summary>
		private void ValidateTeamMessage(float time)
		{
			BattleEvent.BattleFrameStarted(ValidateTeamMessage, false);
			TeamMessage.TextChanged -= OnTextChanged;
			TeamMessage.LimitWordSize(140, 25);
			TeamMessage.TextChanged += OnTextChanged;
		}
		
		/// <summary>
		/// Defers the digit filter to ValidateTroopsText instead of editing Troops inside its own
		/// TextChanged handler.
		/// </summary>
		private void TroopsTextChanged(Control sender)
		{
			BattleEvent.BattleFrameStarted(ValidateTroopsText, true);
		}

		private void ValidateTroopsText(float time)
		{
			BattleEvent.BattleFrameStarted(ValidateTroopsText, false);
			// char.IsDigit keeps every Unicode decimal digit, so "1a2-3" becomes "123"; digits
			// outside 0-9 survive the filter but make int.TryParse in GetTroops fail and return 0.
			var newText = new string(Troops.Text.Where(c => char.IsDigit(c)).ToArray());
			
			// Writes only when something was removed; if the write raises TextChanged again, the
			// next pass finds nothing to strip, so the cycle ends after at most one extra round.
			if (newText != Troops.Text) Troops.Text = newText;
		}

		/// <summary>
		/// Exposes the combo box itself rather than its value, so callers fill and read its items
		/// directly.
		/// </summary>
		public override ComboBox GetDateField()
		{
			return Date;
		}
		public override ComboBox GetTimeField()
		{
			return Time;
		}

		public override void SetRegion(string region)
		{
			Region.Text = region;
		}

		/// <summary>
		/// Makes the timezone line visible again after DisableDateAndTime hid it, but does not
		/// re-enable the Date and Time boxes.
		/// </summary>
		public override void SetTimeZone(string zone)
		{
			TimeZoneLabel.Text = zone;
			TimeZoneLabel.Visible = true;
		}
		public override void DisableDateAndTime()
		{
			Time.Enabled = false;
			Date.Enabled = false;
			TimeZoneLabel.Visible = false;
		}
		public override string GetRegion()
		{
			return Region.Text;
		}

		/// <summary>
		/// Adds nothing to the base behaviour.
		/// </summary>
		public override void SetDefaults()
		{
			base.SetDefaults();
		}
		
		/// <summary>
		/// The duration reads 1 hour only when objective.Status exists and has an OccupyingClan; a
		/// null Status gives 30 minutes through the ?. operator, while a null objective throws at
		/// objective.Name.
		/// </summary>
		public void SetObjective(MapObjectiveDto objective)
		{
			Objective.Text = objective.Name;
			BattleLength.Text = objective.Status?.OccupyingClan != null ? "1 hour" : "30 minutes";
			// Resets the title that SetAmbushTarget may have changed, so one view can switch
			// between both modes.
			Title.Text = "ATTACK FIEF";
		}
		
		/// <summary>
		/// Ambush targets are passed by name only and always get the 30-minute duration.
		/// </summary>
		public void SetAmbushTarget(string name)
		{
			Objective.Text = name;
			BattleLength.Text = "30 minutes";
			Title.Text = "AMBUSH ARMY";
		}

		/// <summary>
		/// Returns 0 when the text is empty or its digits exceed int.MaxValue. int.TryParse leaves
		/// troops at 0 on failure, and the digit filter means a negative value can't be typed.
		/// </summary>
		public int GetTroops()
		{
			int troops=0;
			int.TryParse(Troops.Text,out troops);
			return troops;
		}

		/// <summary>
		/// ToString writes a minus sign for a negative count, which the digit filter removes if a
		/// validation pass runs after the change.
		/// </summary>
		public void SetTroops(int troops)
		{
			Troops.Text = troops.ToString();
		}

		/// <summary>
		/// Returns the text as it stands, which may not yet reflect LimitWordSize if read before
		/// the deferred validation pass has run.
		/// </summary>
		public string GetSignUpMessage()
		{
			return SignUpMessage.Text;
		}

		public string GetTeamMessage()
		{
			return TeamMessage.Text;
		}
		
		/// <summary>
		/// The controls are created only in the constructor and never replaced, so the references
		/// handed out by GetDateField and GetTimeField stay valid for the life of the view.
		/// </summary>
		private Label Title;
		private Label TroopsLabel;
		private Label Troops;
		private Label RegionLabel;
		private Label Region;
		private Label DateLabel;
		private global::BelroTo.Sdk.Gui.ComboBox Date;
		private Label TimeLabel;
		private global::BelroTo.Sdk.Gui.ComboBox Time;
		private Button ScheduleButton;
		private Button CancelButton;
		private Label TimeZoneLabel;
		private Label ObjectiveLabel;
		private Label Objective;
		private Label BattleLengthLabel;
		private Label BattleLength;
		private Label SignUpMessageLabel;
		private global::BelroTo.Sdk.Gui.TextBox SignUpMessage;
		private Label TeamMessageLabel;
		private global::BelroTo.Sdk.Gui.TextBox TeamMessage;
		/// <summary>
		/// Mirror what is currently attached to each button's Click so the Set methods can detach
		/// handlers later; each list must change only alongside the matching += or -=.
		/// </summary>
		private List<ControlEventHandler> ScheduleButtonEventHandlers = new List<ControlEventHandler>();
		private List<ControlEventHandler> CancelButtonEventHandlers = new List<ControlEventHandler>();
	}
}
