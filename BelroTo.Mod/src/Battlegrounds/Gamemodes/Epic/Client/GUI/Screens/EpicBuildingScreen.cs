/*
 * Builds the settlement design window: an Edit Area button inside nested flow panels in the
 * content area, with click handlers that forward to the SettlementDesigner given at construction.
 * CreateAreaElements makes the area controls and reads their texts and the sub-area list from the
 * designer once. Init then arranges the panels into Content. Because the base constructor calls
 * Init before the designer field is set, Init skips that first call and builds only when this
 * constructor calls it again.
 */
using System.Collections.Generic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.ScreenBase;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Settlement;
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Screens
{
    class EpicBuildingScreen : RightWindow
    {
        private FlowLayoutPanel _main;

        /// <summary>
        /// Supplies the texts and the sub-area list for the controls, and receives every click
        /// action.
        /// </summary>
        private readonly SettlementDesigner _settlementDesigner;

        private FlowLayoutPanel _areas;

        private FlowLayoutPanel _areaSettings;

        private FlowLayoutPanel _menu;

        private Button _buttonEditArea;

        private Button _parentArea;

        /// <summary>
        /// One button for each sub-area, in the designer's order at construction time.
        /// </summary>
        private Button[] _subAreas;

        private Button _buttonFinishAreaEdit;

        private Button _buttonDeleteArea;

        private Label _labelInfluence;

        private TextBox _textBoxAreaName;

        /// <summary>
        /// The base constructor has already run Init while _settlementDesigner was still null. This
        /// second call, made after the field is assigned, is the one that builds the controls. With
        /// a null designer, both calls return early and the window stays empty.
        /// </summary>
        public EpicBuildingScreen(SettlementDesigner designer)
        {
            _settlementDesigner = designer;
            Init();
        }

        public void UpdateData(List<AbstractConquestBattleSpawnpoint> spawnPoints,
                               List<ConquestBattleUnit> units)
        {
        }

        protected override void Init()
        {
            if (_settlementDesigner == null)
                return;
            base.Init();
            Title = "Settlement";
            Description = "Design Settlement Areas";

            // The area controls must exist before _buttonEditArea is added to _areas below.
            CreateAreaElements();
            CreateAreaSettingsElements();

            _main = new FlowLayoutPanel
            {
                BackColor = new Sdk.Color(Sdk.NamedColor.LightBlue, 64),
                Size = new Size(500, 100),
                Dock = DockStyle.Left,
                FlowDirection = FlowDirection.TopToBottom,
            };
            _areas = new FlowLayoutPanel
            {
                BackColor = new Sdk.Color(Sdk.NamedColor.DarkTurquoise, 64),
                Size = new Size(250, 100),
                Dock = DockStyle.Left,
                Margin = new Padding(10, 0, 0, 0),
                FlowDirection = FlowDirection.TopToBottom
            };
            _areaSettings = new FlowLayoutPanel
            {
                BackColor = new Sdk.Color(Sdk.NamedColor.DarkCyan, 64),
                Size = new Size(100, 100),
                Dock = DockStyle.Fill,
                Margin = new Padding(10, 0, 0, 0),
                FlowDirection = FlowDirection.TopToBottom
            };
            _menu = new FlowLayoutPanel
            {
                BackColor = new Sdk.Color(Sdk.NamedColor.DarkCyan, 64),
                Size = new Size(100, 100),
                Dock = DockStyle.Fill,
                Margin = new Padding(10, 0, 0, 0),
                FlowDirection = FlowDirection.TopToBottom
            };

            // Content holds _main, which stacks the three flow panels from top to bottom.
            Content.Children.Add(_main);

            _main.Children.Add(_areas, _areaSettings, _menu);

            _areas.Children.Add(_buttonEditArea);
        }

        private void CreateAreaSettingsElements()
        {
        }
        private void CreateAreaElements()
        {
            _buttonEditArea = new Button(DefaultAppearances.Button)
            {
                Text = "Edit Area",
                Size = new Size(100, 40),
                Margin = new Padding(10, 10, 0, 0),
                Dock = DockStyle.Right
            };

            _buttonEditArea.Click += ButtonClaimAreaClick;


            // Texts are read from the designer only here, so later changes in the designer do not
            // update these controls.
            _parentArea = new Button(DefaultAppearances.Button)
            {
                Text = _settlementDesigner.ParentArea,
                Size = new Size(100, 40),
                Margin = new Padding(10, 10, 0, 0),
                Dock = DockStyle.Right
            };

            _parentArea.Click += ButtonParentAreaClick;


            _subAreas = new Button[_settlementDesigner.SubAreas.Count];

            for (var i = 0; i < _settlementDesigner.SubAreas.Count; i++)
            {
                // Declaring area inside the loop gives each click handler its own captured
                // sub-area. Capturing i instead would read the index after the loop had ended.
                SettlementArea area = _settlementDesigner.SubAreas[i];

                _subAreas[i] = new Button(DefaultAppearances.Button)
                {
                    Text = area.Name,
                    Size = new Size(100, 40),
                    Margin = new Padding(10, 10, 0, 0),
                    Dock = DockStyle.Right
                };

                // The sender is ignored; the handler passes the captured area to the designer.
                _subAreas[i].Click += (sender) => ButtonSubAreaClick(area);
            }

            _labelInfluence = new Label(DefaultAppearances.Button)
            {
                Text = _settlementDesigner.AreaInfluence,
                Size = new Size(100, 40),
                Margin = new Padding(10, 10, 0, 0),
                Dock = DockStyle.Right
            };

            _buttonFinishAreaEdit = new Button(DefaultAppearances.Button)
            {
                Text = "Finish Edit",
                Size = new Size(100, 40),
                Margin = new Padding(10, 10, 0, 0),
                Dock = DockStyle.Right
            };

            _buttonFinishAreaEdit.Click += ButtonFinishEditClick;

            _buttonDeleteArea = new Button(DefaultAppearances.Button)
            {
                Text = "Finish Edit",
                Size = new Size(100, 40),
                Margin = new Padding(10, 10, 0, 0),
                Dock = DockStyle.Right
            };

            _buttonDeleteArea.Click += ButtonDeleteAreaClick;

            _textBoxAreaName = new TextBox(DefaultAppearances.TextBox)
            {
                Text = _settlementDesigner.CurrentAreaName, //Edit area name
                Size = new Size(100, 40),
                Margin = new Padding(10, 10, 0, 0),
                Dock = DockStyle.Right
            };
        }

        private void ButtonSubAreaClick(SettlementArea area)
        {
            _settlementDesigner.SelectSubArea(area);
        }

        /// <summary>
        /// Each of these handlers forwards a click to one designer action and does not use the
        /// sending control.
        /// </summary>
        private void ButtonFinishEditClick(Control sender)
        {
            _settlementDesigner.FinishEdit();
        }
        private void ButtonDeleteAreaClick(Control sender)
        {
            _settlementDesigner.DeleteArea();
        }

        private void ButtonParentAreaClick(Control sender)
        {
            _settlementDesigner.SelectParentArea();
        }

        /// <summary>
        /// Wired to the Edit Area button, so that button asks the designer to claim an area.
        /// </summary>
        private void ButtonClaimAreaClick(Control sender)
        {
            _settlementDesigner.ClaimArea();
        }

    }
}
