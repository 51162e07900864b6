/*
 * Lesson picker screen: a list on the left holds the lessons handed to PopulateData, and a panel
 * on the right shows the selected lesson's name and summary above a Go button. Selecting an item
 * fills the panel and reveals the button, while clearing the selection blanks the panel and hides
 * the button again. Clicking Go raises Start with the selected lesson, and the subscriber decides
 * how to launch it.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod.GameModes.Tutorial
{
    internal class LessonScreen : ScreenBase
    {
        private ListBox _list;
        private Panel _summaryPanel;
        private Label _name;
        private Label _summary;
        private Panel _startPanel;
        private Button _startButton;

        /// <summary>
        /// Assigns a fresh collection built from the argument, so calling this again replaces the
        /// earlier lessons instead of appending, and later changes to the passed list are not
        /// reflected.
        /// </summary>
        public void PopulateData(List<LessonBase> lessons)
        {
            _list.Items = new System.Collections.ObjectModel.ObservableCollection<object>(lessons.Cast<object>().ToList());
        }

        protected override void Init()
        {
            Title = "Pick a lesson";
            _list = new ListBox(DefaultAppearances.ListBox)
            {
                Size = new Size(250, 100),
                SelectionMode = SelectionMode.One,
                Dock = DockStyle.Left,
            };
            _list.SelectionChanged += ListSelectionChanged;
            Content.Children.Add(_list);
            _summaryPanel = new Panel
            {
                Margin = new Padding(10, 0, 0, 0),
                Padding = new Padding(5),
                BackColor = Colors.Black.Alpha(64),
                Dock = DockStyle.Fill,
            };
            Content.Children.Add(_summaryPanel);
            _name = new Label
            {
                Size = new Size(100, 30),
                ForeColor = Colors.White,
                Font = Appearances.CambriaFontType.Bold(25),
                TextAlign = Alignment.Left | Alignment.Top,
                Dock = DockStyle.Top,
            };
            _startPanel = new Panel
            {
                Size = new Size(100, 50),
                Dock = DockStyle.Bottom,
            };
            _summary = new Label
            {
                ForeColor = Colors.DimWhite,
                Font = Appearances.CambriaFontType.Regular(18),
                TextAlign = Alignment.Left | Alignment.Top,
                Dock = DockStyle.Fill,
            };
            _summaryPanel.Children.Add(_name, _startPanel, _summary);
            _startButton = new Button(Appearances.StandardButton);
            _startButton.Text = "Go";
            // Hidden until a lesson is selected, so Go cannot be pressed with nothing chosen.
            _startButton.Visible = false;
            _startButton.Click += StartButtonClick;
            _startPanel.Children.Add(_startButton, Alignment.Right | Alignment.CenterV);
        }
        private void ListSelectionChanged(Control sender)
        {
            // The as-cast yields null both when nothing is selected and when the item is not a
            // lesson, and either case clears the panel.
            var lesson = _list.SelectedItem as LessonBase;
            if(lesson == null)
            {
                _name.Text = "";
                _summary.Text = "";
                _startButton.Visible = false;
            }
            else
            {
                _name.Text = lesson.Name;
                _summary.Text = lesson.Summary;
                _startButton.Visible = true;
            }
        }
        private void StartButtonClick(Control sender)
        {
            // Guards against a click arriving with no selection, since Start must carry a lesson.
            if (_list.SelectedItem == null)
                return;
            Start?.Invoke(this, (LessonBase)_list.SelectedItem);
        }

        public event EventHandler<LessonBase> Start;
    }
}
