/*
 * Builds one row for a regiment, with the commander's titled name on the left and the troop count
 * on the right. The count is shown as a button when troops may be modified and as a plain label
 * otherwise. The constructor creates the three children once. Setup refreshes them and may be
 * called again on the same row. Clicks on the troop button are wired through
 * SetOnTroopsButtonClicked, which keeps its own record of attached handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BelroTo.Sdk.Gui;
using BelroTo.Common;
using BelroTo.Sdk;
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Dto;

using BelroTo.Mod;
using BelroTo.Mod.Gui1;
using BelroTo.Mod.Systems;

using BelroTo.Mod.Systems.StrategicMap;

using static BelroTo.Sdk.Gui.AnchorStyle;

using static BelroTo.Mod.PlayerData;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class StrategicMapRegimentItemView : Control
    {
		private Label RegimentCommanderName;
		private Button TroopsButton;
		private Label Troops;

        public StrategicMapRegimentItemView()
        {
            ControlStyle = null;
            Size = new Size(768, 30F);
            ContentMargin = new Padding(0, 0, 0, 0);
            Anchor = Top;
            #region Debug Children
                RegimentCommanderName = new global::BelroTo.Sdk.Gui.Label();
                RegimentCommanderName.Size = new Size(257, 23);
                RegimentCommanderName.Position = new Point(62, 3);
                RegimentCommanderName.Anchor = Left;
                RegimentCommanderName.Text = "> Colonel Player Name";
                RegimentCommanderName.Font = Appearances.SongStd.Regular(20.0F);
                RegimentCommanderName.ForeColor = new Color(255, 255, 255, 255);
                RegimentCommanderName.BackColor = new Color(0, 255, 255, 255);
                RegimentCommanderName.TextSizing = TextSizing.Expand;
                RegimentCommanderName.TextAlign = Alignment.MiddleLeft;
                base.Children.Add(RegimentCommanderName);
            
                TroopsButton = new Button(Appearances.HudButtonSmallNoContentMargin);
                TroopsButton.Size = new Size(80, 21);
                TroopsButton.Position = new Point(395, 9);
                // The Right and CenterVertical anchor keeps the troop button aligned to the row's
                // right edge and vertical centre if the row is resized.
                TroopsButton.Anchor = Right|CenterVertical;
                TroopsButton.Text = "300";
                TroopsButton.Font = Appearances.SongStd.Regular(18.0F);
                TroopsButton.ForeColor = new Color(255, 255, 255, 255);
                TroopsButton.TextSizing = TextSizing.Expand;
                TroopsButton.TextAlign = Alignment.MiddleCenter;
                base.Children.Add(TroopsButton);
            
                // Occupies the same spot as TroopsButton; Setup shows only one of them.
                Troops = new global::BelroTo.Sdk.Gui.Label();
                Troops.Size = new Size(80, 21);
                Troops.Position = new Point(395, 3);
                Troops.Anchor = Right|CenterVertical;
                Troops.Text = "300";
                Troops.Font = Appearances.SongStd.Regular(20.0F);
                Troops.ForeColor = new Color(255, 255, 255, 255);
                Troops.BackColor = new Color(0, 255, 255, 255);
                Troops.TextSizing = TextSizing.Expand;
                Troops.TextAlign = Alignment.MiddleCenter;
                base.Children.Add(Troops);
            #endregion
        }
        
        /// <summary>
        /// Lists only the handlers attached through SetOnTroopsButtonClicked, so replacing them
        /// never detaches Click subscribers added elsewhere.
        /// </summary>
        private List<ControlEventHandler> TroopsButtonEventHandlers = new List<ControlEventHandler>();
        /// <summary>
        /// By default, all tracked handlers are removed before the new one is attached. With
        /// removeAllExisting false, an already tracked handler is detached and re-added, so it
        /// never fires twice. A null handler only clears the handlers.
        /// </summary>
        public void SetOnTroopsButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var existing in TroopsButtonEventHandlers) TroopsButton.Click -= existing;
                TroopsButtonEventHandlers.Clear();
            }
            else if (TroopsButtonEventHandlers.Contains(handler))
            {
                TroopsButton.Click -= handler;
                TroopsButtonEventHandlers.Remove(handler);
            }

            if (handler != null)
            {
                TroopsButton.Click += handler;
                TroopsButtonEventHandlers.Add(handler);
            }
        }

        public void Setup(RegimentDto regiment, bool canModifyTroops, string clanTag)
        {
            // The commander name is composed by PlayerData's GetTitlesPlayerName from the title,
            // the name, the clan tag and white as the colour.
            RegimentCommanderName.Text = GetTitlesPlayerName(regiment.PlayerTitle, regiment.PlayerName, Color.White, clanTag, false);
            // canModifyTroops switches between the clickable button and the read-only label. Both
            // get the same count text so either one shows the current value.
            TroopsButton.Visible = canModifyTroops;
            Troops.Visible = !canModifyTroops;
            TroopsButton.Text = $"{regiment.Troops}";
            Troops.Text = $"{regiment.Troops}";
        }
	}
}
