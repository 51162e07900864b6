/*
 * Builds one fixed-layout row of a raid objective list: six labels placed left to right at set
 * pixel offsets and an action button at the right end. The constructor creates and positions every
 * child. SetOnActionButtonClicked wires the button and keeps its own record of the handlers it
 * attached so they can be detached later.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using System.Collections.Generic;

namespace BelroTo.Mod
{
    public class RaidObjectiveItemView : Control
    {
        Label ObjectiveName;
        Label MinTroops;
        Label MaxTroops;
        Label Loot;
        Label MaxTeamSize;
        Label TravelTime;
        Button ActionButton;
        /// <summary>
        /// Mirrors the handlers attached to ActionButton.Click through SetOnActionButtonClicked so
        /// they can be detached later. Handlers added to Click by any other route are not in it.
        /// </summary>
        List<ControlEventHandler> ActionButtonEventHandlers = new List<ControlEventHandler>();

        public RaidObjectiveItemView()
        {
            ControlStyle = null;

            Size = new Size(1062.9969f, 30);
            ContentMargin = new Padding(0);

            // The row is anchored to the bottom, left and right of its parent. The labels are
            // anchored Top|Left, while the button alone is anchored Top|Right.
            Anchor = (AnchorStyle.Bottom | AnchorStyle.Left | AnchorStyle.Right);

            ObjectiveName = new Label();
            ObjectiveName.Size = new Size(249, 23);
            ObjectiveName.Position = new Point(10, 7);
            ObjectiveName.Anchor = (AnchorStyle.Top | AnchorStyle.Left);
            ObjectiveName.Text = "Objective Name Goes Here";
            ObjectiveName.Font = Appearances.SongStd.Regular(20);
            ObjectiveName.ForeColor = new Color(0xFF, 0xFF, 0xFF);
            ObjectiveName.BackColor = new Color(0x0, 0xFF, 0xFF);
            ObjectiveName.TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Overflow;
            ObjectiveName.TextAlign = Alignment.MiddleLeft;
            Children.Add(ObjectiveName);

            MinTroops = new Label();
            MinTroops.Size = new Size(127, 23);
            // Labels sit edge to edge: the name spans x 10 to 259 and this one starts at 259. The
            // next starts at 386, which is 259 plus 127.
            MinTroops.Position = new Point(259, 9);
            MinTroops.Anchor = (AnchorStyle.Top | AnchorStyle.Left);
            MinTroops.Text = "100";
            MinTroops.Font = Appearances.SongStd.Regular(20);
            MinTroops.ForeColor = new Color(0xFF, 0xFF, 0xFF);
            MinTroops.BackColor = new Color(0x0, 0xFF, 0xFF);
            MinTroops.TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Overflow;
            MinTroops.TextAlign = Alignment.MiddleLeft;
            Children.Add(MinTroops);

            MaxTroops = new Label();
            MaxTroops.Size = new Size(132, 23);
            MaxTroops.Position = new Point(386, 7);
            MaxTroops.Anchor = (AnchorStyle.Top | AnchorStyle.Left);
            MaxTroops.Text = "1000";
            MaxTroops.Font = Appearances.SongStd.Regular(20);
            MaxTroops.ForeColor = new Color(0xFF, 0xFF, 0xFF);
            MaxTroops.BackColor = new Color(0x0, 0xFF, 0xFF);
            MaxTroops.TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Overflow;
            MaxTroops.TextAlign = Alignment.MiddleLeft;
            Children.Add(MaxTroops);

            Loot = new Label();
            Loot.Size = new Size(49, 23);
            // Loot starts at 535, leaving a 17 pixel gap after the maximum-troops label ends at
            // 518.
            Loot.Position = new Point(535, 7);
            Loot.Anchor = (AnchorStyle.Top | AnchorStyle.Left);
            Loot.Text = "1/5";
            Loot.Font = Appearances.SongStd.Regular(20);
            Loot.ForeColor = new Color(0xFF, 0xFF, 0xFF);
            Loot.BackColor = new Color(0x0, 0xFF, 0xFF);
            Loot.TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Overflow;
            Loot.TextAlign = Alignment.MiddleLeft;
            Children.Add(Loot);

            MaxTeamSize = new Label();
            MaxTeamSize.Size = new Size(94, 23);
            MaxTeamSize.Position = new Point(603, 6);
            MaxTeamSize.Anchor = (AnchorStyle.Top | AnchorStyle.Left);
            MaxTeamSize.Text = "24";
            MaxTeamSize.Font = Appearances.SongStd.Regular(20);
            MaxTeamSize.ForeColor = new Color(0xFF, 0xFF, 0xFF);
            MaxTeamSize.BackColor = new Color(0x0, 0xFF, 0xFF);
            MaxTeamSize.TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Overflow;
            MaxTeamSize.TextAlign = Alignment.MiddleLeft;
            Children.Add(MaxTeamSize);

            TravelTime = new Label();
            TravelTime.Size = new Size(49, 23);
            TravelTime.Position = new Point(721, 6);
            TravelTime.Anchor = (AnchorStyle.Top | AnchorStyle.Left);
            TravelTime.Text = "24 hrs";
            TravelTime.Font = Appearances.SongStd.Regular(20);
            TravelTime.ForeColor = new Color(0xFF, 0xFF, 0xFF);
            TravelTime.BackColor = new Color(0x0, 0xFF, 0xFF);
            TravelTime.TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Overflow;
            TravelTime.TextAlign = Alignment.MiddleLeft;
            Children.Add(TravelTime);

            ActionButton = new Button(Appearances.HudButtonSmallNoContentMargin);
            ActionButton.Size = new Size(104, 23);
            // Starts at 955 with width 104, so it ends at 1059, about 4 pixels inside the row's
            // initial right edge of 1062.9969.
            ActionButton.Position = new Point(955, 7);
            ActionButton.Anchor = (AnchorStyle.Top | AnchorStyle.Right);
            ActionButton.Text = "ATTACK";
            ActionButton.Font = Appearances.SongStd.Regular(16);
            ActionButton.ForeColor = new Color(0xFF, 0xFF, 0xFF);
            ActionButton.TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Overflow;
            ActionButton.TextAlign = Alignment.Fit;
            Children.Add(ActionButton);
        }

        /// <summary>
        /// Attaches handler to the button click. With removeAllExisting true, every handler this
        /// view attached earlier is detached first, leaving the new one as the only tracked
        /// handler. With false, only an earlier copy of the same handler is detached, so two calls
        /// with one handler leave it attached once. A null handler attaches nothing, so passing
        /// null with the default simply clears the tracked handlers.
        /// </summary>
        public void SetOnActionButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var h in ActionButtonEventHandlers)
                    ActionButton.Click -= h;
                // Cleared only after detaching, because the loop walks this list to know which
                // handlers to remove.
                ActionButtonEventHandlers.Clear();
            }
            else
            {
                if (ActionButtonEventHandlers.Contains(handler))
                {
                    ActionButton.Click -= handler;
                    ActionButtonEventHandlers.Remove(handler);
                }
            }

            if (handler != null)
            {
                ActionButton.Click += handler;
                ActionButtonEventHandlers.Add(handler);
            }
        }
    }
}
