/*
 * Shows a window with one button for each entry in RandomItems.AvailableWeapons. Clicking a button
 * hides the window and raises Selected with that entry's index.
 */
namespace BelroTo.Mod.Battlegrounds.Logic.Combat.GUI
{
    using global::BelroTo.Mod;
    using global::BelroTo.Mod.Gui1;
    using global::BelroTo.Sdk.Gui;
    using global::BelroTo.Sdk.Internals;

    /// <summary>
    /// Panel to select one of the available weapons.
    /// </summary>
    internal class SelectWeaponPanelNew : Control
	{
        public delegate void IntEventHandler(int i);
        public event SelectWeaponPanel.IntEventHandler Selected;

        public const float WIDTH = 1024f;
		public const float HEIGHT = 760f;

        private const float CONTENT_MARGIN = 20f;

        public SelectWeaponPanelNew()
		{
			this.ControlStyle = Appearances.WindowThinBorderWithBar;

            // Adds the margin on both sides, e.g. 1024 + 40 by 760 + 40 gives 1064 by 800; the
            // flow area is 40 shorter than HEIGHT.
            this.Size = new Size(WIDTH + 2 * CONTENT_MARGIN, HEIGHT + 2 * CONTENT_MARGIN);

            var flow = new FlowLayoutPanel
            {
                Size = new Size(WIDTH, HEIGHT - 40)
            };
            flow.FlowDirection = FlowDirection.Horizontal | FlowDirection.Vertical;

            for (int i = 0; i < RandomItems.AvailableWeapons.Count; i++)
            {
                string[] index = RandomItems.AvailableWeapons[i];
                // Gives each click lambda its own copy of the index; capturing the shared loop
                // variable i would pass Count for every button.
                int weaponIndex = i;
                var btn = new Button(DefaultAppearances.Button);
                btn.Size = new Size(160f, 30f);
                // An empty entry has no name to show and is labelled "unarmed".
                btn.Text = index.Length == 0 ? "unarmed" : index[0];
                btn.TextSizing = TextSizing.FitWidth;
                btn.Tag = weaponIndex;
                btn.Font = Appearances.GondolaFontType.Regular(15);
                btn.Click += Control => this.SelectWeapons(weaponIndex);
                flow.Children.Add(btn);
            }
            this.Children.Add(flow);
		}
        private void SelectWeapons(int i)
        {
            // The panel hides itself before raising Selected, so a handler that shows it again
            // keeps it visible.
            this.Visible = false;
            this.Selected?.Invoke(i);

        }
	}
}
