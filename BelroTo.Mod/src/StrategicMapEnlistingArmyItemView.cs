/*
 * Builds one fixed-layout row that describes an army's order on the strategic map. The row holds a
 * target caption, a troop count shown either as a button or as a plain label, an acceptable troop
 * range, a time caption and a disband button. The constructor creates these children once. Setup
 * fills them from a MapArmyDto and a StrategicMapDataModel, and it can be called again to reuse
 * the row for another army. Click behaviour is attached separately through the two SetOn...Clicked
 * methods, which track their own handlers so they can be replaced without disturbing other
 * subscribers.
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
    public class StrategicMapEnlistingArmyItemView : Control
    {
		private Label TargetName;
		private Label TimeRemaining;
		private Button TroopsButton;
		private Label Troops;
		private Button DisbandButton;
		private Label TroopsRange;

        public StrategicMapEnlistingArmyItemView()
        {
            ControlStyle = null;
            Size = new Size(860, 43.384F);
            ContentMargin = new Padding(0, 0, 0, 0);
            
            Anchor = Top;
            #region Children
                // Every caption set in this constructor is overwritten by Setup, except the
                // disband button's text.
                TargetName = new Label();
                TargetName.Size = new Size(380, 23);
                TargetName.Position = new Point(10, 6);
                TargetName.Anchor = TopLeft;
                TargetName.Text = "Marching on: Fief Name";
                TargetName.Font = Appearances.SongStd.Regular(20.0F);
                TargetName.ForeColor = new Color(255, 255, 255, 255);
                TargetName.BackColor = new Color(0, 255, 255, 255);
                TargetName.TextSizing = TextSizing.Expand;
                TargetName.TextAlign = Alignment.MiddleLeft;
                base.Children.Add(TargetName);
           
                TimeRemaining = new Label();
                TimeRemaining.Size = new Size(155, 23);
                TimeRemaining.Position = new Point(586, 6);
                TimeRemaining.Anchor = TopLeft;
                TimeRemaining.Text = "30 November 00:00";
                TimeRemaining.Font = Appearances.SongStd.Regular(20.0F);
                TimeRemaining.ForeColor = new Color(255, 255, 255, 255);
                TimeRemaining.BackColor = new Color(0, 255, 255, 255);
                TimeRemaining.TextSizing = TextSizing.Expand;
                TimeRemaining.TextAlign = Alignment.MiddleLeft;
                base.Children.Add(TimeRemaining);
            
                TroopsButton = new Button(Appearances.HudButtonSmallNoContentMargin);
                TroopsButton.Size = new Size(80, 25);
                TroopsButton.Position = new Point(395, 8);
                TroopsButton.Anchor = TopLeft;
                TroopsButton.Text = "300";
                TroopsButton.Font = Appearances.SongStd.Regular(18.0F);
                TroopsButton.ForeColor = new Color(255, 255, 255, 255);
                TroopsButton.TextSizing = TextSizing.Expand;
                TroopsButton.TextAlign = Alignment.MiddleCenter;
                base.Children.Add(TroopsButton);
            
                // Same x position and width as TroopsButton, so the two overlap; Setup makes
                // exactly one of them visible.
                Troops = new global::BelroTo.Sdk.Gui.Label();
                Troops.Size = new Size(80, 34.01F);
                Troops.Position = new Point(395, -5);
                Troops.Anchor = TopLeft;
                Troops.Text = "300";
                Troops.Font = Appearances.SongStd.Regular(20.0F);
                Troops.ForeColor = new Color(255, 255, 255, 255);
                Troops.BackColor = new Color(0, 255, 255, 255);
                Troops.TextSizing = TextSizing.Expand;
                Troops.TextAlign = Alignment.MiddleCenter;
                base.Children.Add(Troops);
           
                DisbandButton = new Button(Appearances.HudButtonSmallNoContentMargin);
                DisbandButton.Size = new Size(107, 25);
                DisbandButton.Position = new Point(746, 8);
                DisbandButton.Anchor = TopLeft;
                DisbandButton.Text = "DISBAND";
                DisbandButton.Font = Appearances.SongStd.Regular(18.0F);
                DisbandButton.ForeColor = new Color(255, 255, 255, 255);
                DisbandButton.TextSizing = TextSizing.Expand;
                DisbandButton.TextAlign = Alignment.MiddleCenter;
                base.Children.Add(DisbandButton);
            
                TroopsRange = new global::BelroTo.Sdk.Gui.Label();
                TroopsRange.Size = new Size(78, 23);
                TroopsRange.Position = new Point(494, 6);
                TroopsRange.Anchor = TopLeft;
                TroopsRange.Text = "100-1600";
                TroopsRange.Font = Appearances.SongStd.Regular(20.0F);
                TroopsRange.ForeColor = new Color(255, 255, 255, 255);
                TroopsRange.BackColor = new Color(0, 255, 255, 255);
                TroopsRange.TextSizing = TextSizing.Expand;
                TroopsRange.TextAlign = Alignment.MiddleLeft;
                base.Children.Add(TroopsRange);
            #endregion
        }

        /// <summary>
        /// Records only the handlers attached through SetOnTroopsButtonClicked, so that later calls
        /// detach exactly those and leave any other Click subscribers in place.
        /// </summary>
        private List<ControlEventHandler> TroopsButtonEventHandlers = new List<ControlEventHandler>();
        /// <summary>
        /// With removeAllExisting true, every tracked handler is detached before the new one is
        /// attached. With false, a handler that is already tracked is detached and re-added, so it
        /// never fires twice. Passing null with the default just clears all tracked handlers.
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

        private List<ControlEventHandler> DisbandButtonEventHandlers = new List<ControlEventHandler>();
        /// <summary>
        /// Follows the same replacement rules as SetOnTroopsButtonClicked, applied to DisbandButton
        /// and its own tracking list.
        /// </summary>
        public void SetOnDisbandButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var existing in DisbandButtonEventHandlers) DisbandButton.Click -= existing;
                DisbandButtonEventHandlers.Clear();
            }
            else if (DisbandButtonEventHandlers.Contains(handler))
            {
                DisbandButton.Click -= handler;
                DisbandButtonEventHandlers.Remove(handler);
            }

            if (handler != null)
            {
                DisbandButton.Click += handler;
                DisbandButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Fills the target caption and the min-max troop range from one of three cases: defending,
        /// ambushing, or marching on an objective. It then formats the time caption and chooses
        /// between the button and the label for the troop count.
        /// </summary>
        public void Setup(MapArmyDto army, StrategicMapDataModel model)
        {
            // Hidden at the start of every call so that a reused row does not keep the button from
            // a previous army; only the marched-on case shows it again.
            DisbandButton.Visible = false;
            int minTroops = 0;
            int maxTroops = 0;

            // An opposing army ID above zero selects the defend or ambush captions. Zero or a
            // negative ID falls through to the marching case.
            if (army.Order.OpposingArmyID > 0)
            {
                //We either want to ambush an army, or defend an objective against one
                if (army.FiefDefenders)
                {
                    // If the opposing army is not found, -1 is passed as the clan ID, and a null
                    // clan leaves the name empty in the caption.
                    TargetName.Text = $"Defending against: {model.GetClan(model.GetArmy(army.Order.OpposingArmyID)?.InitiatingClanID ?? -1)?.Name}";
                    var objective = model.GetObjective(army.Order.TargetLocation.ObjectiveID);
                    // A missing objective yields a range of 0-0.
                    minTroops = objective?.CalcMinimumTroopsIncludingOccupancy() ?? 0;
                    maxTroops = objective?.CalcMaximumTroopsIncludingOccupancy() ?? 0;
                }
                else
                {
                    TargetName.Text = $"Ambushing: {model.GetClan(model.GetArmy(army.Order.OpposingArmyID)?.InitiatingClanID ?? -1)?.Name}";
                    // The minimum is 30% of the opposing army's troops, truncated by the int cast.
                    // For example, 1000 troops gives a range of 300-1000, and 15 troops gives 4
                    // (from 4.5) to 15.
                    minTroops = (int)((model.GetArmy(army.Order.OpposingArmyID)?.TroopTotal ?? 0) * 0.3f);
                    maxTroops = (model.GetArmy(army.Order.OpposingArmyID)?.TroopTotal ?? 0);
                }
            }
            else
            {
                var objective = model.GetObjective(army.Order.TargetLocation.ObjectiveID);
                TargetName.Text = $"Marching on: {objective?.Name}" ?? "";

                // A null objective or a null status counts as not marched on.
                if (objective?.Status?.MarchedOn ?? false)
                {
                    // Appends a sequence built from Color.Red's hex value before the warning text,
                    // then reveals the disband option.
                    TargetName.Text += $"\uE0000{Color.Red.Value.ToString("X")}\uE000(Others marching!)";
                    DisbandButton.Visible = true;
                }

                minTroops = objective?.CalcMinimumTroopsIncludingOccupancy() ?? 0;
                maxTroops = objective?.CalcMaximumTroopsIncludingOccupancy() ?? 0;
            }
            
            // A positive span means the order's end time is still in the future.
            var timeSpan = (army.Order.EndTime - DateTime.UtcNow);
            if (timeSpan.TotalSeconds > 0)
            {
                // SpecifyKind makes EndTime count as UTC whatever Kind it carries, so
                // ConvertTimeFromUtc can shift it to local time.
                var remainingDate = System.TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(army.Order.EndTime, DateTimeKind.Utc), System.TimeZoneInfo.Local);
                // Only the day of the month is compared with the local current date. A match shows
                // "Today HH:mm"; any other day shows the day, month name and time.
                if (remainingDate.Day != System.DateTime.Now.Day)
                {
                    TimeRemaining.Text = remainingDate.ToString("d MMMM HH:mm");
                }
                else
                {
                    TimeRemaining.Text = $"Today {remainingDate.ToString("HH:mm")}";
                }
            }
            else
            {
                // Once the end time has passed, orders with an opposing army read "Arrived" and
                // all other orders read "Ready to march!".
                TimeRemaining.Text = army.Order.OpposingArmyID > 0 ? "Arrived" : "Ready to march!";
            }



            // The red sequence is prefixed only when a positive minimum exists and the army falls
            // short of it. For example, a minimum of 100 with 80 troops renders "100-1600" marked
            // red. A minimum of 0 is never marked.
            TroopsRange.Text = $"{(minTroops > 0 && army.TroopTotal < minTroops ? $"\uE0000{Color.Red.Value.ToString("X")}\uE000" : "")}{minTroops}-{maxTroops}";
            // Exactly one of the two overlapping troop controls is visible. The clickable button
            // appears only when the player has no regiment in this army.
            TroopsButton.Visible = !army.PlayerHasRegiment;
            Troops.Visible = army.PlayerHasRegiment;

            // Both controls receive the same count, so switching visibility on a later Setup call
            // never shows stale text.
            TroopsButton.Text = $"{army.TroopTotal}";
            Troops.Text = $"{army.TroopTotal}";
        }
	}
}
