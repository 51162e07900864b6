/*
 * Shows the selected army's size as one label in a bottom-centered panel. The label's text is
 * fixed when the layout is built, so InitialFill stores the size and then rebuilds the whole
 * layout.
 */
using BelroTo.Common;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels.GlobalMap
{
    /// <summary>
    /// Bottom-centered panel showing the size of the selected army.
    /// </summary>
    internal class GlobalMapArmyManagementPanel : GuiPanel
    {
        public const string Name = "ArmyPanel";

        #region Fields

        private DeprecatedArmyDto _deprecatedArmy;
        private int _armySize;
        #endregion Fields

        #region Constructors

        public GlobalMapArmyManagementPanel()
        {
            HorizontalAlignment = GuiHorizontalAlignment.Center;
            VerticalAlignment = GuiVerticalAlignment.Bottom;
            // At construction no army is known yet, so the label reads "Army: 0" until InitialFill
            // runs.
            CreateElement();
        }

        #endregion Constructors

        #region Methods

        private void CreateElement()
        {
            BackColor = GuiDefaultStyle.TransparentPanelBackground;

            var vLayout = new GuiVBoxLayout();
            vLayout.AddSeparator(0.5f);

            // The text is formatted once, here; changing _armySize later does not update this
            // label.
            var armyLabel = new GuiLabel
            {
                Size = new GuiSize(15, 5),
                Text = $"Army: {_armySize}",
                TextSize = 1.5f
            };
            vLayout.AddChild(armyLabel);

            vLayout.AddSeparator(0.5f);

            Layout = vLayout;
        }

        #endregion Methods

        /// <summary>
        /// Rebuilds the layout after storing the size so the label shows the new value.
        /// </summary>
        public void InitialFill(DeprecatedArmyDto deprecatedArmy)
        {
            _deprecatedArmy = deprecatedArmy;
            // CreateElement reads this field rather than the dto; a dto with Size 40 gives "Army:
            // 40".
            _armySize = deprecatedArmy.Size;
            CreateElement();
        }
    }
}
