/*
 * Builds the on-screen help and selection panels for the epic mode's construction placement and
 * registers them with the game's GUI manager under string keys. AddEpicGuiControls creates three
 * panels and registers each one under its key. Each panel is a light gray, bottom-anchored panel
 * that holds a single label inside a vertical box layout. The selection panel's label gets its
 * text from a function that reads the current placement state, so its text follows the chosen prop
 * instead of being fixed when the panel is built.
 */
using System;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic
{
	internal static class EpicGui
	{
		/// <summary>
		/// The manager is fetched from the game object on every access, so controls are added to
		/// whatever manager the game holds at call time.
		/// </summary>
		private static global::BelroTo.Mod.GuiControls.GuiManager GuiManager => global::BelroTo.Mod.BelroTo.Game.GuiManager;
		/// <summary>
		/// Keys that other code uses to look up the registered panels; AddEpicGuiControls passes
		/// them to AddControl.
		/// </summary>
		public const string StatusPanel = "statusPanel";
		public const string PrePlaceHelp = "prePlaceHelp";
		public const string DragDropHelp = "dragDropHelp";
		public const string PropSelectionInfo = "propSelectionInfo";

		public static void AddEpicGuiControls()
		{
			// Each call builds new panel instances before registering them.
			GuiManager.AddControl(PrePlaceHelp, CreatePrePlaceBuildingMenu());
			GuiManager.AddControl(DragDropHelp, CreateDragDropModeMenu());
			GuiManager.AddControl(PropSelectionInfo, CreateSelectionInfoPanel());
		}


		public static GuiPanel CreatePrePlaceBuildingMenu()
		{
			var panel = new GuiPanel
			{
				VerticalAlignment = GuiVerticalAlignment.Bottom,
				HorizontalAlignment = GuiHorizontalAlignment.Right,
				BackColor = new GuiColor(GuiNamedColor.LightGray)
			};

			// The label text is fixed, so changes to the key bindings must also be made in this
			// string.
			var label = new GuiLabel
			{
				Size = new GuiSize(20f, 35f),
				TextSize = 2,
				Text = "You selected position, now use\n(E), (R) to yaw\nEnter to finish and construct\nRight mouse button to cancel construction"
			};

			var girdLayout = new GuiVBoxLayout();
			girdLayout.AddChild(label);

			panel.Layout = girdLayout;
			return panel;
		}
		public static GuiPanel CreateDragDropModeMenu()
		{
			var panel = new GuiPanel
			{
				VerticalAlignment = GuiVerticalAlignment.Bottom,
				HorizontalAlignment = GuiHorizontalAlignment.Right,
				BackColor = new GuiColor(GuiNamedColor.LightGray)
			};

			var label = new GuiLabel
			{
				Size = new GuiSize(15f, 15f),
				Text = "You entered drag&drop mode:\nclick alt to quit drag&drop mode\nhold left mouse button to move prop in d&d mode\nhold right mouse button to rotate prop in d&d mode\n",
				TextSize = 2
			};

			var girdLayout = new GuiVBoxLayout();
			girdLayout.AddChild(label);

			panel.Layout = girdLayout;
			return panel;
		}
		private static GuiPanel CreateSelectionInfoPanel()
		{
			var panel = new GuiPanel
			{
				HorizontalAlignment = GuiHorizontalAlignment.Center,
				VerticalAlignment = GuiVerticalAlignment.Bottom,
				BackColor = new GuiColor(GuiNamedColor.LightGray)
			};

			var gridLayout = new GuiVBoxLayout();

			// TextFunction is used here instead of a fixed Text, so the label reflects whichever
			// prop is selected when the panel is drawn.
			var text = new GuiLabel
			{
				Size = new GuiSize(50f, 10f),
				TextFunction = SelectionInfoPanelText,
				TextSize = 2,
			};

			gridLayout.AddChild(text);

			panel.Layout = gridLayout;
			return panel;
		}
		private static string SelectionInfoPanelText()
		{
			// With no blueprint selected, a placeholder message is returned instead of reading the
			// placement action.
			if (BelroTo.EpicMode.EpicClientGameplay.ConstructionPlacement.SelectedPropBlueprint == null)
			{
				return "Oops, some error here, no prop selected";
			}

			// The prop name goes on the first line and the price string on the second.
			return BelroTo.EpicMode.EpicClientGameplay.ConstructionPlacement.Action.FinishedProp.Name + "\n" + BelroTo.EpicMode.EpicClientGameplay.ConstructionPlacement.Action.GetPriceString();
		}
	}
}
