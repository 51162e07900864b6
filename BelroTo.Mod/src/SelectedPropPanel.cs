using BelroTo.Sdk.Internals;

namespace BelroTo.Mod {
	/// <summary>
	/// This GUI panel shows info about the prop that is currently selected by the devmode player. This can be any prop,
	/// even if the devmode player didn't call it.
	/// </summary>
	internal class SelectedPropPanel : GuiPanel {
		private Prop _selectedProp;
		private GuiLabel _propNameLabel;

		/// <summary>
		/// Gets or sets the currently selected prop by the devmode player.
		/// </summary>
		public Prop SelectedProp {
			get => _selectedProp;
			set {
				// The label is refreshed immediately instead of on the next frame. The constructor
				// must already have created _propNameLabel.
				_selectedProp = value;
				if (_selectedProp == null)
					_propNameLabel.Text = "Selected prop: None" +
					                      "\nCamera coordinates:\n" +
					                      Camera.ViewerPosition.Translation;
				else
					_propNameLabel.Text = "Selected prop: " + Helper.Name(_selectedProp) +
					                      "\nCoordinates:\n" +
					                      _selectedProp.Position.Translation;

			}
		}

		/// <summary>
		/// Creates an instance of the <see cref="SelectedPropPanel"/>
		/// </summary>
		public SelectedPropPanel() {
			// Create sub-controls
			GuiVBoxLayout layout = new GuiVBoxLayout();
			// CreatePropNameLabel also assigns _propNameLabel, which SelectedProp and Update write
			// to later.
			layout.AddChild(CreatePropNameLabel());

			// Set panel info
			HorizontalAlignment = GuiHorizontalAlignment.Right;
			VerticalAlignment = GuiVerticalAlignment.Bottom;
			Layout = layout;
			BackColor = GuiColor.LightGray;

			// Add frame events
			BattleEvent.BattleFrameStarted(Update, true);
		}

		/// <summary>
		/// Runs every battle frame but rewrites the label only while the panel is visible. This
		/// keeps the prop or camera coordinates current as they move.
		/// </summary>
		private void Update(float time) {
			if (Visible && _selectedProp == null)
				_propNameLabel.Text = "Selected prop: None" +
				                      "\nCamera coordinates:\n" +
				                      Camera.ViewerPosition.Translation;
			else if (Visible && _selectedProp != null)
				_propNameLabel.Text = "Selected prop: " + Helper.Name(_selectedProp) +
				                      "\nCoordinates:\n" +
				                      _selectedProp.Position.Translation;
		}

		private GuiLabel CreatePropNameLabel() {
			return (_propNameLabel = new GuiLabel {
				TextSize = 3,
				Text = "Selected prop: None",
				Size = new GuiSize(30, 10)
			});
		}
	}
}
