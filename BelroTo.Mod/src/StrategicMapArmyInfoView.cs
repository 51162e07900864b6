/*
 * Builds a fixed-size info panel for one army on the strategic map and fills it from a MapArmyDto
 * plus lookups in a StrategicMapDataModel. The constructor creates a title and seven caption/value
 * label pairs, adds each as a child, and keeps a reference to each in a readonly field. SetDetails
 * then replaces the placeholder text of the value labels. Depending on the army's order state, it
 * also sets the status text and the caption of the time row. SetDetails only changes Text on
 * labels the constructor already made, and layout, fonts and colors are never changed after
 * construction.
 */
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Gui1;
using BelroTo.Mod.Systems.StrategicMap;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class StrategicMapArmyInfoView : Control
    {
        /// <summary>
        /// Each label is created once in the constructor and added to Children, and these fields
        /// keep handles so SetDetails can rewrite text later. A row pairs a caption field ending in
        /// Label with the value field named without that suffix.
        /// </summary>
        private readonly Label Title;
        private readonly Label ClanLabel;
        private readonly Label Clan;
        private readonly Label TroopsLabel;
        private readonly Label Troops;
        private readonly Label TargetLabel;
        private readonly Label Target;
        private readonly Label TimeLabel;
        private readonly Label Time;
        private readonly Label RegimentsLabel;
        private readonly Label Regiments;
        private readonly Label StatusLabel;
        private readonly Label Status;
        private readonly Label CommanderLabel;
        private readonly Label Commander;

        /// <summary>
        /// Places children by absolute position rather than by a layout container. Captions sit at
        /// x 29.5 and values at x 180.5, and the rows are 32 units apart in Y, from 217.038 for
        /// clan down to 25.038 for time. The title sits alone at 279.038. Moving a row means giving
        /// both labels of the pair the same new Y.
        /// </summary>
        public StrategicMapArmyInfoView()
        {
            ControlStyle = Appearances.WindowThinBorderWithBar;
            // The panel's size is fixed, and a ContentMargin of zero adds no padding around the
            // children.
            Size = new Size(383.965f, 316.538f);
            ContentMargin = new Padding(0f);
            Anchor = AnchorStyle.None;
            // The title is anchored to Top only, with its text aligned bottom-right, and
            // SetDetails never changes its "ARMY" text.
            Title = new Label
            {
                Size = new Size(320f, 23f),
                Position = new Point(35.2325f, 279.038f),
                Anchor = AnchorStyle.Top,
                Text = "ARMY",
                Font = Appearances.SongStd.Regular(20f),
                ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                BackColor = new Color(0, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                TextSizing = TextSizing.AutoHeight,
                TextAlign = Alignment.Bottom | Alignment.Right
            };
            Children.Add(Title);
            // Caption labels are anchored Top|Left only, so their position and width stay the same
            // if the panel resizes. Every caption uses the same background color, which differs
            // from the one used by the value labels.
            ClanLabel = new Label
            {
                Size = new Size(159f, 27f),
                Position = new Point(29.5f, 217.038f),
                Anchor = AnchorStyle.Top | AnchorStyle.Left,
                Text = "CLAN",
                Font = Appearances.SongStd.Regular(20f),
                ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                BackColor = new Color(0, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                TextSizing = TextSizing.AutoHeight,
                TextAlign = Alignment.Middle | Alignment.Right
            };
            Children.Add(ClanLabel);
            // Value labels add Right to their anchor so they stretch with the panel's width, and
            // their widths differ by row, from 132.465 to 193.465. Placeholder text such as "Clan
            // name" shows only until SetDetails is first called.
            Clan = new Label
            {
                Size = new Size(174.465f, 27f),
                Position = new Point(180.5f, 217.038f),
                Anchor = AnchorStyle.Top | AnchorStyle.Left | AnchorStyle.Right,
                Text = "Clan name",
                Font = Appearances.SongStd.Regular(20f),
                ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                BackColor = new Color(0, 0, 0, 0),
                TextSizing = TextSizing.AutoHeight,
                TextAlign = Alignment.Middle | Alignment.Right
            };
            Children.Add(Clan);
            TroopsLabel = new Label
            {
                Size = new Size(134f, 27f),
                Position = new Point(29.5f, 185.038f),
                Anchor = AnchorStyle.Top | AnchorStyle.Left,
                Text = "TROOPS",
                Font = Appearances.SongStd.Regular(20f),
                ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                BackColor = new Color(0, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                TextSizing = TextSizing.AutoHeight,
                TextAlign = Alignment.Middle | Alignment.Right
            };
            Children.Add(TroopsLabel);
            Troops = new Label
            {
                Size = new Size(132.465f, 27f),
                Position = new Point(180.5f, 185.038f),
                Anchor = AnchorStyle.Top | AnchorStyle.Left | AnchorStyle.Right,
                Text = "0",
                Font = Appearances.SongStd.Regular(20f),
                ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                BackColor = new Color(0, 0, 0, 0),
                TextSizing = TextSizing.AutoHeight,
                TextAlign = Alignment.Middle | Alignment.Right
            };
            Children.Add(Troops);
            TargetLabel = new Label
            {
                Size = new Size(134f, 27f),
                Position = new Point(29.5f, 89.038f),
                Anchor = AnchorStyle.Top | AnchorStyle.Left,
                Text = "TARGET",
                Font = Appearances.SongStd.Regular(20f),
                ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                BackColor = new Color(0, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                TextSizing = TextSizing.AutoHeight,
                TextAlign = Alignment.Middle | Alignment.Right
            };
            Children.Add(TargetLabel);
            Target = new Label
            {
                Size = new Size(174.465f, 27f),
                Position = new Point(180.5f, 89.038f),
                Anchor = AnchorStyle.Top | AnchorStyle.Left | AnchorStyle.Right,
                Text = "Fief name",
                Font = Appearances.SongStd.Regular(20f),
                ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                BackColor = new Color(0, 0, 0, 0),
                TextSizing = TextSizing.AutoHeight,
                TextAlign = Alignment.Middle | Alignment.Right
            };
            Children.Add(Target);
            // TimeLabel is the only caption that SetDetails rewrites. Its initial "ARRIVES"
            // matches the Marching branch of SetDetails, as does the initial "Marching" of Status,
            // so an unfilled panel reads as a marching army.
            TimeLabel = new Label
            {
                Size = new Size(144f, 27f),
                Position = new Point(29.5f, 25.038f),
                Anchor = AnchorStyle.Top | AnchorStyle.Left,
                Text = "ARRIVES",
                Font = Appearances.SongStd.Regular(20f),
                ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                BackColor = new Color(0, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                TextSizing = TextSizing.AutoHeight,
                TextAlign = Alignment.Middle | Alignment.Right
            };
            Children.Add(TimeLabel);
            Time = new Label
            {
                Size = new Size(183.465f, 27f),
                Position = new Point(180.5f, 25.038f),
                Anchor = AnchorStyle.Top | AnchorStyle.Left | AnchorStyle.Right,
                Text = "Time/Date",
                Font = Appearances.SongStd.Regular(20f),
                ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                BackColor = new Color(0, 0, 0, 0),
                TextSizing = TextSizing.AutoHeight,
                TextAlign = Alignment.Middle | Alignment.Right
            };
            Children.Add(Time);
            RegimentsLabel = new Label
            {
                Size = new Size(134f, 27f),
                Position = new Point(29.5f, 153.038f),
                Anchor = AnchorStyle.Top | AnchorStyle.Left,
                Text = "REGIMENTS",
                Font = Appearances.SongStd.Regular(20f),
                ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                BackColor = new Color(0, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                TextSizing = TextSizing.AutoHeight,
                TextAlign = Alignment.Middle | Alignment.Right
            };
            Children.Add(RegimentsLabel);
            Regiments = new Label
            {
                Size = new Size(132.465f, 27f),
                Position = new Point(180.5f, 153.038f),
                Anchor = AnchorStyle.Top | AnchorStyle.Left | AnchorStyle.Right,
                Text = "0",
                Font = Appearances.SongStd.Regular(20f),
                ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                BackColor = new Color(0, 0, 0, 0),
                TextSizing = TextSizing.AutoHeight,
                TextAlign = Alignment.Middle | Alignment.Right
            };
            Children.Add(Regiments);
            // Creation order does not follow vertical order: Status and Commander are created last
            // but sit at Y 57.038 and 121.038. Row order comes only from the Position values.
            StatusLabel = new Label
            {
                Size = new Size(134f, 27f),
                Position = new Point(29.5f, 57.038f),
                Anchor = AnchorStyle.Top | AnchorStyle.Left,
                Text = "STATUS",
                Font = Appearances.SongStd.Regular(20f),
                ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                BackColor = new Color(0, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                TextSizing = TextSizing.AutoHeight,
                TextAlign = Alignment.Middle | Alignment.Right
            };
            Children.Add(StatusLabel);
            Status = new Label
            {
                Size = new Size(174.465f, 27f),
                Position = new Point(180.5f, 57.038f),
                Anchor = AnchorStyle.Top | AnchorStyle.Left | AnchorStyle.Right,
                Text = "Marching",
                Font = Appearances.SongStd.Regular(20f),
                ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                BackColor = new Color(0, 0, 0, 0),
                TextSizing = TextSizing.AutoHeight,
                TextAlign = Alignment.Middle | Alignment.Right
            };
            Children.Add(Status);
            CommanderLabel = new Label
            {
                Size = new Size(134f, 27f),
                Position = new Point(29.5f, 121.038f),
                Anchor = AnchorStyle.Top | AnchorStyle.Left,
                Text = "COMMANDER",
                Font = Appearances.SongStd.Regular(20f),
                ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                BackColor = new Color(0, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                TextSizing = TextSizing.AutoHeight,
                TextAlign = Alignment.Middle | Alignment.Right
            };
            Children.Add(CommanderLabel);
            Commander = new Label
            {
                Size = new Size(193.465f, 27f),
                Position = new Point(180.5f, 121.038f),
                Anchor = AnchorStyle.Top | AnchorStyle.Left | AnchorStyle.Right,
                Text = "Commander name",
                Font = Appearances.SongStd.Regular(20f),
                ForeColor = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
                BackColor = new Color(0, 0, 0, 0),
                TextSizing = TextSizing.AutoHeight,
                TextAlign = Alignment.Middle | Alignment.Right
            };
            Children.Add(Commander);
        }

        /// <summary>
        /// army, army.Order and army.Order.TargetLocation are dereferenced without checks, so each
        /// must be non-null. Each call rewrites all seven value labels and, in every switch branch,
        /// TimeLabel. A panel reused for another army therefore keeps no text from the previous
        /// one.
        /// </summary>
        public void SetDetails(MapArmyDto army, StrategicMapDataModel model)
        {
            // The clan is found by the army's InitiatingClanID, and if GetClan returns null,
            // ?.Name yields null and that null is assigned as the text.
            Clan.Text = model.GetClan(army.InitiatingClanID)?.Name;
            Troops.Text = army.TroopTotal.ToString();
            // The target name comes from the objective referenced by the order's target location,
            // and a missing objective gives an empty string.
            Target.Text = model.GetObjective(army.Order.TargetLocation.ObjectiveID)?.Name ?? "";
            // SpecifyKind marks EndTime as UTC without shifting its ticks, so the stored value is
            // read as UTC whatever Kind it had. Without it, a Local-kind value would make
            // ConvertTimeFromUtc throw ArgumentException. The conversion then applies the
            // machine's local offset, daylight saving included. For example, with a local offset
            // of +2 hours, a stored 12:00 displays as 14:00.
            var time = System.TimeZoneInfo.ConvertTimeFromUtc(System.DateTime.SpecifyKind(army.Order.EndTime, System.DateTimeKind.Utc), System.TimeZoneInfo.Local);
            // Shows the abbreviated day name, the day without a leading zero, the full month name
            // and the time on a 24-hour clock. Names follow the current culture, and neither year
            // nor seconds appear.
            Time.Text = time.ToString("ddd d MMMM HH:mm");
            Commander.Text = army.CommanderName;
            Regiments.Text = army.RegimentCount.ToString();

            // Each named state sets both the status text and the time row's caption. That way the
            // single Time value is labeled to match the state, for example as an arrival, a battle
            // time or an order deadline.
            switch (army.Order.Type)
            {
                case ArmyOrderState.Enlisting:
                    Status.Text = "Enlisting";
                    TimeLabel.Text = "MARCHES";
                    break;
                case ArmyOrderState.Ambushed:
                    Status.Text = "Ambushed";
                    TimeLabel.Text = "BATTLE AT";
                    break;
                case ArmyOrderState.Marching:
                    Status.Text = "Marching";
                    TimeLabel.Text = "ARRIVES";
                    break;
                case ArmyOrderState.Arrived:
                    Status.Text = "Arrived";
                    TimeLabel.Text = "ORDER DEADLINE";
                    break;
                case ArmyOrderState.WaitForOtherBattle:
                    Status.Text = "Wait for other battle";
                    TimeLabel.Text = "ORDER DEADLINE";
                    break;
                case ArmyOrderState.Attack:
                    Status.Text = "Attack scheduled";
                    TimeLabel.Text = "BATTLE AT";
                    break;
                case ArmyOrderState.Attacking:
                    Status.Text = "Attacking";
                    TimeLabel.Text = "BATTLE AT";
                    break;
                // Any other state captions the time row "TIME" and shows the enum value through
                // ToString. A named member appears under its identifier, and a value with no named
                // member appears as its number.
                default:
                    TimeLabel.Text = "TIME";
                    Status.Text = army.Order.Type.ToString();
                    break;
            }
        }
    }
}
