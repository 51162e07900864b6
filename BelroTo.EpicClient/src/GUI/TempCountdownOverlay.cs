/*
 * Draws a full-screen skinned overlay with a label block placed near its centre, showing "THE
 * EPIC" and a status line. The nested Labels control holds four labels and rewrites the status
 * text each time Engine.Time reaches its next refresh time, which it then moves 60 units ahead.
 * The refresh replaces the "STARTS IN" caption with a delay notice and hides the time and unit
 * labels, so only the title and that notice are shown.
 */
using System;
using BelroTo.Mod.Gui1;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Color = BelroTo.Sdk.Color;
using Point = BelroTo.Sdk.Gui.Point;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GUI
{
	internal class TempCountdownOverlay : Control
	{
		public TempCountdownOverlay()
		{
			ControlStyle = new Style
			{
				Skin = new Skin
				{
					Type = SkinType.Fancy,
					Top = new SkinPart(500, 500, "/mod/ui/temp/epicoverlay/border_top"),
					Bottom = new SkinPart(500, 500, "/mod/ui/temp/epicoverlay/border_bottom"),
					Inner = new SkinPart("/mod/ui/temp/epicoverlay/background"),
					InnerMargin = new Padding(0)
				}
			};
			Size = TheEpicGui.ScaleObject(new Size(1920, 1080));
			Dock = DockStyle.Fill;
			_labels = new Labels();
			Children.Add(_labels);
		}

		static DateTime _launchTime = new DateTime(2016, 9, 1, 1, 0, 0, DateTimeKind.Utc);
		Labels _labels;
		/// <summary>
		/// _labels is assigned only after Size and Dock are set in the constructor, so the null
		/// guard skips positioning until the child exists.
		/// </summary>
		protected override void OnSizeChanged()
		{
			base.OnSizeChanged();
			if (_labels == null)
				return;
			// The x value places the block's right edge at the horizontal centre, not its middle;
			// with an unscaled width of 1920 and a block 600 wide, x is 960 - 600 = 360 and y is
			// (1080 - 170) / 2 = 455.
			_labels.Position = new Point(Size.Width/2 - _labels.Size.Width, (Size.Height - _labels.Size.Height)/2);
		}

		class Labels : Control
		{
			public Labels()
			{
				Size = TheEpicGui.ScaleObject(new Size(600, 170));
				// Uses the same right-edge-at-centre rule against the whole UI size, giving a
				// starting position until the parent's OnSizeChanged moves it.
				Position = new Point(UI.Size.X/2 - Size.Width, (UI.Size.Y - Size.Height)/2);
				Anchor = AnchorStyle.None;

				var startLabel = new Label
				{
					Text = "THE EPIC",
					Font = Appearances.SongStd.Regular(118),
					ForeColor = Color.White,
					TextAlign = Alignment.BottomRight,
					Size = TheEpicGui.ScaleObject(new Size(450, 100)),
					Position = TheEpicGui.ScaleObject(new Point(0, 45))
				};

				_starts = new Label
				{
					Text = "STARTS IN",
					Font = Appearances.SongStd.Regular(62),
					ForeColor = new Color(220, 220, 220),
					TextAlign = Alignment.TopRight,
					Size = TheEpicGui.ScaleObject(new Size(450, 0)),
					Position = TheEpicGui.ScaleObject(new Point(0, 0)),
					BackColor = Color.Red.Alpha(64)
				};
				_time = new Label
				{
					Text = "",
					Font = Appearances.SongStd.Regular(134),
					ForeColor = new Color(187, 0, 0),
					TextAlign = Alignment.MiddleLeft,
					Size = TheEpicGui.ScaleObject(new Size(150, 100)),
					Position = TheEpicGui.ScaleObject(new Point(450, 52))
				};
				_unit = new Label
				{
					Text = "",
					Font = Appearances.SongStd.Regular(28),
					ForeColor = new Color(220, 220, 220),
					TextAlign = Alignment.MiddleCenter,
					Size = TheEpicGui.ScaleObject(new Size(150, 0)),
					Position = TheEpicGui.ScaleObject(new Point(450, 6))
				};
				// Calling RefreshTime here fills the labels at once and sets _nextRefresh, so
				// OnFrame waits a full interval before the next rewrite.
				Children.Add(startLabel, _starts, _time, _unit);
				RefreshTime();
			}

			private Label _starts;
			private Label _time;
			private Label _unit;

			private double _nextRefresh;
			protected override void OnFrame(float time)
			{
				base.OnFrame(time);
				// Checked every frame, but the labels are only rewritten once Engine.Time passes
				// the stored deadline.
				if (Engine.Time >= _nextRefresh)
				{
					RefreshTime();
				}
			}

			private void RefreshTime()
			{
				// The next refresh is scheduled 60 units after the current Engine.Time, not after
				// the old deadline, so a late frame does not cause catch-up refreshes.
				_nextRefresh = Engine.Time + 60;
				_starts.Text = "IS DELAYED FOR AT LEAST 7 DAYS :(";
				_time.Visible = _unit.Visible = false;
			}
		}

	}
}
