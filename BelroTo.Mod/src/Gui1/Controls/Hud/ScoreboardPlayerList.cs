/*
 * Shows a scoreboard: a header row of Name, Kills, Deaths and Ping labels above an owner-drawn
 * list of players. Update replaces the list's items, and the list calls ListDrawItem to build a
 * row panel for each item. Subclasses can change the header through InitColumns and add extra
 * cells to each row through AddModeSpecificColumns.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;


namespace BelroTo.Mod.Gui1.Controls.Hud
{
    class ScoreboardPlayerList : Control
    {
        #region Fields

        protected Panel _columnsPanel;
        Label _columnName;
		Label _columnKills;
		Label _columnDeaths;
		Label _columnPing;


		ListBox _list;

        #endregion
        #region Constructor and Init

        public ScoreboardPlayerList()
        {
            // Height is 700 minus the default window header height minus 45. Size must be set
            // before InitColumns, because the header panel takes its width from it.
            Size = new Size (482, (700f - Appearances.WindowHeader.Control.Default.Size.Value.Height - 45f));
            InitColumns();
            InitList();
            // The header is docked to the top, and the list fills the rest.
            Children.Add(_columnsPanel, _list);
        }

        #endregion

        #region Methods

        public void Update(IEnumerable<PlayerData> players)
        {
            // Copies the players into a new collection. Later changes to the source show only
            // after another Update. Every item must be a PlayerData, because ListDrawItem casts to
            // it.
            _list.Items = new System.Collections.ObjectModel.ObservableCollection<object> (players.ToList());
        }

        protected virtual void InitColumns()
        {
            // One style object is shared by all four header labels.
            var style = new Style
            {
                ForeColor = Color.White,
                Font = Appearances.SongStd.Regular(20f)
            };

            _columnsPanel = new Panel
            {
                Size = new Size(Size.Width, 28),
                Dock = DockStyle.Top
            };
			_columnName = new Label
			{
                Text = "Name",
                TextAlign = Alignment.MiddleLeft,
                Padding = new Padding(10, 0, 0, 0),
				Size = new Size (100, 25),
				Dock = DockStyle.Fill,
                ControlStyle = style
			};
			_columnKills = new Label
			{
                Text = "Kills",
				Size = new Size (65, 25),
				Dock = DockStyle.Right,
                ControlStyle = style
			};
			_columnDeaths = new Label
			{
                Text = "Deaths",
				Size = new Size (65, 25),
				Dock = DockStyle.Right,
                ControlStyle = style
			};       
			_columnPing = new Label
			{
                Text = "Ping",
				Size = new Size (65, 25),
				Dock = DockStyle.Right,
                ControlStyle = style
			};

            // Row cells in ListDrawItem are added in this same order with the same widths, so
            // cells line up under their headers.
            _columnsPanel.Children.Add(_columnPing, _columnDeaths, _columnKills, _columnName);
        }
        private void InitList()
        {
            // OwnerDrawFixed hands item rendering to the DrawItem handler, and SelectionMode.None
            // keeps rows from being selected.
            _list = new ListBox
            {
                SelectionMode = SelectionMode.None,
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 11, 0, 0),
                DrawMode = DrawMode.OwnerDrawFixed
            };

            _list.DrawItem += ListDrawItem;
        }
        protected virtual void ListDrawItem(Control sender, DrawItemEventArgs<object> e)
        {
            // Throws an InvalidCastException if an item is not PlayerData.
            var player = (PlayerData)e.Item;
            // Alive players are drawn in a light colour and dead players in red. The colour is
            // also passed to GetName.
            var color = player.IsAlive() ? new Color(216, 218, 203) : new Color(137, 52, 52);
         
            // Each row is 30 high and underlined by a 1-unit bottom skin part.
            var el = new Panel() { Size = new Size(sender.Size.Width, 30), ControlStyle = new Style
            {
                Skin = new Skin
                {
                    Type = SkinType.Models,
                    ContentMargin = new Padding(0, 0, 0, 1),
                    Bottom = new SkinPart(new Color(215, 217, 202), 1, 1)

				} } };
            // The name fills the width left by the right-docked cells and is cut with an ellipsis
            // when too long.
            var name = new Label() { Text = player.GetName(color), ForeColor = color, Font = Appearances.CambriaFontType.Regular(21f), TextSizing = TextSizing.Ellipsis, TextAlign = Alignment.MiddleLeft, Padding = new Padding(10, 0, 0, 0), Size = new Size(100, 30), Dock = DockStyle.Fill };
            var kills = new Label() { Text = player.Kills.ToString(), ForeColor = color, Font = Appearances.CambriaFontType.Regular(21f), Size = new Size(65, 25), Dock = DockStyle.Right };
            var deaths = new Label() { Text = player.Deaths.ToString(), ForeColor = color, Font = Appearances.CambriaFontType.Regular(21f), Size = new Size(65, 25), Dock = DockStyle.Right };
			var ping = new Label() { Text = player.Ping.ToString(), ForeColor = color, Font = Appearances.CambriaFontType.Regular(21f), Size = new Size(65, 25), Dock = DockStyle.Right };
			el.Children.Add(ping, deaths, kills, name);

			// Runs after the base cells are added, so extra columns join a complete row.
			AddModeSpecificColumns(el, player);

            e.Control = el;
        }
        /// <summary>
        /// Empty by default, so base rows have only the four standard cells.
        /// </summary>
        protected virtual void AddModeSpecificColumns(Panel panel, PlayerData player)
        {
        }

        #endregion
    }
}
