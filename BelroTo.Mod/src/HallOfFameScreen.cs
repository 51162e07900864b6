/*
 * Builds a windowed hall-of-fame table: a fixed header row of column captions, followed by one row
 * per entry that is rebuilt whenever HallOfFameEntries is assigned. The constructor creates the
 * vertical content panel and adds a spacer and the header to it. Assigning the property stores the
 * list and calls UpdateHallofFameEntries. That method removes the rows it added last time, which
 * it tracks in entries, and then appends new ones. Rows appear in list order, so region grouping
 * and dividers depend on the caller passing the list already ordered by region.
 */
using BelroTo.Common;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using System.Collections.Generic;

namespace BelroTo.Mod
{
    public class HallOfFameScreen : Control
    {
        private FlowLayoutPanel content;
        private List<HallOfFameEntryDto> hofEntries;
        /// <summary>
        /// The setter rebuilds the rows on every assignment. Assigning null removes the old rows
        /// and then throws when the loop reads Count.
        /// </summary>
        public List<HallOfFameEntryDto> HallOfFameEntries
        {
            get => hofEntries;
            set
            {
                hofEntries = value;
                UpdateHallofFameEntries();
            }
        }

        /// <summary>
        /// Holds every control added after the header, both row panels and dividers, so that a
        /// rebuild removes only those and leaves the spacer and header in place.
        /// </summary>
        private List<Control> entries = new List<Control>();
        private Panel _settingsWindow;


        /// <summary>
        /// Row backgrounds alternate by index parity: rows 0, 2 and 4 use dark_backing, and rows 1
        /// and 3 use light_backing. Changes take effect on the next assignment of
        /// HallOfFameEntries.
        /// </summary>
        public Color dark_backing = new Color(41, 40, 36);
        public Color light_backing = new Color(49, 48, 43);

        const float CHARACTER_CONTAINER_WIDTH = 1200f;
        const float CHARACTER_OPTION_HEIGHT = 24f;

        public HallOfFameScreen()
        {
            ControlStyle = Appearances.WindowThinBorderWithBar;
            Size = new Size(1296.176f, 687.816f);
            ContentMargin = new Padding(0);
            Anchor = AnchorStyle.Bottom | AnchorStyle.Left | AnchorStyle.Right;

            Label title = new Label { Size = new Size(277.02f, 23), Position = new Point(511.828f, 648.316f), Anchor = AnchorStyle.Top, Text = "HALL OF FAME (SEASON 1)", Font = Appearances.SongStd.Regular(20), ForeColor = new Color(255, 255, 255, 255), BackColor = new Color(0, 255, 255, 255), TextSizing = TextSizing.AutoSize, TextAlign = Alignment.TopCenter };

            content = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopToBottom,
                WidthTransform = DimensionTransform.Fill,
                Margin = new Padding(50f, 30f, 50f, 30f),
                Dock = DockStyle.Fill
            };

            // Empty 50-high panel that pushes the header row down from the top of the content
            // area.
            Panel space = new Panel { Size = new Size(600f, 50f) };

            FlowLayoutPanel listedParams = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.LeftToRight,
                Size = new Size(600f, 60f),
                Padding = new Padding(10f, 0, 10f, 0)
            };
            // The header widths are 250 for the clan and 150 for each other column. These match
            // the first four columns of the data rows.
            Label clanNameLabel = MakeStandardLabel(Color.White, "Clan", 250f);
            Label placeLabel = MakeStandardLabel(Color.White, "Place", 150f);
            Label fiefsTakenLabel = MakeStandardLabel(Color.White, "Fiefs", 150f);
            Label troopsLabel = MakeStandardLabel(Color.White, "Troops", 150f);
            Label regionLabel = MakeStandardLabel(Color.White, "Region", 150f);
            listedParams.Children.Add(
                clanNameLabel,
                placeLabel,
                fiefsTakenLabel,
                troopsLabel,
                regionLabel
                );

            content.Children.Add(
                space,
                listedParams
                );

            Children.Add(
                title,
                content
                );
        }

        void UpdateHallofFameEntries()
        {
            // Removes only the tracked controls, then clears the list, so repeated assignments
            // never stack old rows under new ones.
            foreach (Control c in entries)
            {
                content.Children.Remove(c);
            }

            entries.Clear();
            for (int i = 0; i < hofEntries.Count; i++)
            {
                HallOfFameEntryDto entry = HallOfFameEntries[i];
                // First, add a horizontal divider if the previous clan was not from the same region
                if (i > 0 && HallOfFameEntries[i].Region != HallOfFameEntries[i - 1].Region)
                {
                    // Divider between region groups. It is tracked in entries like a row. For
                    // example, regions A, A, B get one divider, placed just before the third row.
                    Panel p = new Panel { ControlStyle = Appearances.WindowHorizontalDivider };
                    content.Children.Add(p);
                    entries.Add(p);
                }

                // first, make a container
                FlowLayoutPanel listedParams = new FlowLayoutPanel
                {
                    FlowDirection = FlowDirection.LeftToRight,
                    Size = new Size(600f, 50f),
                    Padding = new Padding(10f, 0f, 10f, 0f),
                    BackColor = i % 2 == 0 ? dark_backing : light_backing
                };

                // Numbers are shown through ToString. The region text is looked up through
                // My.MasterServer.GetRegionNameForDisplay once per row, at rebuild time.
                Label clanNameLabel = MakeStandardLabel(new Color(225, 91, 8), entry.ClanName, 250f);
                Label placeLabel = MakeStandardLabel(new Color(255, 214, 0), entry.Place.ToString(), 150f);
                Label fiefsTakenLabel = MakeStandardLabel(new Color(255, 214, 0), entry.Fiefs.ToString(), 150f);
                Label troopsLabel = MakeStandardLabel(new Color(255, 214, 0), entry.Troops.ToString(), 150f);
                Label regionLabel = MakeStandardLabel(new Color(204, 204, 204), My.MasterServer.GetRegionNameForDisplay(entry.Region), 250.0f);

                listedParams.Children.Add(
                    clanNameLabel,
                    placeLabel,
                    fiefsTakenLabel,
                    troopsLabel,
                    regionLabel
                    );

                content.Children.Add(listedParams);
                entries.Add(listedParams);
            }
        }

        /// <summary>
        /// Makes a fixed-size label 50 high with font size 25, vertically centred and left aligned.
        /// The width defaults to 150 when length is omitted.
        /// </summary>
        Label MakeStandardLabel(Color col, string text, float length = 150f)
        {
            return new Label
            {
                Size = new Size(length, 50f),
                Anchor = AnchorStyle.Top,
                Text = text,
                Font = Appearances.SongStd.Regular(25),
                ForeColor = col,
                TextAlign = Alignment.MiddleLeft,
                TextSizing = TextSizing.FixedSize
            };
        }
    }
}
