/*
 * Shows armies and their regiments in one scrollable list, with an OK button, column header labels
 * and a tip line in a fixed layout. SetItems flattens the armies into list rows, each army
 * followed by its regiments, and stores the data model. When the list draws a row, ListDrawItem
 * builds a row view for an army or a regiment and routes that row's button clicks to the public
 * callbacks. SetItems must run before any row is drawn, because row setup reads the stored model.
 */
using BelroTo.Sdk.Gui;
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Gui1;
using BelroTo.Mod.Systems.StrategicMap;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using System.Collections.ObjectModel;

namespace BelroTo.Mod
{
    public class StrategicMapEnlistingView : Control
    {
        /// <summary>
        /// Invoked with the army whose row's troops button was clicked; the owner of this view
        /// assigns it before rows are drawn.
        /// </summary>
        public Action<MapArmyDto> OnArmyTroopsClicked;
        /// <summary>
        /// Invoked with the army whose row's disband button was clicked.
        /// </summary>
        public Action<MapArmyDto> OnDisbandClicked;
        /// <summary>
        /// Invoked with the regiment whose row's troops button was clicked.
        /// </summary>
        public Action<RegimentDto> OnRegimentTroopsClicked;

        private Button OKButton;
        private Label Title;
        private Label CommandersLabel;
        private Label TroopsLabel;
        private ListBox ArmyList;
        private Label MarchTimeLabel;
        private Label TipText;
        private Label NeededLabel;        
        private string clanTag;
        /// <summary>
        /// Set by SetItems and read while rows are drawn: army rows receive it whole, and regiment
        /// rows read its status for the player ID and clan tag.
        /// </summary>
        StrategicMapDataModel model;
        /// <summary>
        /// Records every handler this view attached to OKButton.Click. An event handler can only be
        /// detached by passing the same reference again, so SetOnOKButtonClicked needs this list to
        /// remove earlier ones.
        /// </summary>
        private List<ControlEventHandler> OKButtonEventHandlers = new List<ControlEventHandler>();

        public StrategicMapEnlistingView()
        {
            ControlStyle = Appearances.WindowThinBorderWithBar;
            Size = new Size(870.0f, 637.816f);
            ContentMargin = new Padding(0.0f);
            Anchor = AnchorStyle.None;
            OKButton = new Button(Appearances.HudButtonSmall);

            OKButton.Size = new Size(212.0f, 39.0f);
            OKButton.Position = new Point(326.25f, 14.0f);
            OKButton.Anchor = AnchorStyle.Bottom;
            OKButton.Text = "OK";
            OKButton.Font = Appearances.SongStd.Regular(20.0f); // HEX: 0x14
            OKButton.ForeColor = new Color(255, 255, 255, 255); //#FFFFFFFF
            OKButton.TextSizing = TextSizing.Fit;
            OKButton.TextAlign = Alignment.MiddleCenter;
            Children.Add(OKButton);
            Title = new Label();
            Title.Size = new Size(289.0f, 23.0f);
            Title.Position = new Point(296.25f, 600.316f);
            Title.Anchor = AnchorStyle.CenterHorizontal;
            Title.Text = "ARMY ENLISTMENT";
            Title.Font = Appearances.SongStd.Regular(20.0f); // HEX: 0x14
            Title.ForeColor = new Color(255, 255, 255, 255); //#FFFFFFFF
            Title.BackColor = new Color(0, 255, 255, 255); //#FF00FFFF
            Title.TextSizing = TextSizing.Fit;
            Title.TextAlign = Alignment.TopCenter;
            Children.Add(Title);
            CommandersLabel = new Label();
            CommandersLabel.Size = new Size(254.0f, 23.0f);
            CommandersLabel.Position = new Point(28.5f, 548.0f);
            CommandersLabel.Anchor = AnchorStyle.TopLeft;
            CommandersLabel.Text = "COMMANDERS";
            CommandersLabel.Font = Appearances.SongStd.Regular(20.0f); // HEX: 0x14
            CommandersLabel.ForeColor = new Color(255, 255, 255, 255); //#FFFFFFFF
            CommandersLabel.BackColor = new Color(0, 255, 255, 255); //#FF00FFFF
            CommandersLabel.TextSizing = TextSizing.Fit;
            CommandersLabel.TextAlign = Alignment.TopLeft;
            Children.Add(CommandersLabel);
            TroopsLabel = new Label();
            TroopsLabel.Size = new Size(76.0f, 23.0f);
            TroopsLabel.Position = new Point(412.5f, 548.0f);
            TroopsLabel.Anchor = AnchorStyle.TopLeft;
            TroopsLabel.Text = "TROOPS";
            TroopsLabel.Font = Appearances.SongStd.Regular(20.0f); // HEX: 0x14
            TroopsLabel.ForeColor = new Color(255, 255, 255, 255); //#FFFFFFFF
            TroopsLabel.BackColor = new Color(0, 255, 255, 255); //#FF00FFFF
            TroopsLabel.TextSizing = TextSizing.Fit;
            TroopsLabel.TextAlign = Alignment.TopLeft;
            Children.Add(TroopsLabel);
            ArmyList = new ListBox(Appearances.ListBox);
            ArmyList.Size = new Size(845.5f, 455.0f);
            ArmyList.Position = new Point(14.5f, 88.0f);
            ArmyList.Anchor = AnchorStyle.Center;
            ArmyList.Text = "";
            ArmyList.Font = Appearances.SongStd.Regular(12.0f); // HEX: 0xC
            ArmyList.ForeColor = new Color(255, 255, 255, 255); //#FFFFFFFF
            ArmyList.BackColor = new Color(0, 0, 0, 0); //#00000000
            // Rows cannot be selected, so the buttons inside each row view are the only way to act
            // on an item.
            ArmyList.SelectionMode = SelectionMode.None;
            Children.Add(ArmyList);
            MarchTimeLabel = new Label();
            MarchTimeLabel.Size = new Size(210.0f, 23.0f);
            MarchTimeLabel.Position = new Point(603.5f, 548.0f);
            MarchTimeLabel.Anchor = AnchorStyle.TopLeft;
            MarchTimeLabel.Text = "MARCH STARTS";
            MarchTimeLabel.Font = Appearances.SongStd.Regular(20.0f); // HEX: 0x14
            MarchTimeLabel.ForeColor = new Color(255, 255, 255, 255); //#FFFFFFFF
            MarchTimeLabel.BackColor = new Color(0, 255, 255, 255); //#FF00FFFF
            MarchTimeLabel.TextSizing = TextSizing.Fit;
            MarchTimeLabel.TextAlign = Alignment.TopLeft;
            Children.Add(MarchTimeLabel);
            TipText = new Label();
            TipText.Size = new Size(523.0f, 23.0f);
            TipText.Position = new Point(28.5f, 60.0f);
            TipText.Anchor = AnchorStyle.TopLeft;
            TipText.Text = "Click the troop number button to add a regiment or more troops";
            TipText.Font = Appearances.SongStd.Regular(20.0f); // HEX: 0x14
            TipText.ForeColor = new Color(255, 255, 255, 255); //#FFFFFFFF
            TipText.BackColor = new Color(0, 255, 255, 255); //#FF00FFFF
            TipText.TextSizing = TextSizing.Fit;
            TipText.TextAlign = Alignment.TopLeft;
            Children.Add(TipText);

            NeededLabel = new Label();
            NeededLabel.Size = new Size(89.0f, 23.0f);
            NeededLabel.Position = new Point(509.5f, 548.0f);
            NeededLabel.Anchor = AnchorStyle.TopLeft;
            NeededLabel.Text = "REQUIRED";
            NeededLabel.Font = Appearances.SongStd.Regular(20.0f); // HEX: 0x14
            NeededLabel.ForeColor = new Color(255, 255, 255, 255); //#FFFFFFFF
            NeededLabel.BackColor = new Color(0, 255, 255, 255); //#FF00FFFF
            NeededLabel.TextSizing = TextSizing.Fit;
            NeededLabel.TextAlign = Alignment.TopLeft;
            Children.Add(NeededLabel);
        }

        /// <summary>
        /// By default, detaches every handler added here before attaching the new one, so the OK
        /// button runs exactly one handler. With removeAllExisting false, other handlers stay, and
        /// a handler that is already attached is first detached so that adding it again does not
        /// make it run twice. Passing null with the default clears all handlers and adds none.
        /// </summary>
        public void SetOnOKButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var h in OKButtonEventHandlers)
                {
                    OKButton.Click -= h;
                }
                OKButtonEventHandlers.Clear();
            }
            else if (OKButtonEventHandlers.Contains(handler))
            {
                OKButton.Click -= handler;
                OKButtonEventHandlers.Remove(handler);
            }
            if (handler != null)
            {
                OKButton.Click += handler;
                OKButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Rows keep input order: each army is followed directly by its OurClanRegiments. For
        /// example, army A with 3 regiments and army B with none give 5 rows: A, A's three
        /// regiments, then B.
        /// </summary>
        public void SetItems(IEnumerable<MapArmyDto> armies, StrategicMapDataModel m)
        {
            model = m;
            ArmyList.DrawMode = DrawMode.OwnerDrawn;
            // Detaching before attaching keeps one subscription when SetItems is called again.
            // Otherwise ListDrawItem would run once per earlier call for every row.
            ArmyList.DrawItem -= ListDrawItem;
            ArmyList.DrawItem += ListDrawItem;

            var items = new List<object>();
            foreach (var army in armies)
            {
                items.Add(army);
                items.AddRange(army.OurClanRegiments);
            }
            // A new collection replaces any rows from an earlier call rather than adding to them.
            ArmyList.Items = new ObservableCollection<object>(items);
            ArmyList.SelectionMode = SelectionMode.None;
            // The tip is shown only when at least one row exists; an empty army sequence hides it.
            TipText.Visible = items.Count > 0;
        }

        public void SetTimeTitle(string title)
        {
            MarchTimeLabel.Text = title;
        }

        /// <summary>
        /// Called by the list for each row to supply the control that draws it. The row view type
        /// is chosen from the item's runtime type, and items of any other type leave e.Control
        /// unset.
        /// </summary>
        protected void ListDrawItem(Control sender, DrawItemEventArgs<object> e)
        {
            if (e.Item is MapArmyDto)
            {
                var view = new StrategicMapEnlistingArmyItemView();                
                view.Setup(e.Item as MapArmyDto, model);
                // The lambdas capture e and pass along this row's own army, so each row's buttons
                // report the item they belong to.
                view.SetOnTroopsButtonClicked(c => { OnArmyTroopsClicked(e.Item as MapArmyDto); });
                view.SetOnDisbandButtonClicked(c => { OnDisbandClicked(e.Item as MapArmyDto); });
                e.Control = view;
            }
            else if(e.Item is RegimentDto)
            {
                var view = new StrategicMapRegimentItemView();
                var regiment = (e.Item as RegimentDto);
                // The second argument is true only when the regiment's PlayerId matches the player
                // ID in the model's status. This reads the model stored by SetItems.
                view.Setup(regiment, regiment.PlayerId == model.GetStatus().PlayerID, model.GetStatus().ClanTag);
                // Clicking this regiment's troops button hands this row's regiment to
                // OnRegimentTroopsClicked.
                view.SetOnTroopsButtonClicked(c => { OnRegimentTroopsClicked(e.Item as RegimentDto); });
                e.Control = view;
            }
        }
    }
}
