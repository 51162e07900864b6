/*
 * Shows up to two scheduled events in a bordered panel, with their names, their local start times
 * and a live countdown to the first event. Callers call Clear and then AddEvent: the first
 * accepted event fills _label1 and _timeLabel1 and drives the countdown, the second fills _label2
 * and _timeLabel2, and any later ones are dropped. UpdateCountdown runs at the start of every
 * frame but returns at once while the panel is hidden or empty. GuiSizeChanged recomputes all
 * geometry as fractions of the current UI size.
 */
using System;
using BelroTo.Common;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Gui1;

namespace BelroTo.Mod.Systems.MainMenu
{
    class EventPanel :Control
    {
        const int MAX_EVENTS = 2; // Most events we will display
        /// <summary>
        /// Count of events accepted since the last Clear, from 0 to MAX_EVENTS; it is also the slot
        /// AddEvent writes next.
        /// </summary>
        int numEvents = 0;
        /// <summary>
        /// Horizontal grid step: each step shifts the panel by one panel width plus 30 pixels.
        /// </summary>
        int _xGridOffset = 0;
        int _yPos = 0;
        Label _countdownLabel;
        Label _label1;
        Label _label2;
        Label _timeLabel1;
        Label _timeLabel2;
        Label _header;
        /// <summary>
        /// Only slot 0 is read back, by UpdateCountdown.
        /// </summary>
        ScheduledEventDto[] _eventDetails = new ScheduledEventDto[MAX_EVENTS];

        public EventPanel(int xGridOffset, int yPos) : base()
        {
            ControlStyle = Appearances.WindowThinBorderWithBar;
            Anchor = AnchorStyle.Right;
            _xGridOffset = xGridOffset;
            _yPos = yPos;

            
            // Width is a third of the UI width; height is a fifth of the UI height, but never
            // below 157 pixels.
            Size = new Size(UI.Size.X / 3, Math.Max(UI.Size.Y / 5, 157));
            // X reduces to UI width + width * (offset - 1) + 30 * offset. Offset 0 puts the right
            // edge on the UI edge, and offset -1 puts it one width plus 30 pixels further left. Y
            // is the UI height minus height * yPos.
            Position = new Point(UI.Size.X - (Size.Width * -(_xGridOffset - 1)) + 30 * _xGridOffset, UI.Size.Y - (Size.Height * _yPos) );



            Padding = new Padding(30, 0, 15, 0);
            ContentMargin = new Padding(20, 0, 20, 0);

            // These fixed pixel sizes and positions last only until GuiSizeChanged replaces them
            // with fractions of the panel size.
            _header = new Label { Font = Appearances.SongStd.Regular(30), TextSizing= global::BelroTo.Sdk.Internals.TextSizing.GrowAndShrink, Text = "", ForeColor=Colors.DimWhite, TextAlign = Alignment.MiddleCenter, Size = new Size(Size.Width, 60), Position = new Point(10, 120), Dock = DockStyle.None };
            Children.Add(_header);
            _label1 = new Label { Font = Appearances.SongStd.Regular(25), TextSizing = global::BelroTo.Sdk.Internals.TextSizing.GrowAndShrink, Text = "", ForeColor=Colors.DimWhite, TextAlign = Alignment.MiddleLeft, Size = new Size(Size.Width* 0.45f, 60), Position = new Point(10, 80), Dock = DockStyle.None };
            Children.Add(_label1);
            _countdownLabel = new Label { Font = Appearances.SongStd.Regular(30), TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Grow, Text = "", ForeColor = Colors.LightRed, TextAlign = Alignment.MiddleLeft, Size = new Size(Size.Width *0.5f, 30), Position = new Point(Size.Width *0.5f, 110), Dock = DockStyle.None };
            Children.Add(_countdownLabel);
            _timeLabel1 = new Label { Font = Appearances.SongStd.Regular(30), TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Grow, Text = "", ForeColor = Colors.DimWhite, TextAlign = Alignment.MiddleLeft, Size = new Size(Size.Width * 0.5f, 30), Position = new Point(Size.Width * 0.5f, 80), Dock = DockStyle.None };
            Children.Add(_timeLabel1);

            _label2 = new Label { Font = Appearances.SongStd.Regular(25), TextSizing = global::BelroTo.Sdk.Internals.TextSizing.GrowAndShrink, Text = "", ForeColor = Colors.DimWhite, TextAlign = Alignment.MiddleLeft, Size = new Size(Size.Width * 0.45f, 60), Position = new Point(10, 10), Dock = DockStyle.None };
            Children.Add(_label2);
            _timeLabel2 = new Label { Font = Appearances.SongStd.Regular(30), TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Grow, Text = "", ForeColor = Colors.DimWhite, TextAlign = Alignment.MiddleLeft, Size = new Size(Size.Width * 0.5f, 30), Position = new Point(Size.Width * 0.5f, 25), Dock = DockStyle.None };
            Children.Add(_timeLabel2);

            // Refreshes the countdown at the start of each frame.
            Game.FrameStarted += UpdateCountdown;
        }

        public void GuiSizeChanged()
        {
            Size = new Size(UI.Size.X / 3, Math.Max(UI.Size.Y / 5, 157));
            Position = new Point(UI.Size.X - (Size.Width * -(_xGridOffset - 1)) + 30 * _xGridOffset, UI.Size.Y - (Size.Height * _yPos ));
            _header.Size = new Size(Size.Width, Size.Height / 3);
            // Places the header 1.1 of its own height back from the far edge; for example, a panel
            // 180 high gives a header 60 high at 114.
            _header.Position = new Point(0, Size.Height - (_header.Size.Height * 1.1f));
            _label1.Size = new Size(Size.Width * 0.45f, Size.Height / 3);
            // The first event's name and time sit at 42% of the height with the countdown at 58%;
            // the second event's name is at 5% and its time at 13%.
            _label1.Position = new Point(10, Size.Height * 0.42f);
            _countdownLabel.Size = new Size(Size.Width * 0.5f, Size.Height / 6);
            _countdownLabel.Position = new Point(Size.Width * 0.5f, Size.Height * 0.58f);
            _timeLabel1.Size = new Size(Size.Width * 0.5f, Size.Height / 6);
            _timeLabel1.Position = new Point(Size.Width * 0.5f, Size.Height * 0.42f);
            _label2.Size = new Size(Size.Width * 0.45f, Size.Height / 3);
            _label2.Position = new Point(10, Size.Height * 0.05f);
            _timeLabel2.Size = new Size(Size.Width * 0.5f, Size.Height /6);
            _timeLabel2.Position = new Point(Size.Width * 0.5f, Size.Height * 0.13f);
        }

        public void Clear()
        {
            // The header text and _eventDetails are left as they are; the next AddEvent overwrites
            // slot 0 and the header.
            numEvents = 0;
            Visible = false;
            _timeLabel1.Text = "";
            _timeLabel2.Text = "";
            _label1.Text = "";
            _label2.Text = "";
            _countdownLabel.Text = "";
        }

        public void AddEvent(ScheduledEventDto e)
        {
            // A third or later event is ignored until Clear resets the count.
            if (numEvents >= MAX_EVENTS)
                return;
            // Every accepted event rewrites the header, so it shows the region of the last event
            // added.
            _header.Text = e.Region + " Events";
            // SpecifyKind marks the stored time as UTC so that ConvertTimeFromUtc accepts it
            // whatever Kind it arrived with, then the time is converted to the machine's local
            // zone.
            DateTime localTimeZone = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(e.WhenUtc, DateTimeKind.Utc), TimeZoneInfo.Local);

            _eventDetails[numEvents] = e;

            if (numEvents == 0)
            {
                _label1.Text = e.Name;
                // The format gives the short day name, the day of the month, the full month name
                // and a 24-hour time, in the current culture.
                _timeLabel1.Text = localTimeZone.ToString("ddd d MMMM HH:mm");
            }
            else
            {
                _label2.Text = e.Name;
                _timeLabel2.Text = localTimeZone.ToString("ddd d MMMM HH:mm");
            }


            numEvents++;
            Visible = true;
            // Fills the countdown at once instead of waiting for the next frame.
            UpdateCountdown(0);
        }

        private void UpdateCountdown(float frameTime)
        {
            if((Visible == false)||(numEvents == 0))
                return; // Don't update if control is hidden or has no events to display

            // Only the first event is counted down, and both sides of the subtraction are local
            // times.
            DateTime localTimeZone = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(_eventDetails[0].WhenUtc, DateTimeKind.Utc), TimeZoneInfo.Local);
            TimeSpan timeDiff = localTimeZone - DateTime.Now;
            if (timeDiff.TotalHours < 0)
            {
                _countdownLabel.Text = "Already started!";
            }
            else if(timeDiff.TotalHours < 1)
            {
                if (timeDiff.TotalMinutes < 1)
                {
                    _countdownLabel.Text = "Starting now!";
                }
                else
                {
                    // Minutes here is between 1 and 59, so 1 reads "1 minute" and 5 reads "5
                    // minutes".
                    _countdownLabel.Text = timeDiff.Minutes.ToString() + " minute" + ((timeDiff.Minutes < 2) ? "" : "s");
                }
            }
            else
            {
                // For example, 1 day 5 h 20 min gives "1 day 5 hrs", and 90 minutes falls to the
                // else branch and gives "1 hr 30 mins". The singular form applies below 2, so a
                // zero component reads "0 hr" or "0 min".
                if (timeDiff.TotalDays >= 1)
                    _countdownLabel.Text = ((int)timeDiff.TotalDays).ToString() + " day" + ((timeDiff.TotalDays < 2) ? " " : "s ") + timeDiff.Hours.ToString() + " hr" + ((timeDiff.Hours <2) ? "" : "s");
                else
                    _countdownLabel.Text = ((int)timeDiff.TotalHours).ToString() + " hr" + ((timeDiff.TotalHours < 2) ? " " : "s ") + timeDiff.Minutes.ToString() + " min" + (( timeDiff.Minutes < 2) ? "" : "s");
            }
        }

        public bool HasEvents()
        {
            // True once any event has been accepted since the last Clear.
            return numEvents > 0;
        }
    }
}
