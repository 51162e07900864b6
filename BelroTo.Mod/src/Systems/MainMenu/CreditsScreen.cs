/*
 * Builds the main menu's credits window as a GUI control. The constructor fills the name lists,
 * styles the window (hidden at first), adds a header label and a top-down flow panel, then calls
 * InitNewCredits. InitNewCredits appends everything shown into that panel in order: headings,
 * section titles, one label per producer, artist and programmer, two image panels, rows of five
 * special-thanks names and a closing line. AddTitle, CreateName and AddNames are the small
 * builders it relies on, and they all append to the same panel, so call order is display order.
 * InitCredits is a separate layout that places panels at absolute positions computed from the
 * current UI size.
 */
namespace BelroTo.Mod.Systems.MainMenu
{
    using global::BelroTo.Sdk;
    using global::BelroTo.Sdk.Gui;
    using global::BelroTo.Sdk.Internals;
    using System.Collections.Generic;
    using System;

    class CreditsScreen : Control
    {
        /// <summary>
        /// Re-reads UI.Size on every access, because an expression-bodied property is evaluated
        /// each time; InitCredits therefore lays out against the size current when it runs rather
        /// than the size at construction.
        /// </summary>
        private static global::BelroTo.Sdk.Internals.Vector2Int UISize => global::BelroTo.Sdk.Internals.UI.Size;
        private MainMenuSystem _system;

        private Label _title;
        /// <summary>
        /// Top-down column that receives every element of the constructor's layout; the window
        /// title sits outside it, docked above.
        /// </summary>
        private FlowLayoutPanel _newCredits;
        /// <summary>
        /// Container for the absolute layout built by InitCredits; created lazily there and reused
        /// on later calls, with its children cleared each time.
        /// </summary>
        private Panel _credits;
        /// <summary>
        /// The four column panels of the InitCredits layout; unlike _credits they are replaced with
        /// new instances on every InitCredits call.
        /// </summary>
        private FlowLayoutPanel _producersPanel;
        private FlowLayoutPanel _programmersPanel;
        private FlowLayoutPanel _artistsPanel;
        private FlowLayoutPanel _specialCreditsPanel;
        /// <summary>
        /// Image labels used only by InitCredits; the constructor path builds its own local labels
        /// with the same two skins.
        /// </summary>
        private Label _niScreen, _briviTec;

        /// <summary>
        /// Width of each column in InitCredits; special-thanks entries use two thirds of it, 300 /
        /// 1.5 = 200, which is the same 200-unit step InitCredits uses to count columns.
        /// </summary>
        private const float CREDITS_CONTAINER_WIDTH = 300.0f;

        /// <summary>
        /// Serves both as the size-30 font for section titles and as their label height, so text
        /// size and row height stay in step when it changes.
        /// </summary>
        private const float CREDITS_HEIGHT = 30.0f;

        private const float CREDITS_WIDTH = 300.0f;



        /// <summary>
        /// Filled once by the constructor and only read afterwards; list order is display order in
        /// both layouts, and an entry that appears in more than one list is shown in each of those
        /// sections.
        /// </summary>
        private List<string> _producers;

        private List<string> _programmers;

        private List<string> _artists;

        /// <summary>
        /// Read five at a time by InitNewCredits and in flow order by InitCredits; its length
        /// drives the row count in the first and the panel height in the second.
        /// </summary>
        private List<string> _specialCredits;

        public CreditsScreen(MainMenuSystem system)
        {
            this._system = system;


            // The lists must be filled before InitNewCredits runs at the end of the constructor,
            // because that method enumerates them directly and a null list would throw there.
            _producers = new List<string>() { "Robin \"rk\" Vandermeer" };

            _artists = new List<string>() { "Avery Lindqvist", "Blake \"Brush\" Corwin", "Cameron \"Quill\" Hadley", "Dana \"Echo\" Marlow", "Elliot \"Forge\" Prescott", "Finley \"Ember\" Rowe", "Harper \"Kite\" Sutter", "Jamie \"Lark\" Winslow", "Kendall \"Moss\" Ashby", "Logan \"Reed\" Caldwell", "Parker \"Slate\" Dunmore" };

            _programmers = new List<string>() { "Casey \"cb\" Brandt", "Robin \"rk\" Vandermeer", "Morgan Ellery", "Quinn Taverner", "Sasha \"sv\" Ostrander" };

            _specialCredits = new List<string>() {
                "Supporter 001", "Supporter 002", "Supporter 003", "Supporter 004", "Supporter 005", "Supporter 006", "Supporter 007", "Supporter 008", "Supporter 009", "Supporter 010",
                "Supporter 011", "Supporter 012", "Supporter 013", "Supporter 014", "Supporter 015", "Supporter 016", "Supporter 017", "Supporter 018", "Supporter 019", "Supporter 020",
                "Supporter 021", "Supporter 022", "Supporter 023", "Supporter 024", "Supporter 025", "Supporter 026", "Supporter 027", "Supporter 028", "Supporter 029", "Supporter 030",
                "Supporter 031", "Supporter 032", "Supporter 033", "Supporter 034", "Supporter 035", "Supporter 036", "Supporter 037", "Supporter 038", "Supporter 039", "Supporter 040",
                "Supporter 041", "Supporter 042", "Supporter 043", "Supporter 044", "Supporter 045", "Supporter 046", "Supporter 047", "Supporter 048", "Supporter 049", "Supporter 050",
                "Supporter 051", "Supporter 052", "Supporter 053", "Supporter 054", "Supporter 055", "Supporter 056", "Supporter 057", "Supporter 058", "Supporter 059", "Supporter 060",
                "Supporter 061", "Supporter 062", "Supporter 063", "Supporter 064", "Supporter 065", "Supporter 066", "Supporter 067", "Supporter 068", "Supporter 069", "Supporter 070",
                "Supporter 071", "Supporter 072", "Supporter 073", "Supporter 074", "Supporter 075", "Supporter 076", "Supporter 077", "Supporter 078", "Supporter 079", "Supporter 080",
                "Supporter 081", "Supporter 082", "Supporter 083", "Supporter 084", "Supporter 085", "Supporter 086", "Supporter 087", "Supporter 088", "Supporter 089", "Supporter 090",
                "Supporter 091", "Supporter 092", "Supporter 093", "Supporter 094", "Supporter 095", "Supporter 096", "Supporter 097", "Supporter 098", "Supporter 099", "Supporter 100",
                "Supporter 101", "Supporter 102", "Supporter 103", "Supporter 104", "Supporter 105", "Supporter 106", "Supporter 107", "Supporter 108", "Supporter 109", "Supporter 110",
                "Supporter 111", "Supporter 112", "Supporter 113", "Supporter 114", "Supporter 115", "Supporter 116", "Supporter 117", "Supporter 118", "Supporter 119", "Supporter 120",
                "Supporter 121", "Supporter 122", "Supporter 123", "Supporter 124", "Supporter 125", "Supporter 126", "Supporter 127", "Supporter 128", "Supporter 129", "Supporter 130",
                "Supporter 131", "Supporter 132", "Supporter 133", "Supporter 134", "Supporter 135", "Supporter 136", "Supporter 137", "Supporter 138", "Supporter 139", "Supporter 140",
                "Supporter 141", "Supporter 142", "Supporter 143", "Supporter 144", "Supporter 145", "Supporter 146", "Supporter 147", "Supporter 148", "Supporter 149", "Supporter 150",
                "Supporter 151", "Supporter 152", "Supporter 153", "Supporter 154", "Supporter 155", "Supporter 156", "Supporter 157", "Supporter 158", "Supporter 159", "Supporter 160",
                "Supporter 161", "Supporter 162", "Supporter 163", "Supporter 164", "Supporter 165", "Supporter 166", "Supporter 167", "Supporter 168", "Supporter 169", "Supporter 170",
                "Supporter 171", "Supporter 172", "Supporter 173", "Supporter 174", "Supporter 175", "Supporter 176", "Supporter 177", "Supporter 178", "Supporter 179", "Supporter 180",
                "Supporter 181", "Supporter 182", "Supporter 183", "Supporter 184", "Supporter 185", "Supporter 186", "Supporter 187", "Supporter 188", "Supporter 189", "Supporter 190",
                "Supporter 191", "Supporter 192", "Supporter 193", "Supporter 194", "Supporter 195", "Supporter 196", "Supporter 197", "Supporter 198", "Supporter 199", "Supporter 200",
                "Supporter 201", "Supporter 202", "Supporter 203", "Supporter 204", "Supporter 205", "Supporter 206", "Supporter 207", "Supporter 208", "Supporter 209", "Supporter 210",
                "Supporter 211", "Supporter 212", "Supporter 213", "Supporter 214", "Supporter 215", "Supporter 216", "Supporter 217", "Supporter 218", "Supporter 219", "Supporter 220",
                "Supporter 221", "Supporter 222", "Supporter 223", "Supporter 224", "Supporter 225", "Supporter 226", "Supporter 227", "Supporter 228", "Supporter 229", "Supporter 230",
                "Supporter 231", "Supporter 232", "Supporter 233", "Supporter 234", "Supporter 235", "Supporter 236", "Supporter 237", "Supporter 238", "Supporter 239", "Supporter 240",
                "Supporter 241", "Supporter 242", "Supporter 243", "Supporter 244", "Supporter 245", "Supporter 246", "Supporter 247", "Supporter 248", "Supporter 249", "Supporter 250",
                "Supporter 251", "Supporter 252", "Supporter 253", "Supporter 254", "Supporter 255", "Supporter 256", "Supporter 257", "Supporter 258", "Supporter 259", "Supporter 260",
                "Supporter 261", "Supporter 262", "Supporter 263", "Supporter 264", "Supporter 265", "Supporter 266", "Supporter 267", "Supporter 268", "Supporter 269", "Supporter 270",
                "Supporter 271", "Supporter 272", "Supporter 273", "Supporter 274", "Supporter 275", "Supporter 276", "Supporter 277", "Supporter 278", "Supporter 279", "Supporter 280",
                "Supporter 281", "Supporter 282", "Supporter 283", "Supporter 284", "Supporter 285", "Supporter 286", "Supporter 287", "Supporter 288", "Supporter 289", "Supporter 290",
                "Supporter 291", "Supporter 292", "Supporter 293", "Supporter 294", "Supporter 295", "Supporter 296", "Supporter 297", "Supporter 298", "Supporter 299", "Supporter 300",
                "Supporter 301", "Supporter 302", "Supporter 303", "Supporter 304", "Supporter 305", "Supporter 306", "Supporter 307", "Supporter 308", "Supporter 309", "Supporter 310",
                "Supporter 311", "Supporter 312", "Supporter 313", "Supporter 314", "Supporter 315", "Supporter 316", "Supporter 317", "Supporter 318", "Supporter 319", "Supporter 320",
                "Supporter 321", "Supporter 322", "Supporter 323", "Supporter 324", "Supporter 325", "Supporter 326", "Supporter 327", "Supporter 328", "Supporter 329", "Supporter 330",
                "Supporter 331", "Supporter 332", "Supporter 333", "Supporter 334", "Supporter 335", "Supporter 336", "Supporter 337", "Supporter 338", "Supporter 339", "Supporter 340",
                "Supporter 341", "Supporter 342", "Supporter 343", "Supporter 344", "Supporter 345", "Supporter 346", "Supporter 347", "Supporter 348", "Supporter 349", "Supporter 350",
                "Supporter 351", "Supporter 352", "Supporter 353", "Supporter 354", "Supporter 355", "Supporter 356", "Supporter 357", "Supporter 358", "Supporter 359", "Supporter 360",
                "Supporter 361", "Supporter 362", "Supporter 363", "Supporter 364", "Supporter 365", "Supporter 366", "Supporter 367", "Supporter 368", "Supporter 369", "Supporter 370",
                "Supporter 371", "Supporter 372", "Supporter 373", "Supporter 374", "Supporter 375", "Supporter 376", "Supporter 377", "Supporter 378", "Supporter 379", "Supporter 380",
                "Supporter 381", "Supporter 382", "Supporter 383", "Supporter 384", "Supporter 385", "Supporter 386", "Supporter 387", "Supporter 388", "Supporter 389", "Supporter 390",
                "Supporter 391", "Supporter 392", "Supporter 393", "Supporter 394", "Supporter 395", "Supporter 396", "Supporter 397", "Supporter 398", "Supporter 399", "Supporter 400",
                "Supporter 401", "Supporter 402", "Supporter 403", "Supporter 404", "Supporter 405", "Supporter 406", "Supporter 407", "Supporter 408", "Supporter 409", "Supporter 410",
                "Supporter 411", "Supporter 412", "Supporter 413", "Supporter 414", "Supporter 415", "Supporter 416", "Supporter 417", "Supporter 418", "Supporter 419", "Supporter 420",
                "Supporter 421", "Supporter 422", "Supporter 423", "Supporter 424", "Supporter 425", "Supporter 426", "Supporter 427", "Supporter 428", "Supporter 429", "Supporter 430",
                "Supporter 431", "Supporter 432", "Supporter 433", "Supporter 434", "Supporter 435", "Supporter 436", "Supporter 437", "Supporter 438", "Supporter 439", "Supporter 440",
                "Supporter 441", "Supporter 442", "Supporter 443", "Supporter 444", "Supporter 445", "Supporter 446", "Supporter 447", "Supporter 448", "Supporter 449", "Supporter 450",
                "Supporter 451", "Supporter 452", "Supporter 453", "Supporter 454", "Supporter 455", "Supporter 456", "Supporter 457", "Supporter 458", "Supporter 459", "Supporter 460",
                "Supporter 461", "Supporter 462", "Supporter 463", "Supporter 464", "Supporter 465", "Supporter 466", "Supporter 467", "Supporter 468", "Supporter 469", "Supporter 470",
                "Supporter 471", "Supporter 472", "Supporter 473", "Supporter 474", "Supporter 475", "Supporter 476", "Supporter 477", "Supporter 478", "Supporter 479", "Supporter 480",
                "Supporter 481", "Supporter 482", "Supporter 483", "Supporter 484", "Supporter 485", "Supporter 486", "Supporter 487", "Supporter 488", "Supporter 489", "Supporter 490",
                "Supporter 491", "Supporter 492", "Supporter 493", "Supporter 494", "Supporter 495", "Supporter 496", "Supporter 497", "Supporter 498", "Supporter 499", "Supporter 500",
                "Supporter 501", "Supporter 502", "Supporter 503", "Supporter 504", "Supporter 505", "Supporter 506", "Supporter 507", "Supporter 508", "Supporter 509", "Supporter 510",
                "Supporter 511", "Supporter 512", "Supporter 513", "Supporter 514", "Supporter 515", "Supporter 516", "Supporter 517", "Supporter 518", "Supporter 519", "Supporter 520",
                "Supporter 521", "Supporter 522", "Supporter 523", "Supporter 524", "Supporter 525", "Supporter 526", "Supporter 527", "Supporter 528", "Supporter 529", "Supporter 530",
                "Supporter 531", "Supporter 532", "Supporter 533", "Supporter 534", "Supporter 535", "Supporter 536", "Supporter 537", "Supporter 538", "Supporter 539", "Supporter 540",
                "Supporter 541", "Supporter 542", "Supporter 543", "Supporter 544", "Supporter 545", "Supporter 546", "Supporter 547", "Supporter 548", "Supporter 549", "Supporter 550",
                "Supporter 551", "Supporter 552", "Supporter 553", "Supporter 554", "Supporter 555", "Supporter 556", "Supporter 557" };

            // The control starts with Visible = false, so whatever owns it has to show it before
            // any of this appears.
            this.ControlStyle = Gui1.Appearances.WindowThinBorderWithBarAndRivets;
            this.Size = new Size(100.0f, 100.0f);
            this.Margin = new Padding(0.0f, 65.0f, 75.0f, 65.0f);
            this.Padding = new Padding(25.0f, 0.0f, 25.0f, 50.0f);
            this.Dock = DockStyle.Fill;
            Visible = false;

            // The header uses the window header appearance and is docked to the top outside
            // _newCredits, so it is not part of the column that InitNewCredits fills.
            this._title = new Label(Gui1.Appearances.WindowHeader);
            this._title.Text = "CREDITS";
            this._title.Dock = DockStyle.Top;

            this._newCredits = new FlowLayoutPanel();
            this._newCredits.Dock = DockStyle.Fill;
            this._newCredits.FlowDirection = FlowDirection.TopDown;
            // The column's width follows its parent; row panels added later by AddNames set their
            // own width transform to ScaleToFill inside it.
            this._newCredits.WidthTransform = DimensionTransform.ScaleToParent;

            // Both children must exist before InitNewCredits, which appends only to _newCredits.
            this.Children.Add(this._title, this._newCredits);

            // Called last because it needs _newCredits created and all four lists filled.
            InitNewCredits();
        }

        /// <summary>
        /// Appends the whole credits column to _newCredits in display order; nothing is cleared
        /// first, so a second call would add a second full copy of the content.
        /// </summary>
        private void InitNewCredits()
        {

            // Top-level heading at size 40, larger than the size-30 section titles from AddTitle;
            // its 20-unit top margin keeps it close to the window header.
            var title1 = new Label();
            title1.Text = "Developer";
            title1.Font = Gui1.Appearances.SongStd.Bold(40.0f);
            title1.ForeColor = Color.White;
            title1.Size = new Size(0.0f, 40.0f);
            title1.Margin = new Padding(0.0f, 20.0f, 0.0f, 10.0f);

            this._newCredits.Children.Add(title1);

            // Passing false gives this title the small 10-unit top margin, so it sits right under
            // the heading above it instead of 50 units below.
            AddTitle("Example Games Studio", false);


            // Second heading in the same size-40 style, but with a 50-unit top margin to separate
            // it from the line above.
            var title = new Label();
            title.Text = "Original Development Team";
            title.Font = Gui1.Appearances.SongStd.Bold(40.0f);
            title.ForeColor = Color.White;
            title.Size = new Size(0.0f, 40.0f);
            title.Margin = new Padding(0.0f, 50.0f, 0.0f, 10.0f);

            this._newCredits.Children.Add(title);

            // Also uses the small margin, since it directly follows a heading.
            AddTitle("Producer", false);


            foreach(var item in _producers)
            {
                this._newCredits.Children.Add(CreateName(item));
            }



            // The default top margin of 50 separates this section from the last producer name.
            AddTitle("Artists");

            foreach (var item in _artists)
            {
                this._newCredits.Children.Add(CreateName(item));
            }
            AddTitle("Programmers");

            foreach (var item in _programmers)
            {
                this._newCredits.Children.Add(CreateName(item));
            }

            // Image label with a fixed 576 by 141 size and Anchor None; its placement comes from
            // the container below, which centres it.
            Label briviTec = new Label();
            briviTec.ControlStyle = new Style { Skin = Skin.CreateSimple("/mod/ui/mainmenu/credits/GMG") };
            briviTec.Size = new Size(576.0f, 141.0f);
            briviTec.Anchor = AnchorStyle.None;

            // The container matches the image size exactly and carries a 100-unit top margin, so
            // the column spaces the image without stretching it.
            Panel briviTecContainer = new Panel();
            briviTecContainer.Size = briviTec.Size;
            briviTecContainer.Margin = new Padding(0.0f, 100.0f, 0.0f, 0.0f);
            briviTecContainer.Children.Add(briviTec, Alignment.Centre);

           this._newCredits.Children.Add(briviTecContainer);

            // Second image, 817.6923 by 408.46155; its container has no margin and follows the
            // first image directly.
            Label niScreen = new Label();
            niScreen.ControlStyle = new Style { Skin = Skin.CreateSimple("/mod/ui/mainmenu/credits/NIScreen") };
            niScreen.Size = new Size(817.6923f, 408.46155f);
            niScreen.Anchor = AnchorStyle.None;

            Panel niScreenContainer = new Panel();
            niScreenContainer.Size = niScreen.Size;

            niScreenContainer.Children.Add(niScreen,Alignment.Centre);



            this._newCredits.Children.Add(niScreenContainer);


            // Special thanks are laid out as rows of five names rather than one name per line.
            AddTitle("Very special thanks to", false);

            // The row count is the list length divided by five and rounded up: 557 / 5.0 = 111.4
            // gives 112 rows. An empty list gives zero rows, leaving only the titles before and
            // after this loop.
            for (int i = 0; i < Math.Ceiling(_specialCredits.Count / 5.0f); i++)
            {
                // Row i starts at index i * 5, so row 0 covers indices 0 through 4.
                int firstIndex = (i * 5);
                // Last index of this row, clamped to the final list index so the short last row
                // never reads past the end. For row 111, firstIndex = 555 and lastIndex =
                // min(559, 556) = 556.
                int lastIndex = Math.Min(firstIndex + (5 - 1), _specialCredits.Count - 1);
                List<string> names = new List<string>();
                for (int x = firstIndex; x <= lastIndex; x++) {
                    names.Add(_specialCredits[x]);
                }

                // The short last row is padded with empty strings: row 111 holds two names and
                // three blanks, so every row passes exactly five entries to AddNames.
                while (names.Count < 5)
                {
                    names.Add("");
                }

                AddNames(names);
            }



            // The closing line reuses the small-margin title style and is the last element
            // appended to the column.
            AddTitle("and the entire cRPG Community for years of support", false);



        }

        /// <summary>
        /// Appends a white section title of size CREDITS_HEIGHT to the column; addTopMargin chooses
        /// a 50-unit top gap for a new section or 10 for a title that follows a heading, and the
        /// bottom gap is 10 either way.
        /// </summary>
        private void AddTitle(string title, bool addTopMargin = true) {
            var titleLabel = new Label();
            titleLabel.Text = title;
            titleLabel.Font = Gui1.Appearances.SongStd.Bold(CREDITS_HEIGHT);
            titleLabel.ForeColor = Color.White;
            titleLabel.Size = new Size(0.0f, CREDITS_HEIGHT);
            titleLabel.Margin = new Padding(0.0f, addTopMargin ? 50 : 10, 0.0f, 10.0f);

            this._newCredits.Children.Add(titleLabel);

        }

        /// <summary>
        /// Builds, but does not attach, one size-25 name label with 5 units of horizontal padding;
        /// callers decide whether it goes straight into the column or into a row panel. An empty
        /// name still yields a label, which is how padded rows keep five cells.
        /// </summary>
        private Label CreateName(string name)
        {
            return new Label()
            {
                Text = name,
                Font = Gui1.Appearances.SongStd.Regular(25.0f),
                ForeColor = Color.White,
                Size = new Size(0.0f, 25.0f),
       
                Padding = new Padding(5.0f, 0.0f, 5.0f, 0.0f),
            };
        }
        /// <summary>
        /// Wraps the names in a left-to-right panel 25 units high, matching a name label, and
        /// appends it as one row of the column. Labels are added in the sequence's order, so blank
        /// padding ends up on the right of a short row.
        /// </summary>
        private void AddNames(IEnumerable<string> names) {
            var panel = new FlowLayoutPanel();
            panel.FlowDirection = FlowDirection.LeftToRight;
            panel.WidthTransform = DimensionTransform.ScaleToFill;
            panel.Size = new Size(0, 25.0f);

            foreach (var name in names)
            {
                var nameLabel = CreateName(name);
                panel.Children.Add(nameLabel);
            }

            this._newCredits.Children.Add(panel);
        }

        /// <summary>
        /// Builds an alternative layout with absolute positions from the current UI size. Blocks
        /// are positioned from the bottom of _credits upward, so each later block gets a smaller Y
        /// and can land above the panel's top. The example numbers below assume a 1920 by 1080 UI.
        /// </summary>
        private void InitCredits()
        {

            // The container is created once and reused; clearing its children lets this method run
            // again without stacking old content.
            if (this._credits == null)
            {
                this._credits = new Panel();
            }

            this._credits.Children.Clear();
            // Leaves 150 units above and below: at a UI height of 1080 the panel is 780 tall and
            // placed at Y = 150.
            this._credits.Size = new Size(UISize.X, UISize.Y - 300);
            this._credits.Position = new Point(0, 150);
            this._credits.Anchor = AnchorStyle.Bottom;
            this._credits.AutoScroll = true;

            _producersPanel = new FlowLayoutPanel();
            // The producer column has zero height, so its Y equals the container height, 780; X =
            // 1920 / 2 + 20 = 980, just right of centre.
            _producersPanel.Size = new Size(CREDITS_CONTAINER_WIDTH, 0);
            _producersPanel.Position = new Point(UISize.X / 2 + 20, _credits.Size.Height - _producersPanel.Size.Height);

            _programmersPanel = new FlowLayoutPanel();
            _programmersPanel.Size = new Size(300, 300);
            // Programmers sit directly above the producers: Y = 780 - 300 = 480, at the same X of
            // 980.
            _programmersPanel.Position = new Point(UISize.X / 2 + 20, _producersPanel.Position.Y - _programmersPanel.Size.Height);
            _programmersPanel.Anchor = AnchorStyle.Top;
            _programmersPanel.FlowDirection = FlowDirection.TopDown;

            _artistsPanel = new FlowLayoutPanel();
            _artistsPanel.Size = new Size(300, 400);
            // Artists mirror the right-hand columns on the left of centre: X = 960 - 300 - 20 =
            // 640, Y = 780 - 400 = 380.
            _artistsPanel.Position = new Point(UISize.X / 2 - CREDITS_CONTAINER_WIDTH - 20, _credits.Size.Height - _artistsPanel.Size.Height);
            _artistsPanel.Anchor = AnchorStyle.Top;
            _artistsPanel.FlowDirection = FlowDirection.TopDown;

            // Number of 200-unit columns after a 40-unit allowance, using integer division: (1920
            // - 40) / 200 = 9. A UI narrower than 240 gives zero columns, and the integer division
            // by columns on the next line then throws DivideByZeroException.
            int columns = (UISize.X - 40) / 200;
            _specialCreditsPanel = new FlowLayoutPanel();
            // Width is columns * 200 = 1800; height is CREDITS_HEIGHT times three extra rows plus
            // the floored names-per-column count: 30 * (3 + 557 / 9) = 30 * (3 + 61) = 1920.
            _specialCreditsPanel.Size = new Size(columns * 200, CREDITS_HEIGHT * (3 + _specialCredits.Count / columns));
            // Centred horizontally at (1920 - 1800) / 2 = 60, and stacked above the artists with a
            // further 600 gap: 780 - 400 - 1920 - 600 = -2140.
            _specialCreditsPanel.Position = new Point((UISize.X - _specialCreditsPanel.Size.Width) / 2, _credits.Size.Height - _artistsPanel.Size.Height - _specialCreditsPanel.Size.Height - (300 * 2));
            _specialCreditsPanel.Anchor = AnchorStyle.Top;
            _specialCreditsPanel.AutoScroll = false;
            _specialCreditsPanel.FlowDirection = FlowDirection.LeftToRight;
            DebugMessage.List(_specialCreditsPanel.Position, _specialCreditsPanel.Size);

            // Shared size-15 font for every name entry in this layout; titles use size
            // CREDITS_HEIGHT instead.
            global::BelroTo.Sdk.Gui.Font font = Gui1.Appearances.GondolaFontType.Regular(15);

            #region Title Labels
            // Each section title is 300 by 38; the same variable is reassigned for each title, and
            // every label is added to its panel before the variable is replaced.
            Label label = new Label();
            label.ForeColor = Color.White;
            label.Text = "Artists";
            label.Font = Gui1.Appearances.GondolaFontType.Regular(CREDITS_HEIGHT);
            label.HACK_FontOffset = Gui1.Appearances.HACK_GondolaRegularFontOffset30;
            label.TextAlign = Alignment.MiddleCentre;
            label.Size = new Size(CREDITS_CONTAINER_WIDTH, 38);
            label.Position = new Point((UISize.X / 2) - CREDITS_CONTAINER_WIDTH, 0);
            label.Anchor = AnchorStyle.Horizontal;

            this._artistsPanel.Children.Add(label);

            label = new Label();
            label.ForeColor = Color.White;
            label.Text = "Producer";
            label.Font = Gui1.Appearances.GondolaFontType.Regular(CREDITS_HEIGHT);
            label.HACK_FontOffset = Gui1.Appearances.HACK_GondolaRegularFontOffset30;
            label.TextAlign = Alignment.MiddleCentre;
            label.Size = new Size(CREDITS_CONTAINER_WIDTH, 38);
            label.Position = new Point((UISize.X / 2) - CREDITS_CONTAINER_WIDTH, 0);
            label.Anchor = AnchorStyle.Horizontal;

            this._producersPanel.Children.Add(label);

            label = new Label();
            label.ForeColor = Color.White;
            label.Text = "Programmers";
            label.Font = Gui1.Appearances.GondolaFontType.Regular(CREDITS_HEIGHT);
            label.HACK_FontOffset = Gui1.Appearances.HACK_GondolaRegularFontOffset30;
            label.TextAlign = Alignment.MiddleCentre;
            label.Size = new Size(CREDITS_CONTAINER_WIDTH, 38);
            label.Position = new Point((UISize.X / 2) - CREDITS_CONTAINER_WIDTH, 0);
            label.Anchor = AnchorStyle.Horizontal;

            this._programmersPanel.Children.Add(label);

            label = new Label();
            label.ForeColor = Color.White;
            label.Text = "And very special thanks to";
            label.Font = Gui1.Appearances.GondolaFontType.Regular(CREDITS_HEIGHT);
            label.HACK_FontOffset = Gui1.Appearances.HACK_GondolaRegularFontOffset30;
            label.TextAlign = Alignment.MiddleCentre;
            // This title spans the full special panel width (1800 in the example) and is 60 tall,
            // twice the height of a name row.
            label.Size = new Size(this._specialCreditsPanel.Size.Width, 60);
            label.Position = new Point((UISize.X / 2) - CREDITS_CONTAINER_WIDTH, 0);
            label.Anchor = AnchorStyle.Horizontal;

            this._specialCreditsPanel.Children.Add(label);
            #endregion

            #region Create producer, programmers and artist lists

            // Producer, artist and programmer entries are 300 by 30, the column width by
            // CREDITS_HEIGHT, and use the shared size-15 font.
            foreach (var name in _producers) {
                Label entry = new Label();
                entry.Text = name;
                entry.Size = new Size(CREDITS_CONTAINER_WIDTH, CREDITS_HEIGHT);
                entry.ForeColor = Color.White;
                entry.Position = new Point(0, 0);
                entry.TextSizing = TextSizing.Fit;
                entry.TextAlign = Alignment.MiddleCentre;
                entry.Anchor = AnchorStyle.All;
                entry.Font = font;
                this._producersPanel.Children.Add(entry);

            }

            foreach (var name in _artists)
            {
                Label entry = new Label();
                entry.Text = name;
                entry.Size = new Size(CREDITS_CONTAINER_WIDTH, CREDITS_HEIGHT);
                entry.ForeColor = Color.White;
                entry.Position = new Point(200, 0);
                entry.TextSizing = TextSizing.Fit;
                entry.TextAlign = Alignment.MiddleCentre;
                entry.Font = font;
                entry.Anchor = AnchorStyle.All;
                this._artistsPanel.Children.Add(entry);
            }

            foreach (var name in _programmers)
            {
                Label entry = new Label();
                entry.Text = name;
                entry.Size = new Size(CREDITS_CONTAINER_WIDTH, CREDITS_HEIGHT);
                entry.ForeColor = Color.White;
                entry.Position = new Point(0, 0);
                entry.TextSizing = TextSizing.Fit;
                entry.TextAlign = Alignment.MiddleCentre;
                entry.Anchor = AnchorStyle.All;
                entry.Font = font;
                this._programmersPanel.Children.Add(entry);
            }

            // Special entries are 200 wide, so an 1800-wide panel fits nine per row, matching the
            // columns value used for its height.
            foreach (var name in _specialCredits)
            {
                Label entry = new Label();
                entry.Text = name;
                entry.Size = new Size(CREDITS_CONTAINER_WIDTH / 1.5f, CREDITS_HEIGHT);
                entry.ForeColor = Color.White;
                entry.Position = new Point(0, 0);
                entry.TextSizing = TextSizing.GrowOrFit;
                entry.TextAlign = Alignment.MiddleCentre;
                entry.Font = font;
                entry.Anchor = AnchorStyle.All;
                this._specialCreditsPanel.Children.Add(entry);
            }




            // The closing line spans the panel width like the title and uses a larger size-25 font
            // instead of the shared one.
            Label entryThanks = new Label();
            entryThanks.Text = "and the entire cRPG Community for years of support";
            entryThanks.Size = new Size(this._specialCreditsPanel.Size.Width, 60);
            entryThanks.ForeColor = Color.White;
            entryThanks.Position = new Point(0, 0);
            entryThanks.TextSizing = TextSizing.GrowOrFit;
            entryThanks.TextAlign = Alignment.MiddleCentre;
            entryThanks.Font = Gui1.Appearances.GondolaFontType.Regular(25);

            this._specialCreditsPanel.Children.Add(entryThanks);

            #endregion

            _niScreen = new Label();
            _niScreen.ControlStyle = new Style { Skin = Skin.CreateSimple("/mod/ui/mainmenu/credits/NIScreen") };
            _niScreen.Size = new Size(817.6923f, 408.46155f);
            // Centred horizontally at (1920 - 817.6923) / 2 ≈ 551.15; Y = 780 - 400 - 600 = -220.
            _niScreen.Position = new Point((UISize.X - _niScreen.Size.Width) / 2.0f, _credits.Size.Height - _artistsPanel.Size.Height - 600);
            _niScreen.Anchor = AnchorStyle.Top;

            _briviTec = new Label();
            _briviTec.ControlStyle = new Style { Skin = Skin.CreateSimple("/mod/ui/mainmenu/credits/GMG") };
            _briviTec.Size = new Size(576.0f, 141.0f);
            // Centred at X = (1920 - 576) / 2 = 672; Y = 780 - 400 - 200 = 180, below the other
            // image.
            _briviTec.Position = new Point((UISize.X - _briviTec.Size.Width) / 2.0f, _credits.Size.Height - _artistsPanel.Size.Height - 200);
            _briviTec.Anchor = AnchorStyle.Top;
        }
    }
}
