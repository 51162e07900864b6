/*
 * Builds the raid objective window as a fixed layout: a title, a row of column headings, an
 * objective list below them, and two lower lines for available troops and a status message. Each
 * child is created in the constructor, styled with the same font family and mostly white text on a
 * transparent background, then added to Children.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
	public class RaidObjectiveListView : Control
	{
		private Label Title;
		private Label ObjectiveLabel;
		private Label MinTroopsLabel;
		private Label MaxTroopsLabel;
		private Label LootLabel;
		private Label MaxTeamSizeLabel;
		private Label TravelTimeLabel;
		/// <summary>
		/// Single-selection list that fills most of the window beneath the column headings.
		/// </summary>
		private ListBox ObjectiveList;
		private Label AvailableTroopsLabel;
		private Label StatusMessage;

		public RaidObjectiveListView()
		{
			ControlStyle = Appearances.WindowThinBorderWithBar;
			Size = new Size(1096.176f, 637.816f);
			ContentMargin = new Padding(0f);
			Anchor = AnchorStyle.Bottom | AnchorStyle.Left | AnchorStyle.Right;

			Title = new Label();
			Title.Size = new Size(162.84f, 23f);
			// The title box spans x 468.918 to 631.758 near the top of the window, with its text
			// centred inside that box.
			Title.Position = new Point(468.918f, 598.316f);
			Title.Anchor = AnchorStyle.Top;
			Title.Text = "RAID OBJECTIVES";
			Title.Font = Appearances.SongStd.Regular(20f);
			Title.ForeColor = Color.White;
			Title.BackColor = Color.Transparent;
			Title.TextSizing = TextSizing.Shrink;
			Title.TextAlign = Alignment.Top | Alignment.Center;
			Children.Add(Title);

			ObjectiveLabel = new Label();
			ObjectiveLabel.Size = new Size(161f, 23f);
			ObjectiveLabel.Position = new Point(22.5f, 554f);
			ObjectiveLabel.Anchor = AnchorStyle.Bottom | AnchorStyle.Left;
			ObjectiveLabel.Text = "OBJECTIVE";
			ObjectiveLabel.Font = Appearances.SongStd.Regular(20f);
			ObjectiveLabel.ForeColor = Color.White;
			ObjectiveLabel.BackColor = Color.Transparent;
			ObjectiveLabel.TextSizing = TextSizing.Shrink;
			ObjectiveLabel.TextAlign = Alignment.Top | Alignment.Left;
			Children.Add(ObjectiveLabel);

			MinTroopsLabel = new Label();
			MinTroopsLabel.Size = new Size(128f, 23f);
			// MIN TROOPS ends at 273.5 + 128 = 401.5, exactly where MAX TROOPS begins, so the two
			// headings abut without overlapping.
			MinTroopsLabel.Position = new Point(273.5f, 554f);
			MinTroopsLabel.Anchor = AnchorStyle.Bottom | AnchorStyle.Left;
			MinTroopsLabel.Text = "MIN TROOPS";
			MinTroopsLabel.Font = Appearances.SongStd.Regular(20f);
			MinTroopsLabel.ForeColor = Color.White;
			MinTroopsLabel.BackColor = Color.Transparent;
			MinTroopsLabel.TextSizing = TextSizing.Shrink;
			MinTroopsLabel.TextAlign = Alignment.Top | Alignment.Left;
			Children.Add(MinTroopsLabel);

			MaxTroopsLabel = new Label();
			MaxTroopsLabel.Size = new Size(125f, 23f);
			MaxTroopsLabel.Position = new Point(401.5f, 554f);
			MaxTroopsLabel.Anchor = AnchorStyle.Bottom | AnchorStyle.Left;
			MaxTroopsLabel.Text = "MAX TROOPS";
			MaxTroopsLabel.Font = Appearances.SongStd.Regular(20f);
			MaxTroopsLabel.ForeColor = Color.White;
			MaxTroopsLabel.BackColor = Color.Transparent;
			MaxTroopsLabel.TextSizing = TextSizing.Shrink;
			MaxTroopsLabel.TextAlign = Alignment.Top | Alignment.Left;
			Children.Add(MaxTroopsLabel);

			LootLabel = new Label();
			LootLabel.Size = new Size(70f, 23f);
			// MAX TROOPS ends at 401.5 + 125 = 526.5, leaving a 20-unit gap before LOOT, and LOOT
			// ends at 546.5 + 70 = 616.5, where MAX TEAM starts.
			LootLabel.Position = new Point(546.5f, 554f);
			LootLabel.Anchor = AnchorStyle.Bottom | AnchorStyle.Left;
			LootLabel.Text = "LOOT";
			LootLabel.Font = Appearances.SongStd.Regular(20f);
			LootLabel.ForeColor = Color.White;
			LootLabel.BackColor = Color.Transparent;
			LootLabel.TextSizing = TextSizing.Shrink;
			LootLabel.TextAlign = Alignment.Top | Alignment.Left;
			Children.Add(LootLabel);

			MaxTeamSizeLabel = new Label();
			MaxTeamSizeLabel.Size = new Size(103.68f, 23f);
			MaxTeamSizeLabel.Position = new Point(616.5f, 553.316f);
			MaxTeamSizeLabel.Anchor = AnchorStyle.Top | AnchorStyle.Left;
			MaxTeamSizeLabel.Text = "MAX TEAM";
			MaxTeamSizeLabel.Font = Appearances.SongStd.Regular(20f);
			MaxTeamSizeLabel.ForeColor = Color.White;
			MaxTeamSizeLabel.BackColor = Color.Transparent;
			MaxTeamSizeLabel.TextSizing = TextSizing.Shrink;
			MaxTeamSizeLabel.TextAlign = Alignment.Top | Alignment.Left;
			Children.Add(MaxTeamSizeLabel);

			TravelTimeLabel = new Label();
			TravelTimeLabel.Size = new Size(126.2f, 23f);
			// MAX TEAM ends at 616.5 + 103.68 = 720.18, so TRAVEL TIME starts 12.32 units later
			// and runs to 858.7.
			TravelTimeLabel.Position = new Point(732.5f, 553.316f);
			TravelTimeLabel.Anchor = AnchorStyle.Top | AnchorStyle.Left;
			TravelTimeLabel.Text = "TRAVEL TIME";
			TravelTimeLabel.Font = Appearances.SongStd.Regular(20f);
			TravelTimeLabel.ForeColor = Color.White;
			TravelTimeLabel.BackColor = Color.Transparent;
			TravelTimeLabel.TextSizing = TextSizing.Shrink;
			TravelTimeLabel.TextAlign = Alignment.Top | Alignment.Left;
			Children.Add(TravelTimeLabel);

			ObjectiveList = new ListBox(Appearances.ListBox);
			// Spans x 14.5 to 1086.176, leaving 10 units before the 1096.176-wide window's right
			// edge. It also spans y 55 to 547, just under the header row at 554.
			ObjectiveList.Size = new Size(1071.676f, 492f);
			ObjectiveList.Position = new Point(14.5f, 55f);
			ObjectiveList.Anchor = AnchorStyle.Bottom | AnchorStyle.Left | AnchorStyle.Right;
			ObjectiveList.Text = "";
			// Rows use size 12, against size 20 for every label in this window.
			ObjectiveList.Font = Appearances.SongStd.Regular(12f);
			ObjectiveList.ForeColor = Color.White;
			ObjectiveList.BackColor = new Color(0, 0, 0, 0);
			ObjectiveList.SelectionMode = SelectionMode.One;
			Children.Add(ObjectiveList);

			AvailableTroopsLabel = new Label();
			// Both lower labels are 510 wide at y 22. StatusMessage covers x 22.5 to 532.5 and
			// this label covers 562.176 to 1072.176, so they do not overlap.
			AvailableTroopsLabel.Size = new Size(510f, 23f);
			AvailableTroopsLabel.Position = new Point(562.176f, 22f);
			AvailableTroopsLabel.Anchor = AnchorStyle.Bottom | AnchorStyle.Right;
			// Starts with a count of zero; the text is right-aligned, so a longer number grows
			// leftward within the box.
			AvailableTroopsLabel.Text = "AVAILABLE TROOPS: 0";
			AvailableTroopsLabel.Font = Appearances.SongStd.Regular(20f);
			AvailableTroopsLabel.ForeColor = Color.White;
			AvailableTroopsLabel.BackColor = Color.Transparent;
			AvailableTroopsLabel.TextSizing = TextSizing.Shrink;
			AvailableTroopsLabel.TextAlign = Alignment.Top | Alignment.Right;
			Children.Add(AvailableTroopsLabel);

			StatusMessage = new Label();
			StatusMessage.Size = new Size(510f, 23f);
			StatusMessage.Position = new Point(22.5f, 22f);
			StatusMessage.Anchor = AnchorStyle.Bottom | AnchorStyle.Left;
			// Starts empty, so the line shows nothing at first; the colour set below differs from
			// the white used by every other label.
			StatusMessage.Text = "";
			StatusMessage.Font = Appearances.SongStd.Regular(20f);
			StatusMessage.ForeColor = new Color(255, 222, 101, 0);
			StatusMessage.BackColor = Color.Transparent;
			StatusMessage.TextSizing = TextSizing.Shrink;
			StatusMessage.TextAlign = Alignment.Top | Alignment.Left;
			Children.Add(StatusMessage);
		}
	}
}
