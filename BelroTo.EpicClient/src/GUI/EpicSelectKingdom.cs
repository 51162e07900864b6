/*
 * Builds a two-step picker window. It first lists one button per region from the register
 * response. Clicking a region clears the window and rebuilds it with that region's kingdoms plus
 * an Auto choice. The same mainLayout panel is reused across both steps, so its children are
 * cleared before the window's own children, and SelectKingdom then re-adds it. Picking a kingdom
 * registers it through TheEpic.Self.Data, disables this control and clears the main Epic GUI.
 */
using BelroTo.Common.Master.Dto.EpicNew;
using System;
using System.Linq;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui
{
    internal class EpicSelectKingdom : Control
    {
        /// <summary>
        /// Kept so SelectKingdom can filter Kingdoms after the constructor has finished.
        /// </summary>
        private EpicRegisterDto _response;

        public const float WIDTH = 250;
        public const float HEIGHT = 450;

        private const float CONTENT_MARGIN = 20;

        private FlowLayoutPanel mainLayout = null;

        internal EpicSelectKingdom(EpicRegisterDto response)
        {
            _response = response;
            ControlStyle = Gui1.Appearances.WindowThinBorderWithBar;
            Size = new Sdk.Gui.Size(290, 490);
            Anchor = AnchorStyle.None;

            Label header = new Label(Gui1.Appearances.WindowHeader)
            {
                Text = "SELECT YOUR REGION",
                Dock = DockStyle.Top,
            };
            Children.Add(header);
            
            mainLayout = new FlowLayoutPanel()
            {
                Margin = new Padding(25, CONTENT_MARGIN, 25, 25),
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.TopDown,
                WidthTransform = DimensionTransform.None,
            };
            Children.Add(mainLayout);

            // foreach gives each iteration its own inst, so every click handler passes the region
            // of its own button.
            foreach (var inst in response.EpicInstances)
            {
                Panel container = new Panel
                {
                    Size = Gui1.Appearances.HudButtonSmall.Control.Default.Size.Value,
                    Margin = new Padding(0, 5, 0, 0)
                };

                Button button = new Button(Gui1.Appearances.HudButtonSmall) 
                { 
                    Text = inst.Name, 
                    Anchor = AnchorStyle.None 
                };
                button.Click += sender =>
                {
                    // Removing the header and layout empties the window before SelectKingdom
                    // re-adds a new header and the emptied mainLayout.
                    mainLayout.Children.Clear();
                    Children.Clear();
                    SelectKingdom(inst);
                };

                container.Children.Add(button);
                mainLayout.Children.Add(container);
            }
        }

        private void SelectKingdom(EpicInstanceDto inst)
        {
            Label header = new Label(Gui1.Appearances.WindowHeader)
            {
                Text = "SELECT YOUR KINGDOM",
                Dock = DockStyle.Top,
            };
            Children.Add(header);
            Children.Add(mainLayout);

            // Add AUTO option
            Panel autoContainer = new Panel
            {
                Size = Gui1.Appearances.HudButtonSmall.Control.Default.Size.Value,
                Margin = new Padding(0, 25, 0, 0)
            };

            Button autoButton = new Button(Gui1.Appearances.HudButtonSmall) 
            { 
                Text = "Auto", 
                Anchor = AnchorStyle.None 
            };
            // Auto takes the kingdom in this region with the fewest player ids. OrderBy is stable,
            // so ties go to the earliest kingdom in the response, and a region with no kingdoms
            // passes null to Register.
            autoButton.Click += sender =>
            {
                TheEpic.Self.Data.Register(_response.Kingdoms.Where(i => i.InstanceId == inst.InstanceId).OrderBy(k => k.PlayerIds.Count).FirstOrDefault());
                // Disabling the picker stops further clicks before the Epic GUI is cleared.
                this.Enabled = false;
                TheEpic.Self.Gui.Children.Clear();
            };

            autoContainer.Children.Add(autoButton);
            mainLayout.Children.Add(autoContainer);
            
            foreach (var kingdom in _response.Kingdoms.Where(i => i.InstanceId == inst.InstanceId))
            {
                Panel container = new Panel
                {
                    Size = Gui1.Appearances.HudButtonSmall.Control.Default.Size.Value,
                };

                // Rows and their buttons use half the default small HUD button height, so a
                // default height of 40 gives 20; the Auto row's 25 top margin sets it apart from
                // these 5-spaced rows.
                container.Size = new Sdk.Gui.Size(container.Size.Width, container.Size.Height / 2);

                container.Margin = new Padding(0, 5, 0, 0);
                container.Padding = new Padding(10, 10, 10, 10);
                Button button = new Button(Gui1.Appearances.HudButtonSmall);
                button.Size = new Sdk.Gui.Size(button.Size.Width, button.Size.Height / 2);
                button.Text = kingdom.Name;
                button.Anchor = AnchorStyle.None;
                button.Click += sender =>
                {
                    TheEpic.Self.Data.Register(kingdom);
                    this.Enabled = false;
                    TheEpic.Self.Gui.Children.Clear();
                };

                container.Children.Add(button);
                mainLayout.Children.Add(container);
            }
        }
    }
}
