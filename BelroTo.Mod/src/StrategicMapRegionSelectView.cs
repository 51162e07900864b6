/*
 * Builds a fixed-size window that asks the player to choose a map region: a title, a "REGION"
 * label, a read-only combo box, and OK and Cancel buttons, all created and laid out once in the
 * constructor. Callers fill the combo box with SetRegions, may preselect an entry with SetRegion,
 * and read the shown choice back with GetRegion. Button reactions are attached only through the
 * two SetOn methods, which subscribe to each button's Click event and record every handler in a
 * list so later calls can detach it.
 */
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod {
	public class StrategicMapRegionSelectView : Control {
		private Label Title;
		private Label RegionLabel;
		private ComboBox Region;
		private Button OKButton;
		private Button CancelButton;
		/// <summary>
		/// These lists mirror what has been subscribed to each button's Click through the setters
		/// below. They are what lets those setters detach earlier handlers, because an event can't
		/// be enumerated from outside. Handlers added to Click directly are not recorded here.
		/// </summary>
		private System.Collections.Generic.List<ControlEventHandler> OKButtonEventHandlers = new System.Collections.Generic.List<ControlEventHandler>();
		private System.Collections.Generic.List<ControlEventHandler> CancelButtonEventHandlers = new System.Collections.Generic.List<ControlEventHandler>();
		public StrategicMapRegionSelectView() {
			// The layout below is in absolute coordinates for a 497.676 by 231.708 window with no
			// content margin. The title sits at the largest y (194.208) and is anchored to the
			// top, while both buttons sit at the smallest y (18.708) and are anchored to the
			// bottom.
			this.ControlStyle = Gui1.Appearances.WindowThinBorderWithBar;
			this.Size = new global::BelroTo.Sdk.Gui.Size(497.676f, 231.708f);
			this.ContentMargin = new global::BelroTo.Sdk.Gui.Padding(0f);
			this.Anchor = global::BelroTo.Sdk.Gui.AnchorStyle.None;
			this.Title = new Label();
			this.Title.Size = new global::BelroTo.Sdk.Gui.Size(240f, 23f);
			this.Title.Position = new global::BelroTo.Sdk.Gui.Point(138.088f, 194.208f);
			this.Title.Anchor = global::BelroTo.Sdk.Gui.AnchorStyle.Top;
			this.Title.Text = "CHOOSE MAP REGION";
			this.Title.Font = Gui1.Appearances.SongStd.Regular(20f);
			this.Title.ForeColor = new global::BelroTo.Sdk.Color(255, 255, 255, 255);
			this.Title.BackColor = new global::BelroTo.Sdk.Color(0, 255, 255, 255);
			this.Title.TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Expand;
			this.Title.TextAlign = (global::BelroTo.Sdk.Gui.Alignment.Top | global::BelroTo.Sdk.Gui.Alignment.Center);
			this.Children.Add(this.Title);
			this.RegionLabel = new Label();
			this.RegionLabel.Size = new global::BelroTo.Sdk.Gui.Size(124f, 27f);
			this.RegionLabel.Position = new global::BelroTo.Sdk.Gui.Point(45.5f, 114.208f);
			this.RegionLabel.Anchor = (global::BelroTo.Sdk.Gui.AnchorStyle.Top | global::BelroTo.Sdk.Gui.AnchorStyle.Left);
			this.RegionLabel.Text = "REGION";
			this.RegionLabel.Font = Gui1.Appearances.SongStd.Regular(20f);
			this.RegionLabel.ForeColor = new global::BelroTo.Sdk.Color(255, 255, 255, 255);
			this.RegionLabel.BackColor = new global::BelroTo.Sdk.Color(0, 255, 255, 255);
			this.RegionLabel.TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Expand;
			this.RegionLabel.TextAlign = (global::BelroTo.Sdk.Gui.Alignment.Top | global::BelroTo.Sdk.Gui.Alignment.Right);
			this.Children.Add(this.RegionLabel);
			// With left and right anchors together, the combo box's width can follow the window's.
			// It spans x 197.5 to 464.676, leaving about 33 units of the window's 497.676 width on
			// the right.
			this.Region = new ComboBox(Gui1.Appearances.ComboBox);
			this.Region.Size = new global::BelroTo.Sdk.Gui.Size(267.176f, 27f);
			this.Region.Position = new global::BelroTo.Sdk.Gui.Point(197.5f, 114.208f);
			this.Region.Anchor = (global::BelroTo.Sdk.Gui.AnchorStyle.Top | global::BelroTo.Sdk.Gui.AnchorStyle.Left | global::BelroTo.Sdk.Gui.AnchorStyle.Right);
			this.Region.Text = "";
			this.Region.Font = Gui1.Appearances.SongStd.Regular(20f);
			this.Region.ForeColor = new global::BelroTo.Sdk.Color(255, 255, 255, 255);
			this.Region.BackColor = new global::BelroTo.Sdk.Color(0, 0, 0, 0);
			// The user can only pick from the drop-down list, not type a region name.
			this.Region.ReadOnly = true;
			this.Region.DropDownHeight = 150f;
			this.Children.Add(this.Region);
			this.OKButton = new Button(Gui1.Appearances.HudButtonSmall);
			this.OKButton.Size = new global::BelroTo.Sdk.Gui.Size(134f, 54f);
			this.OKButton.Position = new global::BelroTo.Sdk.Gui.Point(45.5f, 18.708f);
			this.OKButton.Anchor = (global::BelroTo.Sdk.Gui.AnchorStyle.Bottom | global::BelroTo.Sdk.Gui.AnchorStyle.Left);
			this.OKButton.Text = "OK";
			this.OKButton.Font = Gui1.Appearances.SongStd.Regular(20f);
			this.OKButton.ForeColor = new global::BelroTo.Sdk.Color(255, 255, 255, 255);
			this.OKButton.TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Expand;
			this.OKButton.TextAlign = (global::BelroTo.Sdk.Gui.Alignment.Bottom | global::BelroTo.Sdk.Gui.Alignment.Center);
			this.Children.Add(this.OKButton);
			this.CancelButton = new Button(Gui1.Appearances.HudButtonSmall);
			this.CancelButton.Size = new global::BelroTo.Sdk.Gui.Size(134f, 54f);
			// Placed so its right edge is at 334.676 + 134 = 468.676, which leaves 29 units to the
			// window's right side.
			this.CancelButton.Position = new global::BelroTo.Sdk.Gui.Point(334.676f, 18.708f);
			this.CancelButton.Anchor = (global::BelroTo.Sdk.Gui.AnchorStyle.Bottom | global::BelroTo.Sdk.Gui.AnchorStyle.Right);
			this.CancelButton.Text = "CANCEL";
			this.CancelButton.Font = Gui1.Appearances.SongStd.Regular(20f);
			this.CancelButton.ForeColor = new global::BelroTo.Sdk.Color(255, 255, 255, 255);
			this.CancelButton.TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Expand;
			this.CancelButton.TextAlign = (global::BelroTo.Sdk.Gui.Alignment.Bottom | global::BelroTo.Sdk.Gui.Alignment.Center);
			this.Children.Add(this.CancelButton);
		}
		/// <summary>
		/// With removeAllExisting true, every recorded handler is detached before the new one is
		/// added, so passing null clears OK completely. With false, an already recorded copy of the
		/// same handler is removed first, so calling twice with one handler leaves a single
		/// subscription while other handlers stay attached.
		/// </summary>
		public void SetOnOKButtonClicked(ControlEventHandler handler, bool removeAllExisting = true) {
			if (removeAllExisting) {
				foreach (var eventHandler in this.OKButtonEventHandlers) {
					this.OKButton.Click -= eventHandler;
				}
				this.OKButtonEventHandlers.Clear();
			}
			else if (this.OKButtonEventHandlers.Contains(handler)) {
				this.OKButton.Click -= handler;
				this.OKButtonEventHandlers.Remove(handler);
			}
			if (handler != null) {
				this.OKButton.Click += handler;
				this.OKButtonEventHandlers.Add(handler);
			}
		}
		/// <summary>
		/// Works exactly like SetOnOKButtonClicked, but on the Cancel button and its own handler
		/// list.
		/// </summary>
		public void SetOnCancelButtonClicked(ControlEventHandler handler, bool removeAllExisting = true) {
			if (removeAllExisting) {
				foreach (var eventHandler in this.CancelButtonEventHandlers) {
					this.CancelButton.Click -= eventHandler;
				}
				this.CancelButtonEventHandlers.Clear();
			}
			else if (this.CancelButtonEventHandlers.Contains(handler)) {
				this.CancelButton.Click -= handler;
				this.CancelButtonEventHandlers.Remove(handler);
			}
			if (handler != null) {
				this.CancelButton.Click += handler;
				this.CancelButtonEventHandlers.Add(handler);
			}
		}
		public void SetRegions(System.Collections.Generic.List<string> regions) {
			// Replaces the combo box's item list with the given list.
			this.Region.Items = regions;
		}
		public void SetRegion(string region) {
			this.Region.SelectedItem = region;
		}
		/// <summary>
		/// Returns the combo box's displayed Text rather than its SelectedItem.
		/// </summary>
		public string GetRegion() {
			return this.Region.Text;
		}
	}
}
