/*
 * Builds a score HUD with two side labels showing the troop counts of the first two teams and a
 * vertical strip with one label per capturable point, coloured by the team that holds it. The
 * constructor sets up the troop bindings once. UpdateData creates the point labels the first time
 * it gets points, then recolours them by index on every call. It therefore relies on later point
 * lists keeping the same count and order as the one that created the labels.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using static BelroTo.Sdk.Internals.Network.Client;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod.GameModes.ConquestBattle.Client.Gui
{
    internal class HudScore : Panel
    {
        /// <summary>
        /// Left label (red) tied to the first team's troop count.
        /// </summary>
        Label _team1;
        /// <summary>
        /// Right label (blue) tied to the second team's troop count.
        /// </summary>
        Label _team2;
        /// <summary>
        /// Holds one label per capturable point, filled lazily by UpdateData.
        /// </summary>
        FlowLayoutPanel _points;

        public HudScore(IEnumerable<ConquestBattleTeam> teams)
        {
            _team1 = new Label
            {
                Position = new Point(0, 30),
                Size = new Size(50, 100),
                ForeColor = Color.White,
                BackColor = Color.Red,
                Dock = DockStyle.Left
            };

            _team2 = new Label
            {
                Position = new Point(0, 0),
                Size = new Size(50, 100),
                ForeColor = Color.White,
                BackColor = Color.Blue,
                Dock = DockStyle.Right
            };

            // Binds each label's Text to a team's Troops. ElementAt needs at least two teams in
            // the sequence, or it throws.
            _team1.DataBinding.Add(
                teams.ElementAt(0),
                (ConquestBattleTeam e) => e.Troops,
                (Label e) => e.Text);
            _team2.DataBinding.Add(
                teams.ElementAt(1),
                (ConquestBattleTeam e) => e.Troops,
                (Label e) => e.Text);


            _points = new FlowLayoutPanel
            {
                Size = new Size(50, 25),
                Dock = DockStyle.Top,
                FlowDirection = FlowDirection.Vertical,
                WidthTransform = DimensionTransform.Fixed
            };

            Children.Add(_team1, _team2, _points);
            Size = new Size(200, 100);
        }

        public void UpdateData(List<CapturablePointClientInfo> points)
        {
            // The strip is filled only while it has no children, so the first non-empty list sets
            // the number of labels. An empty list creates none, and a later call can still fill
            // the strip.
            if (!_points.HasChildren)
            {
                foreach (var p in points)
                {
                    _points.Children.Add(new Label
                    {
                        Size = new Size(100, 10),
                        Margin = new Padding(1, 0, 1, 0)
                    });
                }
            }

            for (int i = 0; i < points.Count; i++)
            {
                var point = points[i];
                // Label i stands for point i. This works only because the labels were created in
                // the same order as the list.
                var control = _points.Children[i];

                // TeamId -1 gives white, 1 red and 2 blue, matching the team labels. Any other id
                // gives BlueViolet.
                switch (point.TeamId)
                {
                    case -1:
                        control.BackColor = Color.White;
                        break;
                    case 1:
                        control.BackColor = Color.Red;
                        break;
                    case 2:
                        control.BackColor = Color.Blue;
                        break;
                    default:
                        control.BackColor = Color.BlueViolet;
                        break;
                }

                // A capture in progress overrides the owner colour, so a red point being captured
                // shows brown.
                if (point.CapturingInProgress)
                {
                    control.BackColor = Color.Brown;
                }
            }
        }
    }
}
