/*
 * Builds the barracks character screen: a sheet showing level, name, XP, stats, troops and action
 * buttons, plus three side panels for point assignment (respec), retirement and a full reset.
 * CharacterScreen hands one CharactersModel to the sheet and all three panels through DataSource.
 * Each control then subscribes to that model's events and unsubscribes from the model it replaces.
 * The sheet's buttons raise events that CharacterScreen turns into showing one side panel and
 * hiding the other two, but only once the model reports it is initialized. The respec panel copies
 * the character's current values into a CharacterLevelingModel. The point and perk controls edit
 * that model's changeset, which Apply sends back through the CharactersModel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Common.Battlegrounds.Models;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Data;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Button = BelroTo.Sdk.Gui.Button;
using CheckBox = BelroTo.Sdk.Gui.CheckBox;
using Control = BelroTo.Sdk.Gui.Control;
using FlowLayoutPanel = BelroTo.Sdk.Gui.FlowLayoutPanel;
using Label = BelroTo.Sdk.Gui.Label;
using Panel = BelroTo.Sdk.Gui.Panel;

namespace BelroTo.Mod.Systems.Barracks
{
    /// <summary>
    /// Root panel of the character screen. It owns the sheet and the three side panels and is the
    /// only place that switches which side panel is visible.
    /// </summary>
    internal class CharacterScreen : Panel
    {
        #region Members

        /// <summary>
        /// Backing field for DataSource. It is written only by the DataSource setter, which also
        /// forwards the value to the four child controls.
        /// </summary>
        private CharactersModel _dataSource;

        /// <summary>
        /// Left-hand character sheet. Its OpenRespec, OpenRetire and OpenFullRespec events are the
        /// only way the side panels get opened.
        /// </summary>
        private SheetControl _sheet;
        /// <summary>
        /// The three side panels share the same place on screen. The Open handlers decide which one
        /// is visible.
        /// </summary>
        private RespecControl _respec;
        private RetireControl _retire;
        private FullRespecControl _fullRespec;

        /// <summary>
        /// True from construction until the respec panel is first opened. OpenRespec clears it on
        /// that first opening.
        /// </summary>
        private bool _HACK_firstTimeOpeningRespec = true;

        #endregion

        public CharacterScreen()
        {
            // The sheet is docked left, and the side panels set to Fill are added after it.
            _sheet = new SheetControl
            {
                Dock = DockStyle.Left
            };
            // These handlers are private, so the sheet's buttons are the only route into them.
            // Each handler first checks that the model exists and is initialized.
            _sheet.OpenRespec += OpenRespec;
            _sheet.OpenRetire += OpenRetire;
            _sheet.OpenFullRespec += OpenFullRespec;

            // All three side panels start hidden with the same 50-unit left margin and Fill
            // docking, so whichever one is made visible sits in the same spot next to the sheet.
            _respec = new RespecControl
            {
                Visible = false,
                Margin = new Padding(50f, 0, 0, 0),
                Dock = DockStyle.Fill
            };
            _retire = new RetireControl
            {
                Visible = false,
                Margin = new Padding(50f, 0, 0, 0),
                Dock = DockStyle.Fill
            };
            _fullRespec = new FullRespecControl
            {
                Visible = false,
                Margin = new Padding(50f, 0, 0, 0),
                Dock = DockStyle.Fill
            };

            // The sheet is added first and the side panels after it. Later Visible changes on the
            // side panels never add or remove children.
            Children.Add(_sheet, _respec, _retire, _fullRespec);
        }

        /// <summary>
        /// Forwarded through the sheet to its troops control, which hides its own tooltip.
        /// </summary>
        public void HideToolTips()
        {
            _sheet.HideToolTips();
        }

        /// <summary>
        /// Called when the sheet is shown again. Retire controls are hidden first.
        /// UpdateRetireAvailable then shows them again only if CanRetire, set during the last XP
        /// refresh, allows it and the game mode matches.
        /// </summary>
        public void OpenCharacterSheet()
        {
            _sheet.HideRetirement();
            _sheet.UpdateRetireAvailable();
        }

        /// <summary>
        /// Handler for the sheet's OpenRespec event. It shows the point assignment panel and hides
        /// the retire and full-reset panels.
        /// </summary>
        private void OpenRespec()
        {
            // Panels open only once the model has loaded. Clicks before that are ignored.
            if (DataSource == null || !DataSource.Initialized)
                return;

            // Only one side panel is visible at a time. Opening one hides the other two.
            _retire.Visible = _fullRespec.Visible = false;
            _respec.Visible = true;

            // Runs once per screen instance, since the flag is cleared first. It hides the respec
            // panel and shows it again, so that panel sees one more visibility change on its first
            // opening.
            if (_HACK_firstTimeOpeningRespec)
            {
                _HACK_firstTimeOpeningRespec = false;
                _respec.Visible = false;
                _respec.Visible = true;
            }
        }

        /// <summary>
        /// Handler for the sheet's OpenRetire event. Like OpenRespec, it returns without any change
        /// while the model is missing or not initialized.
        /// </summary>
        private void OpenRetire()
        {
            if (DataSource == null || !DataSource.Initialized)
                return;

            _respec.Visible = _fullRespec.Visible = false;
            _retire.Visible = true;
        }

        /// <summary>
        /// Handler for the sheet's OpenFullRespec event. It uses the same initialization check and
        /// hides the other two panels before showing its own.
        /// </summary>
        private void OpenFullRespec()
        {
            if (DataSource == null || !DataSource.Initialized)
                return;

            _respec.Visible = _retire.Visible = false;
            _fullRespec.Visible = true;
        }

        /// <summary>
        /// Setting this passes the same model to the sheet and to all three side panels, so they
        /// always show the same character.
        /// </summary>
        public CharactersModel DataSource
        {
            // Returns the stored model. The children keep their own copies, so reading this never
            // touches them.
            get => _dataSource;
            set
            {
                // The setter has no equality check of its own. Assigning the same model again
                // still reaches each child, and each child's setter returns early when Equals
                // matches.
                _dataSource = value;
                // The sheet gets the model first, then the respec, retire and full-reset panels in
                // that order. Each child subscribes to the model's events as it receives it.
                _sheet.DataSource = value;
                _respec.DataSource = value;
                _retire.DataSource = value;
                _fullRespec.DataSource = value;
            }
        }

        /// <summary>
        /// Runs both when the screen is shown and when it is hidden. The daily-win and login labels
        /// refresh either way, but time is only tracked on hide.
        /// </summary>
        protected override void OnVisibleChanged(bool causedByParent)
        {
            // The base handler runs first so its effects happen before the sheet refreshes its
            // labels below.
            base.OnVisibleChanged(causedByParent);
            // Both labels are recomputed on every show and hide. The daily-win text depends on the
            // current UTC time, so opening the screen again can change it.
            _sheet.UpdateDailyWin();
            _sheet.UpdateLoginCounter();

            // Visible now holds the new state. Time is reported only when the screen goes from
            // shown to hidden, and nothing is reported if ClientStatistics is null.
            if (!Visible)
                BelroTo.ClientStatistics?.TrackSpentTime(null, "BarracksCharacter");
        }

        /// <summary>
        /// Flow panel with one label per perk the character owns. It is rebuilt when the model
        /// finishes initializing or when the General model reports a Perks change.
        /// </summary>
        private class CurrentPerksControl : FlowLayoutPanel
        {
            #region Properties

            /// <summary>
            /// Backing field for DataSource. It changes only through the setter, which passes the
            /// previous value to OnDataSourceChanged.
            /// </summary>
            private CharactersModel _dataSource;

            public CharactersModel DataSource
            {
                get => _dataSource;
                set
                {
                    // Assigning the same model again does nothing, which avoids subscribing to its
                    // events twice.
                    if (Equals(_dataSource, value))
                        return;

                    var before = _dataSource;
                    _dataSource = value;
                    OnDataSourceChanged(before);
                }
            }

            #endregion

            /// <summary>
            /// Perks flow to the left in a fixed 200-unit-high strip. The width of 0 is left for
            /// layout to set.
            /// </summary>
            public CurrentPerksControl()
            {
                FlowDirection = FlowDirection.Left;
                Size = new Size(0, 200f);
            }

            #region DataSource

            /// <summary>
            /// Detaches the handlers first, then attaches to the new model. Perks are drawn right
            /// away only if the model is already initialized; otherwise the InitializedChanged
            /// event draws them.
            /// </summary>
            private void OnDataSourceChanged(CharactersModel before)
            {
                if (before != null)
                {
                    DataSource.InitializedChanged -= DataSourceInitializedChanged;
                    DataSource.General.PropertyChanged -= GeneralPropertyChanged;
                }
                
                // With a null model, no handlers are attached and the labels already built stay on
                // screen until the next rebuild.
                if (DataSource == null) return;
                
                DataSource.InitializedChanged += DataSourceInitializedChanged;
                DataSource.General.PropertyChanged += GeneralPropertyChanged;

                // A model that is not yet initialized is only subscribed to here. The first
                // rebuild then happens when InitializedChanged fires.
                if (DataSource.Initialized)
                    UpdatePerks();
            }

            #endregion

            #region Event handling

            /// <summary>
            /// The bool argument is ignored, so the perk list is rebuilt whether the flag turned on
            /// or off.
            /// </summary>
            private void DataSourceInitializedChanged(object sender, bool e)
            {
                UpdatePerks();
            }

            /// <summary>
            /// Only a Perks change rebuilds the list. Other General properties raise this handler
            /// but fall through the switch.
            /// </summary>
            private void GeneralPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    case nameof(DataSource.General.Perks):
                        UpdatePerks();
                        break;
                }
            }

            #endregion

            #region Update

            /// <summary>
            /// Rebuilds the list from scratch each time, so old labels never pile up. Every perk
            /// type must exist in the master data, or First throws.
            /// </summary>
            private void UpdatePerks()
            {
                Children.Clear();
                // Perk names come from My.Barracks.MasterData, not from DataSource.MasterData, so
                // the lookup uses the global master data.
                foreach (var perk in DataSource.General.Perks)
                {
                    // Each label is a fixed 100 by 100 tile with a translucent black background.
                    // With GrowToLines, long perk names wrap onto more lines.
                    var control = new Label
                    {
                        Size = new Size(100, 100),
                        Margin = new Padding(4),
                        BackColor = Color.Black.Alpha(64),
                        Font = Gui1.Appearances.SongStd.Regular(18),
                        Text =
                            My.Barracks.MasterData.Perks.First(e => e.Type == perk).Name,
                        TextSizing = TextSizing.GrowToLines,
                        ForeColor = Color.White,
                    };
                    Children.Add(control);
                }
            }

            #endregion
        }

        /// <summary>
        /// Round badge showing the character level as a number over a ring skin. The ring fills in
        /// eighths as LevelUpProgress rises.
        /// </summary>
        private class CurrentLevelControl : Panel
        {
            #region Properties

            /// <summary>
            /// Backing field for DataSource. OnDataSourceChanged gets the old value to move the
            /// level binding and the progress handler across.
            /// </summary>
            private CharactersModel _dataSource;

            public CharactersModel DataSource
            {
                get => _dataSource;
                set
                {
                    if (Equals(_dataSource, value))
                        return;

                    var before = _dataSource;
                    _dataSource = value;
                    OnDataSourceChanged(before);
                }
            }

            #endregion

            /// <summary>
            /// Nine ring styles, indexed 0 to 8. Index i uses the skin whose path ends in i, so
            /// index 0 is the empty ring.
            /// </summary>
            private Style[] _progressStyles;
            /// <summary>
            /// Label inside the ring that shows the level number. It is filled by data binding, not
            /// by code.
            /// </summary>
            private Label _levelValue;

            #region Life time

            /// <summary>
            /// Init runs before any model is set, so the styles exist and the level binding is
            /// declared before OnDataSourceChanged first uses them.
            /// </summary>
            public CurrentLevelControl()
            {
                Init();
            }

            #endregion

            #region DataSource

            private void OnDataSourceChanged(CharactersModel before)
            {
                if (before != null)
                {
                    // The handler and the binding source are both removed from the old model, so
                    // the ring and number stop tracking it.
                    before.General.PropertyChanged -= GeneralPropertyChanged;
                    _levelValue.DataBinding.Remove(before.General);
                }

                if (DataSource == null) return;

                // The new General model is subscribed first and then added as binding source.
                // UpdateProgress then sets the ring right away instead of waiting for the next
                // progress change.
                DataSource.General.PropertyChanged += GeneralPropertyChanged;
                _levelValue.DataBinding.Add(DataSource.General);
                UpdateProgress();
            }

            private void GeneralPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    // Only progress changes redraw the ring. Level changes reach the number
                    // through the binding added in OnDataSourceChanged.
                    case nameof(DataSource.General.LevelUpProgress):
                        UpdateProgress();
                        break;
                }
            }

            #endregion

            #region Initialization

            /// <summary>
            /// Builds nine ring images, one for each eighth of level progress from 0 to 8.
            /// </summary>
            private void Init()
            {
                // Create progress styles
                _progressStyles = new Style[9];
                // The inclusive loop from 0 to 8 creates exactly nine styles. The interpolated
                // path gives level/0 through level/8.
                for (var i = 0; i <= 8; i++)
                    _progressStyles[i] =
                        new Style
                        {
                            Skin = new Skin
                            {
                                Type = SkinType.Simple,
                                Inner = new SkinPart($"mod/ui/barracks/character/sheet/level/{i}")
                            }
                        };

                // Setup control
                Size = new Size(50, 50);
                // Until a model is attached, the ring shows the empty style at index 0.
                ControlStyle = _progressStyles[0];

                // Add controls
                _levelValue = new Label
                {
                    Dock = DockStyle.Fill,
                    Font = Gui1.Appearances.SongStd.Bold(50),
                    Padding = new Padding(0, 0, 0, 12),
                    ForeColor = Color.White.Alpha(224),
                };
                // The binding to the level is declared here, but it only starts showing values
                // once a model's General is attached in OnDataSourceChanged.
                _levelValue.DataBinding.Add<CharactersModel.GeneralModel, int, string>(e => e.Level, e => e.Text);
                Children.Add(_levelValue);
            }

            #endregion

            #region Update

            /// <summary>
            /// Picks the highest eighth that progress has reached. For example, 0.4 gives i = 3,
            /// because 0.375 &lt;= 0.4 &lt; 0.5. A value of 1.0 or more gives 8. A negative value
            /// matches nothing, so the current style stays.
            /// </summary>
            private void UpdateProgress()
            {
                // Counting down means the first threshold that matches is the largest one reached.
                // The break stops at it.
                for (var i = 8; i >= 0; i--)
                {
                    if (DataSource.General.LevelUpProgress >= 0.125f * i)
                    {
                        // For example, progress 0.9 fails at i = 8 (needs 1.0) and matches at i =
                        // 7 (0.875), so ring image 7 is used.
                        ControlStyle = _progressStyles[i];
                        break;
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Panel for a full character reset. It shows the reset cost and enables Reset only when a
        /// free reset is left or the currency covers the fixed price of 15.
        /// </summary>
        private class FullRespecControl : Control
        {
            /// <summary>
            /// _content holds the message and the value rows. _actions holds the Reset and Cancel
            /// buttons.
            /// </summary>
            private FlowLayoutPanel _content;
            private FlowLayoutPanel _actions;

            /// <summary>
            /// Backing field for DataSource. OnDataSourceChanged reads it directly to move the
            /// subscriptions.
            /// </summary>
            private CharactersModel _dataSource;

            /// <summary>
            /// Value labels written by UpdatePointsValues and UpdateCostValue. The captions beside
            /// them are local to Init_Content.
            /// </summary>
            private Label _costValue;
            private Label _statValue;
            private Label _skillValue;
            /// <summary>
            /// The Reset button is kept as a field because UpdateCostValue changes its text and
            /// Enabled state, and OnDataSourceChanged disables it.
            /// </summary>
            private Button _reset;

            public CharactersModel DataSource
            {
                get => _dataSource;
                set
                {
                    // Reassigning the same model returns at once, so the handlers are never
                    // attached twice to one model.
                    if (Equals(_dataSource, value)) return;

                    var before = _dataSource;
                    _dataSource = value;
                    OnDataSourceChanged(before);
                }
            }

            #region Life time

            /// <summary>
            /// Layout must be built before actions and content, because those add their children
            /// into _actions and _content.
            /// </summary>
            public FullRespecControl()
            {
                // Window border style and 30-unit padding around the whole panel. The 100 by 100
                // size is a starting value before Fill docking from the parent applies.
                ControlStyle = Gui1.Appearances.WindowThinBorder;
                Padding = new Padding(30f);
                Size = new Size(100f, 100f);

                // Layout has to run first. Init_Actions and Init_Content add their children to the
                // _actions and _content panels it creates.
                Init_Layout();
                Init_Actions();
                Init_Content();
            }

            #endregion

            #region DataSource

            private void OnDataSourceChanged(CharactersModel before)
            {
                if (before != null)
                {
                    // Handlers are removed from the old model's General and Points objects, so
                    // changes to a replaced character no longer reach this panel.
                    before.General.PropertyChanged -= GeneralPropertyChanged;
                    before.Points.PropertyChanged -= PointsPropertyChanged;
                }

                // With no model the reset button stays disabled, since cost and points can't be
                // read.
                if (_dataSource == null)
                {
                    _reset.Enabled = false;
                    return;
                }

                // Handlers go on the new model first. The two updates then set labels and the
                // button state from the current values.
                _dataSource.General.PropertyChanged += GeneralPropertyChanged;
                _dataSource.Points.PropertyChanged += PointsPropertyChanged;
                UpdatePointsValues();
                UpdateCostValue();
            }

            #endregion

            #region Event handling

            /// <summary>
            /// Reacts only to Level on the General model. Any level change rewrites the stat and
            /// skill labels.
            /// </summary>
            private void GeneralPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    case nameof(DataSource.General.Level):
                        UpdatePointsValues();
                        break;
                }
            }

            /// <summary>
            /// Both Currency and FullRespec affect the cost text and whether Reset is enabled, so
            /// either one triggers UpdateCostValue.
            /// </summary>
            private void PointsPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    case nameof(DataSource.Points.Currency):
                    case nameof(DataSource.Points.FullRespec):
                        UpdateCostValue();
                        break;
                }
            }

            #endregion

            #region Init

            private void Init_Layout()
            {
                // The action row is docked to the bottom and is exactly as tall as a small HUD
                // button. Its 10-unit top margin separates it from the content above.
                _actions = new FlowLayoutPanel
                {
                    Size = new Size(0, Appearances.HudButtonSmall.Control.Default.Height),
                    FlowDirection = FlowDirection.LeftToRight,
                    Margin = new Padding(0, 10, 0, 0),
                    Dock = DockStyle.Bottom
                };
                // Content flows top to bottom and takes its width from the parent, so each row
                // stacks below the previous one.
                _content = new FlowLayoutPanel
                {
                    FlowDirection = FlowDirection.Top, WidthTransform = DimensionTransform.Parent,
                    Dock = DockStyle.Fill,
                };

                Children.Add(_actions, _content);
            }

            private void Init_Actions()
            {
                // Reset starts disabled, and only UpdateCostValue can enable it once a model with
                // enough currency or a free reset is attached.
                _reset = new Button(Appearances.HudButtonSmall)
                {
                    Text = "Reset",
                    Enabled = false,
                };
                // Clicking goes through ResetClick, which checks the cost rule again before
                // calling the model.
                _reset.Click += ResetClick;
                var cancel = new Button(Appearances.HudButtonSmall)
                {
                    Text = "Cancel",
                    Margin = new Padding(5f, 0, 0, 0),
                };
                // Cancel only hides this panel. No model call is made, and the sheet stays as it
                // was.
                cancel.Click += sender => Visible = false;

                _actions.Children.Add(_reset, cancel);
            }

            private void Init_Content()
            {
                // Explanatory text at the top of the panel, in a 22-point regular font, aligned
                // left.
                var message = new Label()
                {
                    ForeColor = Color.White,
                    Font = Gui1.Appearances.SongStd.Regular(22),
                    TextAlign = Alignment.MiddleLeft,
                    Text = "Resetting your character frees up all assigned points and aquired " +
                           "perks and you can reassign them.",
                    Size = new Size(0, 20),
                };

                var availableStatPoints = new Label(Appearances.WindowDefaultLabel)
                {
                    TextAlign = Alignment.MiddleLeft,
                    Text = "Available stat points: ",
                };
                // The caption's width is set to its measured text width, so the value label docked
                // Fill starts right after the caption text.
                availableStatPoints.Size = new Size(
                    availableStatPoints.Font.MeasureText(availableStatPoints.Text),
                    0);
                availableStatPoints.Dock = DockStyle.Left;
                _statValue = new Label(Appearances.WindowDefaultLabelValue)
                {
                    TextAlign = Alignment.MiddleLeft,
                    Text = "",
                    Dock = DockStyle.Fill
                };
                // Each row is a 20-unit-high panel with the caption docked left and the value
                // filling the rest. The stat and cost rows add a 10-unit top margin; the skill row
                // does not.
                var statPanel = new Panel
                {
                    Size = new Size(0, 20),
                    Margin = new Padding(0, 10, 0, 0),
                };
                statPanel.Children.Add(availableStatPoints, _statValue);

                var availableSkillPoints = new Label(Appearances.WindowDefaultLabel)
                {
                    TextAlign = Alignment.MiddleLeft,
                    Text = "Available skill points: ",
                };
                availableSkillPoints.Size = new Size(
                    availableSkillPoints.Font.MeasureText(availableSkillPoints.Text),
                    0);
                availableSkillPoints.Dock = DockStyle.Left;
                _skillValue = new Label(Appearances.WindowDefaultLabelValue)
                {
                    TextAlign = Alignment.MiddleLeft,
                    Text = "",
                    Dock = DockStyle.Fill
                };
                var skillPanel = new Panel
                {
                    Size = new Size(0, 20),
                };
                skillPanel.Children.Add(availableSkillPoints, _skillValue);
                
                var cost = new Label(Appearances.WindowDefaultLabel)
                {
                    TextAlign = Alignment.MiddleLeft,
                    Text = "Cost: ",
                };
                cost.Size = new Size(
                    cost.Font.MeasureText(cost.Text),
                    0);
                cost.Dock = DockStyle.Left;
                // The cost value uses its own white bold font instead of the shared value
                // appearance, because UpdateCostValue switches its colour between white and light
                // red.
                _costValue = new Label()
                {
                    ForeColor = Color.White,
                    Font = Gui1.Appearances.SongStd.Bold(22),
                    TextAlign = Alignment.MiddleLeft,
                    Text = "",
                    Dock = DockStyle.Fill
                };
                var costPanel = new Panel
                {
                    Size = new Size(0, 20),
                    Margin = new Padding(0, 10, 0, 0),
                };
                costPanel.Children.Add(cost, _costValue);

                // Rows appear in this order: message, available stat points, available skill
                // points, cost.
                _content.Children.Add(message, statPanel, skillPanel, costPanel);
            }

            #endregion

            /// <summary>
            /// Both counts are always written as 0, whatever the level.
            /// </summary>
            private void UpdatePointsValues()
            {
                _statValue.Text = 0.ToString();
                _skillValue.Text = 0.ToString();
            }

            /// <summary>
            /// Free resets are used before currency. With FullRespec 1 the label reads "1 free
            /// reset left", and with 2 it reads "resets". With none, the price is 15 and the button
            /// is enabled only if Currency &gt;= 15.
            /// </summary>
            private void UpdateCostValue()
            {
                // A free reset has priority. While FullRespec is above 0, Currency is not read at
                // all.
                if (DataSource.Points.FullRespec > 0)
                {
                    // For example, FullRespec 3 gives "0c (you have 3 free resets left)". The
                    // ternary adds "s" for any count other than 1.
                    _costValue.Text = $"0c (you have {DataSource.Points.FullRespec} free reset" +
                                      $"{(DataSource.Points.FullRespec == 1 ? "" : "s")} left)";
                    _costValue.ForeColor = Color.White;
                    _reset.Text = "Reset (free)";
                    _reset.Enabled = true;
                }
                else
                {
                    // The price is the literal 15. For example, Currency 20 enables Reset with
                    // white text, and Currency 10 gives light-red text and a disabled button.
                    var sufficient =
                        DataSource.Points.Currency >= 15;
                    _costValue.Text = "15c";
                    _costValue.ForeColor =
                        sufficient ? Color.White : Colors.LightRed;
                    _reset.Text = "Reset (15c)";
                    _reset.Enabled = sufficient;
                }
            }

            /// <summary>
            /// The cost rule is checked again on click, so a button state that hasn't caught up
            /// can't trigger a reset the player can't afford.
            /// </summary>
            private void ResetClick(Control sender)
            {
                // Without a model, clicking does nothing.
                if (DataSource == null) return;
                // This is the same rule that UpdateCostValue uses, a free reset or at least 15
                // currency, so a click succeeds only when the button would be enabled.
                if (DataSource.Points.FullRespec > 0 ||
                    DataSource.Points.Currency >= 15)
                {
                    // The panel is hidden right after the request is handed to the model. Any
                    // later change of the shown values comes through the model's events.
                    DataSource.ApplyFullRespec();
                    Visible = false;
                }
            }
        }

        /// <summary>
        /// Panel for retiring the character. The player picks one of four +2 bonuses, and Retire is
        /// allowed only with at least 150 currency.
        /// </summary>
        private class RetireControl : Control
        {
            /// <summary>
            /// Starts as TwoHealth to match the radio box that is checked by default.
            /// </summary>
            private RetirementChoice SelectedRetirementChoice;
            /// <summary>
            /// Same layout as the full-reset panel: content on top, action buttons docked to the
            /// bottom.
            /// </summary>
            FlowLayoutPanel _content;
            FlowLayoutPanel _actions;

            private CharactersModel _dataSource;

            /// <summary>
            /// Cost label created in Init_Content. OnDataSourceChanged recolours it from the
            /// model's currency.
            /// </summary>
            private Label cost;

            public CharactersModel DataSource
            {
                get => _dataSource;
                set
                {
                    // Equal models return at once, so OnDataSourceChanged and its colour update
                    // run only on a real swap.
                    if (Equals(_dataSource, value)) return;

                    var before = _dataSource;
                    _dataSource = value;
                    OnDataSourceChanged(before);
                }
            }

            public RetireControl()
            {
                // Padding is 25 here instead of the full-reset panel's 30. The rest of the frame
                // setup is the same.
                ControlStyle = Gui1.Appearances.WindowThinBorder;
                Padding = new Padding(25f);
                Size = new Size(100f, 100f);

                Init_Layout();
                Init_Actions();
                Init_Content();
            }

            #region Update

            /// <summary>
            /// Colours the cost red below 150 currency. This runs only when the model is swapped,
            /// not when the currency changes later.
            /// </summary>
            private void OnDataSourceChanged(CharactersModel before)
            {
                // For example, Currency 149 gives red text and 150 gives white, the same threshold
                // that Retire_Click checks.
                cost.ForeColor = _dataSource.Points.Currency >= 150
                    ? Color.White
                    : Color.Red;
            }

            #endregion

            #region Init

            private void Init_Layout()
            {
                // The action row sits at the bottom with the height of a small HUD button and a
                // 10-unit top gap, as in the full-reset panel.
                _actions = new FlowLayoutPanel
                {
                    Size = new Size(0, Appearances.HudButtonSmall.Control.Default.Height),
                    FlowDirection = FlowDirection.LeftToRight,
                    Margin = new Padding(0, 10, 0, 0),
                    Dock = DockStyle.Bottom
                };
                _content = new FlowLayoutPanel
                {
                    FlowDirection = FlowDirection.Top, WidthTransform = DimensionTransform.Parent,
                    Dock = DockStyle.Fill,
                };

                Children.Add(_actions, _content);
            }

            private void Init_Actions()
            {
                // Retire is never disabled. When there is too little currency, Retire_Click shows
                // an error instead.
                var retire = new Button(Appearances.HudButtonSmall)
                {
                    Text = "Retire"
                };
                retire.Click += Retire_Click;
                var cancel = new Button(Appearances.HudButtonSmall)
                {
                    Text = "Cancel",
                    Margin = new Padding(5f, 0, 0, 0)
                };
                // Cancel only hides the panel. The selected choice stays in
                // SelectedRetirementChoice for the next opening.
                cancel.Click += sender => Visible = false;

                _actions.Children.Add(retire, cancel);
            }

            private void Init_Content()
            {
                // The cost text is the literal "Cost: 150". Only its colour is ever changed
                // afterwards.
                cost = new Label()
                {
                    Text = "Cost: 150",
                    Size = new Size(400, 30),
                    ForeColor = Color.White,
                    TextAlign = Alignment.MiddleLeft
                };

                var costLine = new FlowLayoutPanel
                {
                    FlowDirection = FlowDirection.Left,
                    Size = new Size(0, 30),
                };
                costLine.Children.Add(cost);

                // The four reward choices stack top to bottom in a 250-unit-high area with a
                // 10-unit gap under the cost line.
                var choicesPanel = new FlowLayoutPanel()
                {
                    FlowDirection = FlowDirection.Top, WidthTransform = DimensionTransform.Parent,
                    Margin = new Padding(0, 10, 0, 0),
                    Size = new Size(0, 250)
                };

                // All four choices share the "rewards" group, so only one can be checked at a
                // time.
                var healthChoice = new RadioBox(Appearances.CheckBox)
                {
                    Size = new Size(0, 25),
                    Text = "+2 Health",
                    Group = "rewards",
                };
                // Each radio box writes its choice into SelectedRetirementChoice on Click. That
                // field is what Retire_Click passes to the model.
                healthChoice.Click += sender => SelectedRetirementChoice = RetirementChoice.TwoHealth;
                // The box is checked and the field is set together, so the visible default and the
                // stored choice agree before any click.
                healthChoice.Checked = true;
                SelectedRetirementChoice = RetirementChoice.TwoHealth;

                var attackSpeedChoice = new RadioBox(Appearances.CheckBox)
                {
                    Size = new Size(0, 25),
                    Text = "+2 Attack Speed",
                    Group = "rewards",
                };
                attackSpeedChoice.Click += sender => SelectedRetirementChoice = RetirementChoice.TwoAttackSpeed;

                var damageChoice = new RadioBox(Appearances.CheckBox)
                {
                    Size = new Size(0, 25),
                    Text = "+2 Damage",
                    Group = "rewards",
                };
                damageChoice.Click += sender => SelectedRetirementChoice = RetirementChoice.TwoDamage;

                var movementSpeedChoice = new RadioBox(Appearances.CheckBox)
                {
                    Size = new Size(0, 25),
                    Text = "+2 Movement Speed",
                    Group = "rewards",
                };
                movementSpeedChoice.Click += sender => SelectedRetirementChoice = RetirementChoice.TwoMovementSpeed;

                // Choices appear in this order: health, attack speed, damage, movement speed.
                choicesPanel.Children.Add(healthChoice, attackSpeedChoice, damageChoice, movementSpeedChoice);
                _content.Children.Add(costLine, choicesPanel);
            }
            /// <summary>
            /// Uses the same 150 threshold as the cost label. If there isn't enough, an error is
            /// shown instead of retiring.
            /// </summary>
            private void Retire_Click(Control sender)
            {
                // For example, Currency 150 retires with the stored choice. 149 shows the error
                // and leaves the panel open.
                if (_dataSource.Points.Currency >= 150)
                {
                    // The selected bonus goes to the model's Retire, and the panel hides at once
                    // without waiting for a result.
                    _dataSource.Retire(SelectedRetirementChoice);
                    Visible = false;
                }
                else
                {
                    // The error goes through My.Barracks, and nothing on the model changes.
                    My.Barracks.ShowError("You do not have enough gold to retire.");
                }
            }

            #endregion
        }

        /// <summary>
        /// Point-assignment panel. It mirrors the character's current stats, skills, perks and
        /// points into a CharacterLevelingModel, lets the player edit a changeset against it, and
        /// sends the changeset through the CharactersModel on Apply.
        /// </summary>
        private class RespecControl : Control
        {
            #region Properties

            /// <summary>
            /// These controls are created in the Init methods, which run from
            /// DataSourceInitializedChanged. They stay null until the model has initialized at
            /// least once.
            /// </summary>
            private FlowLayoutPanel _content;
            private Panel _side;
            private FlowLayoutPanel _actions;
            private Label _hint;
            private Button _actionApply;
            private Button _actionReset;
            
            /// <summary>
            /// Leveling model built from the master perk list. Every stat row, skill row and
            /// available-points control binds to this instance.
            /// </summary>
            private CharacterLevelingModel _model;

            private CharactersModel _dataSource;

            public CharactersModel DataSource
            {
                get => _dataSource;
                set
                {
                    // Equal models return early, so the seven handlers are never added twice for
                    // the same model through this setter.
                    if (Equals(_dataSource, value)) return;

                    var before = _dataSource;
                    _dataSource = value;
                    OnDataSourceChanged(before);
                }
            }

            #endregion

            /// <summary>
            /// Children aren't built here. They are created in DataSourceInitializedChanged because
            /// the leveling model needs the master perk list.
            /// </summary>
            public RespecControl()
            {
                // Only the frame is set up here. The 30-unit bottom padding leaves room below the
                // action row.
                ControlStyle = Gui1.Appearances.WindowThinBorder;
                Padding = new Padding(0, 0, 0, 30);
                Size = new Size(100f, 100f);
            }

            #region Event handling

            /// <summary>
            /// Entering the panel clears the hint. Child controls set it again through their
            /// ShowHint handlers when the mouse moves over them.
            /// </summary>
            protected override void OnMouseEnter()
            {
                base.OnMouseEnter();
                _hint.Text = "";
            }

            #endregion

            #region DataSource

            private void OnDataSourceChanged(CharactersModel before)
            {
                if (before != null)
                {
                    // All seven handlers come off the old model, including the four on General,
                    // Points, Stats and Skills that DataSourceInitializedChanged added.
                    before.InitializedChanged -= DataSourceInitializedChanged;
                    before.UpdatingChanged -= DataSourceUpdatingChanged;
                    before.LevelingChangesetApplied -= DataSourceLevelingChangesetApplied;
                    before.General.PropertyChanged -= DataSourceGeneralPropertyChanged;
                    before.Points.PropertyChanged -= DataSourcePointsPropertyChanged;
                    before.Stats.PropertyChanged -= DataSourceStatsPropertyChanged;
                    before.Skills.PropertyChanged -= DataSourceSkillsPropertyChanged;
                }

                // A null model leaves the panel detached. The child controls built for the
                // previous model stay in place.
                if (DataSource == null) return;

                // Only model-level events are attached here. The sub-model handlers wait until
                // initialization, when the General, Points, Stats and Skills objects are read.
                DataSource.InitializedChanged += DataSourceInitializedChanged;
                DataSource.UpdatingChanged += DataSourceUpdatingChanged;
                DataSource.LevelingChangesetApplied += DataSourceLevelingChangesetApplied;

                // An already initialized model is built immediately by calling the handler
                // directly with true. Otherwise the build waits for the InitializedChanged event.
                if(DataSource.Initialized)
                    DataSourceInitializedChanged(DataSource, true);
            }

            /// <summary>
            /// Builds the whole panel from the loaded data. The handlers are then called once with
            /// null arguments to copy the current general, points, stats and skills into the model.
            /// They ignore their arguments, so null is fine.
            /// </summary>
            private void DataSourceInitializedChanged(object sender, bool e)
            {
                // The General, Points, Stats and Skills handlers keep the leveling model's current
                // values in step with later changes from the server.
                DataSource.General.PropertyChanged += DataSourceGeneralPropertyChanged;
                DataSource.Points.PropertyChanged += DataSourcePointsPropertyChanged;
                DataSource.Stats.PropertyChanged += DataSourceStatsPropertyChanged;
                DataSource.Skills.PropertyChanged += DataSourceSkillsPropertyChanged;
                // A fresh leveling model is made from the master perk list. All the controls built
                // below bind to this instance.
                _model = new CharacterLevelingModel(DataSource.MasterData.Perks.ToList());
                
                // Init_Layout has to come first, because the other four methods add their controls
                // into _actions, _content, _side and the hint label it creates. Stats are added
                // before skills, so they appear above them.
                Init_Layout();
                Init_Actions();
                Init_Stats();
                Init_Skills();
                Init_AvailablePoints();

                // Initialize
                DataSourceGeneralPropertyChanged(this, null);
                // Points are copied before stats and skills, so the point balances are in place
                // when the stat and skill values arrive.
                DataSourcePointsPropertyChanged(this, null);
                DataSourceStatsPropertyChanged(this, null);
                DataSourceSkillsPropertyChanged(this, null);
                // Subscribed after the initial copy, so those first updates don't each trigger
                // action refreshes. UpdateActions below sets the starting state once.
                _model.PropertyChanged += ModelPropertyChanged;
                
                // Sets Apply and Undo once from the model's state after the initial copy.
                UpdateActions();
            }

            /// <summary>
            /// The bool is the model's updating flag. Enabled follows it the other way round, so
            /// the panel is enabled again when the flag clears.
            /// </summary>
            private void DataSourceUpdatingChanged(object sender, bool e)
            {
                // Input is blocked while the model is sending or receiving an update.
                Enabled = !e;
            }

            /// <summary>
            /// After the server applies a changeset, the pending edits are cleared, so the old and
            /// new values match again.
            /// </summary>
            private void DataSourceLevelingChangesetApplied()
            {
                // Runs when the model reports LevelingChangesetApplied. Resetting the changeset
                // returns the new values to the current ones, which by then hold the applied
                // result.
                _model.ResetChangeset();
            }
            
            private void DataSourceGeneralPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // The whole perk list is reassigned on any General property change, since the
                // handler does not look at PropertyName.
                _model.CurrentPerks = DataSource.General.Perks;
            }
            
            /// <summary>
            /// Copies every point field at once whatever property changed, because the DTO replaces
            /// the whole point set.
            /// </summary>
            private void DataSourcePointsPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // A DTO is built from all seven point fields and loaded with FromDto, so the
                // leveling model gets a complete set in one call.
                _model.CurrentPoints.FromDto(new CharacterPointsDto
                {
                    Currency = DataSource.Points.Currency,
                    FullRespec = DataSource.Points.FullRespec,
                    Respec = DataSource.Points.Respec,
                    RespecItems = DataSource.Points.RespecItems,
                    Skill = DataSource.Points.Skill,
                    Stat = DataSource.Points.Stat,
                    Troops = DataSource.Points.Troops
                });
            }
            
            private void DataSourceStatsPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // The four stats are copied as one DTO on any change, whichever stat raised the
                // event.
                _model.CurrentStats.FromDto(new CharacterStatsDto
                {
                    AttackSpeed = DataSource.Stats.AttackSpeed,
                    Damage = DataSource.Stats.Damage,
                    Health = DataSource.Stats.Health,
                    MovementSpeed = DataSource.Stats.MovementSpeed
                });
            }
            
            private void DataSourceSkillsPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // All four skills are copied, including Cavalry, whichever skill raised the event.
                _model.CurrentSkills.FromDto(new CharacterSkillsDto
                {
                    Armor = DataSource.Skills.Armor,
                    Cavalry = DataSource.Skills.Cavalry,
                    Melee = DataSource.Skills.Melee,
                    Ranged = DataSource.Skills.Ranged
                });
            }

            /// <summary>
            /// Listens to the leveling model after the initial copy. Only changes to Valid or
            /// HasChanges refresh the Apply and Undo buttons.
            /// </summary>
            private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    case nameof(_model.Valid):
                    case nameof(_model.HasChanges):
                        UpdateActions();
                        break;
                }
            }
            
            #endregion

            #region Init

            private void Init_Layout()
            {
                // The action row has no top margin here, unlike the retire and full-reset panels.
                _actions = new FlowLayoutPanel
                {
                    Size = new Size(0, Appearances.HudButtonSmall.Control.Default.Height),
                    FlowDirection = FlowDirection.LeftToRight,
                    Dock = DockStyle.Bottom
                };
                // Side column, 250 units wide, for the available-points summary. It is docked left
                // of the stat and skill rows.
                _side = new Panel(Gui1.Appearances.WindowSidePanelTopLeft)
                {
                    Size = new Size(250, 0),
                    Padding = new Padding(30, 30f, 15f, 0),
                    Dock = DockStyle.Left
                };
                // Stat and skill rows flow top to bottom, with a 30-unit gap at the top and right.
                _content = new FlowLayoutPanel
                {
                    FlowDirection = FlowDirection.Top, WidthTransform = DimensionTransform.Parent,
                    Dock = DockStyle.Fill,
                    Margin = new Padding(0, 30, 30, 0),
                };
                // Shared hint area docked at the bottom. Every child with a ShowHint event writes
                // its text here, and it grows to more lines for longer hints.
                _hint = new Label
                {
                    Font = Gui1.Appearances.SongStd.Regular(22),
                    ForeColor = new Color(189, 189, 190),
                    Size = new Size(0, 60),
                    TextSizing = TextSizing.GrowToLines,
                    Margin = new Padding(30, 0, 30, 0),
                    Padding = new Padding(100f, 0, 100f, 25f),
                    Dock = DockStyle.Bottom
                };

                // Children are added in this order: actions, hint, side column, content.
                Children.Add(_actions, _hint, _side, _content);
            }

            private void Init_Actions()
            {
                // Apply and Undo start disabled. UpdateActions enables them from Valid and
                // HasChanges once the model exists.
                _actionApply = new Button(Appearances.HudButtonSmall)
                {
                    Text = "Apply",
                    Enabled = false,
                };
                _actionApply.Click += ApplyClick;
                _actionReset = new Button(Appearances.HudButtonSmall)
                {
                    Text = "Undo",
                    Margin = new Padding(5, 0, 0, 0),
                    Enabled = false,
                };
                // Undo discards all pending edits in the leveling model. The buttons are then
                // updated through ModelPropertyChanged when the model raises HasChanges or Valid.
                _actionReset.Click += sender => _model.ResetChangeset();
                var cancel = new Button(Appearances.HudButtonSmall)
                {
                    Text = "Cancel",
                    Margin = new Padding(5f,0,0,0),
                };
                // Cancel hides the panel but leaves the changeset in the leveling model, so
                // pending edits are still there the next time it opens.
                cancel.Click += sender => Visible = false;

                _actions.Children.Add(_actionApply, _actionReset, cancel);
            }

            private void Init_Stats()
            {
                // Each stat row is a 400 by 68 ChangePointsControl. The icon path selects the
                // stat's icon, and the caption is the upper-cased stat name.
                var statHealth = new ChangePointsControl("stats/health")
                {
                    Size = new Size(400f, 68),
                    Text = CharacterStat.Health.GetName().ToUpper()
                };
                // Range 1 to 30 with 3 as the minimum. These are placeholder values until the
                // bindings push the real old and new values.
                statHealth.SetValues(@from: 1, to: 30, min: 3, old: 3, @new: 3);
                // The row's Change event carries +1 or -1 from its plus or minus button. That
                // delta goes straight to the leveling model's matching stat method.
                statHealth.Change += (sender, e) => _model.ChangeHealthStat(e);
                // Two bindings feed one row: the current stat drives OldValue and the new stat
                // drives NewValue. The pip bar then shows the difference between them.
                statHealth.DataBinding.Add<CharacterStatsModel, int, int>(_model.CurrentStats,
                    e => e.Health, e => e.OldValue);
                statHealth.DataBinding.Add<CharacterStatsModel, int, int>(_model.NewStats,
                    e => e.Health, e => e.NewValue);
                statHealth.Hint = "Improves how much damage you can take.";
                // Each row's hint text is copied into the shared hint label on mouse enter and
                // cleared on mouse leave.
                statHealth.ShowHint += (sender, e) => _hint.Text = e;

                var statDamage = new ChangePointsControl("stats/damage")
                {
                    Size = new Size(400f, 68),
                    Margin = new Padding(0, 15, 0, 0),
                    Text = CharacterStat.Damage.GetName().ToUpper()
                };
                // The same placeholder range as health: pips 1 to 30 with a minimum of 3.
                statDamage.SetValues(@from: 1, to: 30, min: 3, old: 3, @new: 3);
                statDamage.Change += (sender, e) => _model.ChangeDamageStat(e);
                statDamage.DataBinding.Add<CharacterStatsModel, int, int>(_model.CurrentStats,
                    e => e.Damage, e => e.OldValue);
                statDamage.DataBinding.Add<CharacterStatsModel, int, int>(_model.NewStats,
                    e => e.Damage, e => e.NewValue);
                statDamage.Hint = "Increases the damage of all melee weapons and arrows.";
                statDamage.ShowHint += (sender, e) => _hint.Text = e;

                var statMovement = new ChangePointsControl("stats/movementspeed")
                {
                    Size = new Size(400f, 68),
                    Margin = new Padding(0, 15, 0, 0),
                    Text = CharacterStat.MovementSpeed.GetName().ToUpper()
                };
                statMovement.SetValues(@from: 1, to: 30, min: 3, old: 3, @new: 3);
                statMovement.Change += (sender, e) => _model.ChangeMovementSpeedStat(e);
                statMovement.DataBinding.Add<CharacterStatsModel, int, int>(_model.CurrentStats,
                    e => e.MovementSpeed, e => e.OldValue);
                statMovement.DataBinding.Add<CharacterStatsModel, int, int>(_model.NewStats,
                    e => e.MovementSpeed, e => e.NewValue);
                statMovement.Hint = "Improves your movement speed.";
                statMovement.ShowHint += (sender, e) => _hint.Text = e;

                var statAttackSpeed = new ChangePointsControl("stats/attackspeed")
                {
                    Size = new Size(400f, 68),
                    Margin = new Padding(0, 15, 0, 0),
                    Text = CharacterStat.AttackSpeed.GetName().ToUpper()
                };
                statAttackSpeed.SetValues(@from: 1, to: 30, min: 3, old: 3, @new: 3);
                statAttackSpeed.Change += (sender, e) => _model.ChangeAttackSpeedStat(e);
                statAttackSpeed.DataBinding.Add<CharacterStatsModel, int, int>(_model.CurrentStats,
                    e => e.AttackSpeed, e => e.OldValue);
                statAttackSpeed.DataBinding.Add<CharacterStatsModel, int, int>(_model.NewStats,
                    e => e.AttackSpeed, e => e.NewValue);
                // The attack speed hint uses an embedded newline to put the melee and ranged
                // effects on separate lines.
                statAttackSpeed.Hint = "Melee: Improves your attack speed. \n" +
                                       "Ranged: Reduces your reload time.";
                statAttackSpeed.ShowHint += (sender, e) => _hint.Text = e;

                // Rows are listed in this order: health, damage, attack speed, movement speed.
                // That is not the order they were created in.
                _content.Children.Add(statHealth, statDamage, statAttackSpeed, statMovement);
            }

            private void Init_Skills()
            {
                // Each skill row builds its own points control and perk checkboxes from the shared
                // leveling model. Only the hint is set from here.
                var skillArmor = new RespecSkillControl(CharacterSkill.Armor, _model);
                skillArmor.Hint = "Lightens the weight and encumbrance penalties for each armor type.";
                skillArmor.ShowHint += (sender, e) => _hint.Text = e;

                var skillMelee = new RespecSkillControl(CharacterSkill.Melee, _model);
                skillMelee.Hint = "Improves your melee weapon handling.";
                skillMelee.ShowHint += (sender, e) => _hint.Text = e;

                var skillRanged = new RespecSkillControl(CharacterSkill.Ranged, _model);
                skillRanged.Hint = "Improves your bow and crossbow handling.";
                skillRanged.ShowHint += (sender, e) => _hint.Text = e;

                // Only armor, melee and ranged rows are built. They follow the four stat rows in
                // _content.
                _content.Children.Add(skillArmor, skillMelee, skillRanged);
            }

            private void Init_AvailablePoints()
            {
                // Vertical stack inside the side column that holds the caption, the point
                // summaries and the item button.
                var panel = new FlowLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    FlowDirection = FlowDirection.Top,
                    WidthTransform = DimensionTransform.Parent
                };
                var label = new Label
                {
                    Text = "AVAILABLE POINTS",
                    ForeColor = Color.White.Alpha(224),
                    Font = Gui1.Appearances.SongStd.Bold(18),
                    Size = new Size(0, 30),
                    Padding = new Padding(0, 0, 15, 0),
                    Margin = new Padding(0, 0, 0, 25),
                };
                // Every summary control gets the same leveling model. Their setters bind and
                // subscribe to its NewPoints and Changeset.
                var stat = new RespecAvailableStatAndSkillPointsControl
                {
                    Size = new Size(0, 100),
                    DataSource = _model
                };
                stat.ShowHint += (sender, e) => _hint.Text = e;

                // The -50 top margin pulls the respec row up over the lower part of the
                // 100-unit-high stat block above it.
                var respec = new RespecAvailableRespecPointsControl
                {
                    Size = new Size(0, 68),
                    Margin = new Padding(0,-50, 0, 0),
                    DataSource = _model
                };
                respec.ShowHint += (sender, e) => _hint.Text = e;

                var currency = new RespecAvailableCurrencyPointsControl()
                {
                    Size = new Size(0, 32),
                    Margin = new Padding(0, 36, 0, 0),
                    DataSource = _model
                };
                currency.ShowHint += (sender, e) => _hint.Text = e;

                var relics = new RelicAvailableCurrencyPointsControl()
                {
                    Size = new Size(0, 32),
                    Margin = new Padding(0, 36, 0, 0),
                    DataSource = _model
                };
                relics.ShowHint += (sender, e) => _hint.Text = e;

                // Spends a respec item straight away through the character model, not through the
                // pending changeset.
                var useMasterwort = new Button(Appearances.HudButton)
                {
                    Size = new Size(120, 35),
                    Text = "Use Masterwort",
                };
                // The item is spent through the CharactersModel right away, outside the pending
                // changeset, so Undo does not reverse it.
                useMasterwort.Click += sender => DataSource.ApplyRespecItem();
                useMasterwort.Dock = DockStyle.Bottom;
                useMasterwort.Visible = true;

                // The button sets and clears the shared hint itself, because it is a plain Button
                // without a ShowHint event.
                useMasterwort.MouseEnter += sender => _hint.Text =
                    "The number of Masterwort Roots you have available. \n" +
                    "Masterwort refund 5 random respec points.";
                useMasterwort.MouseLeave += sender => _hint.Text = "";
                
                // SpendButton has to be set before UpdateTotal, because UpdateTotal does nothing
                // while the button is null.
                relics.SpendButton = useMasterwort;
                relics.UpdateTotal();

                // The summary column lists the caption, the stat and skill points, the respec
                // points, the item count and the use button.
                panel.Children.Add(label, stat, respec, relics, useMasterwort);
                
                _side.Children.Add(panel);
            }

            #endregion

            #region Update

            /// <summary>
            /// Apply needs a valid changeset that also has changes. Undo only needs changes.
            /// </summary>
            private void UpdateActions()
            {
                // For example, a changeset with edits but an invalid balance enables Undo and
                // disables Apply.
                _actionApply.Enabled = _model.Valid && _model.HasChanges;
                _actionReset.Enabled = _model.HasChanges;
            }

            #endregion

            #region Event handling

            private void ApplyClick(Control sender)
            {
                // The button state is checked again, since Enabled may lag behind the model.
                if (!_model.Valid || !_model.HasChanges) return;
                // Only the changeset goes to the server. The leveling model's state is reset
                // later, when LevelingChangesetApplied fires.
                DataSource.ApplyLevelingChangeset(_model.Changeset);
            }

            #endregion
        }

        /// <summary>
        /// One skill row: a points control on the left and the perk checkboxes that belong to that
        /// skill to its right.
        /// </summary>
        private class RespecSkillControl : FlowLayoutPanel
        {
            /// <summary>
            /// The skill this row edits. It chooses the icon, the bindings, the model method for
            /// point changes and which perks are listed.
            /// </summary>
            private CharacterSkill _skill;
            private CharacterLevelingModel _model;
            private ChangePointsControl _pointsControl;
            private FlowLayoutPanel _perksControl;

            /// <summary>
            /// The model must already be built, because both Init methods read its skill and perk
            /// collections during construction.
            /// </summary>
            public RespecSkillControl(CharacterSkill skill, CharacterLevelingModel model)
            {
                FlowDirection = FlowDirection.Left;
                WidthTransform = DimensionTransform.None;
                Size = new Size(400f, 68);
                Margin = new Padding(0, 15, 0, 0);

                _skill = skill;
                _model = model;

                Init_PointsControl();
                Init_PerksControl();
            }

            /// <summary>
            /// Text this row sends through ShowHint on mouse enter. An empty string is sent on
            /// leave.
            /// </summary>
            public string Hint { get; set; }
            
            public event EventHandler<string> ShowHint;

            protected override void OnMouseEnter()
            {
                base.OnMouseEnter();
                ShowHint?.Invoke(this, Hint);
            }
            protected override void OnMouseLeave()
            {
                base.OnMouseLeave();
                ShowHint?.Invoke(this, "");
            }

            /// <summary>
            /// An unknown skill leaves the icon path empty.
            /// </summary>
            private void Init_PointsControl()
            {
                // Maps each skill to its icon folder. The path is later prefixed with
                // "mod/ui/icons/character/" inside ChangePointsControl.
                var iconPath = "";
                switch (_skill)
                {
                    case CharacterSkill.Armor:
                        iconPath = "skills/armor";
                        break;
                    case CharacterSkill.Cavalry:
                        iconPath = "skills/cavalry";
                        break;
                    case CharacterSkill.Melee:
                        iconPath = "skills/melee";
                        break;
                    case CharacterSkill.Ranged:
                        iconPath = "skills/ranged";
                        break;
                }

                // Skill points controls are 200 wide, half the stat rows, to leave room for the
                // perk checkboxes.
                _pointsControl = new ChangePointsControl(iconPath);
                _pointsControl.Size = new Size(200f, 68);
                _pointsControl.Text = _skill.GetName().ToUpper();
                // Skills range from 1 to 5. Like the stats, these starting values are replaced by
                // the bindings.
                _pointsControl.SetValues(from: 1, to: 5, min: 1, old: 1, @new: 1);
                // Point changes go through PointsControlChange, which picks the model method for
                // this row's skill.
                _pointsControl.Change += PointsControlChange;
                // Current and new skill values are bound to OldValue and NewValue for the matching
                // skill. An unlisted skill gets no bindings and keeps the starting values.
                switch (_skill)
                {
                    case CharacterSkill.Armor:
                        _pointsControl.DataBinding.Add<CharacterSkillsModel, int, int>(_model.CurrentSkills,
                            e => e.Armor, e => e.OldValue);
                        _pointsControl.DataBinding.Add<CharacterSkillsModel, int, int>(_model.NewSkills,
                            e => e.Armor, e => e.NewValue);
                        break;
                    case CharacterSkill.Cavalry:
                        _pointsControl.DataBinding.Add<CharacterSkillsModel, int, int>(_model.CurrentSkills,
                            e => e.Cavalry, e => e.OldValue);
                        _pointsControl.DataBinding.Add<CharacterSkillsModel, int, int>(_model.NewSkills,
                            e => e.Cavalry, e => e.NewValue);
                        break;
                    case CharacterSkill.Melee:
                        _pointsControl.DataBinding.Add<CharacterSkillsModel, int, int>(_model.CurrentSkills,
                            e => e.Melee, e => e.OldValue);
                        _pointsControl.DataBinding.Add<CharacterSkillsModel, int, int>(_model.NewSkills,
                            e => e.Melee, e => e.NewValue);
                        break;
                    case CharacterSkill.Ranged:
                        _pointsControl.DataBinding.Add<CharacterSkillsModel, int, int>(_model.CurrentSkills,
                            e => e.Ranged, e => e.OldValue);
                        _pointsControl.DataBinding.Add<CharacterSkillsModel, int, int>(_model.NewSkills,
                            e => e.Ranged, e => e.NewValue);
                        break;
                }

                Children.Add(_pointsControl);
            }

            private void Init_PerksControl()
            {
                // Perk area, 200 by 100, flowing left. AfterFill sets its width from the space
                // left after the points control.
                _perksControl = new FlowLayoutPanel();
                _perksControl.Size = new Size(200f, 100f);
                _perksControl.FlowDirection = FlowDirection.Left;
                _perksControl.WidthTransform = DimensionTransform.AfterFill;
                // Only perks whose master data names this skill are listed. ToList takes a
                // snapshot, so the set of checkboxes is fixed when the row is built.
                foreach (var perk in _model.NewPerks.Where(e => e.MasterData.Skill == _skill).ToList())
                {
                    // Each caption is tier, name and cost. For example, a tier 2 perk with cost 3
                    // reads "2: <name> 3p". Red text marks a perk whose skill tier requirement is
                    // not met.
                    var perkControl = new CheckBox(Gui1.Appearances.CheckBox)
                    {
                        Size = new Size(100, 25),
                        Text = $"{perk.MasterData.Tier}: {perk.MasterData.Name} {perk.MasterData.Cost}p",
                        Checked = perk.Bought,
                        ForeColor = perk.MeetsSkillTierRequirement ? Color.White : Color.Red,
                        Tag = perk
                    };
                    // User toggles go to the leveling model as a buy or sell of this perk's type.
                    perkControl.CheckedChanged += PerkControlCheckedChanged;
                    // Bought is bound back to Checked, so when the model changes ownership, for
                    // example after Undo, the box follows.
                    perkControl.DataBinding.Add<CharacterLevelingPerkModel, bool, bool>(
                        perk,
                        e => e.Bought,
                        e => e.Checked);
                    // The colour binding keeps updating as skill points change: white when the
                    // tier requirement is met, red when it is not.
                    perkControl.DataBinding.Add<CharacterLevelingPerkModel, bool, Color>(
                        perk,
                        e => e.MeetsSkillTierRequirement,
                        e => e.ForeColor, source =>
                            (bool) source ? Color.White : Color.Red);
                    _perksControl.Children.Add(perkControl);
                }

                Children.Add(_perksControl);
            }

            /// <summary>
            /// The delta from the points control (+1 or -1) goes to the model method for this row's
            /// skill. An unlisted skill ignores it.
            /// </summary>
            private void PointsControlChange(object sender, int e)
            {
                switch (_skill)
                {
                    case CharacterSkill.Armor:
                        _model.ChangeArmorSkill(e);
                        break;
                    case CharacterSkill.Cavalry:
                        _model.ChangeCavalrySkill(e);
                        break;
                    case CharacterSkill.Melee:
                        _model.ChangeMeleeSkill(e);
                        break;
                    case CharacterSkill.Ranged:
                        _model.ChangeRangedSkill(e);
                        break;
                }
            }

            /// <summary>
            /// Tag holds the perk model set when the checkbox was built. Checking buys the perk and
            /// unchecking sells it.
            /// </summary>
            private void PerkControlCheckedChanged(Control sender)
            {
                // Sender is the CheckBox raised by CheckedChanged, and its Tag holds the perk
                // model set when the box was built.
                var checkbox = (CheckBox) sender;
                var perk = (CharacterLevelingPerkModel) sender.Tag;
                if (checkbox.Checked)
                {
                    _model.BuyPerk(perk.MasterData.Type);
                }
                else
                {
                    _model.SellPerk(perk.MasterData.Type);
                }
            }
        }

        /// <summary>
        /// Summary of remaining stat and skill points from the leveling model's NewPoints. It also
        /// shows the pending stat-to-skill or skill-to-stat conversion and its cost.
        /// </summary>
        private class RespecAvailableStatAndSkillPointsControl : Panel
        {
            #region Properties

            /// <summary>
            /// Backing field for DataSource. OnDataSourceChanged moves the bindings and the
            /// conversion handler between models.
            /// </summary>
            private CharacterLevelingModel _dataSource;

            public CharacterLevelingModel DataSource
            {
                get => _dataSource;
                set
                {
                    if (Equals(_dataSource, value))
                        return;

                    var before = _dataSource;
                    _dataSource = value;
                    OnDataSourceChanged(before);
                }
            }

            #endregion

            /// <summary>
            /// Large numbers showing the remaining points. Their text and colour come from bindings
            /// to NewPoints.
            /// </summary>
            private Label _statPoints;
            private Label _skillPoints;

            /// <summary>
            /// Captions beside the numbers. UpdateConversion rewrites them to show a pending
            /// conversion.
            /// </summary>
            private Label _statLabel;
            private Label _skillLabel;

            private Button _statConvert;
            private Button _skillConvert;

            /// <summary>
            /// Signed currency label with the conversion cost. HideZeroValue hides it when no
            /// conversion is pending.
            /// </summary>
            private CurrencyLabel _conversionCost;

            public RespecAvailableStatAndSkillPointsControl()
            {
                Init();
            }

            #region Event handling

            /// <summary>
            /// Raised with the explanation on mouse enter and with an empty string on mouse leave.
            /// </summary>
            public event EventHandler<string> ShowHint;

            /// <inheritdoc />
            protected override void OnMouseEnter()
            {
                base.OnMouseEnter();
                ShowHint?.Invoke(this,
                    "You can increase stat points by using your respec points to reduce " +
                    "other stats. You gain respec points by leveling up.");
            }

            /// <inheritdoc />
            protected override void OnMouseLeave()
            {
                base.OnMouseLeave();
                ShowHint?.Invoke(this, "");
            }

            #endregion

            #region Init

            private void Init()
            {
                // The summary block is 200 by 200. Stat points dock to the top, skill points to
                // the bottom, and the cost fills the middle.
                Size = new Size(200f, 200f);
                Init_StatPoints();
                Init_SkillPoints();
                Init_Cost();
            }

            private void Init_StatPoints()
            {
                _statLabel = new Label
                {
                    Font = Gui1.Appearances.SongStd.Regular(18),
                    ForeColor = new Color(189, 189, 190),
                    Text = "STAT POINTS: ",
                    TextAlign = Alignment.BottomLeft,
                    Padding = new Padding(0, 0, 0, 7f),
                    Dock = DockStyle.Fill
                };
                _statPoints = new Label
                {
                    Font = Gui1.Appearances.SongStd.Bold(35),
                    ForeColor = Color.White.Alpha(224),
                    TextAlign = Alignment.BottomRight,
                    Padding = new Padding(0, 0, 0, -2),
                    Size = new Size(50f, 0f),
                    Dock = DockStyle.Right
                };
                // Bindings are declared without a source here. OnDataSourceChanged adds the
                // model's NewPoints as their source.
                _statPoints.DataBinding.Add<CharacterPointsModel, int, string>(e => e.Stat, e => e.Text);
                // A negative balance, that is more points spent than available, shows in red.
                _statPoints.DataBinding.Add<CharacterPointsModel, int, Color>(e => e.Stat, e => e.ForeColor,
                    source => (int) source >= 0 ? Color.White.Alpha(224) : Colors.Red.Alpha(224));
                _statConvert = new Button(Appearances.ButtonDown)
                {
                    Size = new Size(32, 32f),
                    Margin = new Padding(8, 0, 0, 0),
                    Dock = DockStyle.Right
                };
                // Each click asks the model to convert one stat point to a skill point. With no
                // model it does nothing.
                _statConvert.Click += sender => DataSource?.ConvertStatToSkill(1);
                var panel = new Panel()
                {
                    Size = new Size(200f, 32),
                    Dock = DockStyle.Top
                };
                // The number is added before the caption so it takes its 50-unit right-docked slot
                // and the caption fills what remains.
                panel.Children.Add(_statPoints, _statLabel);
                
                Children.Add(panel);
            }

            private void Init_SkillPoints()
            {
                _skillLabel = new Label
                {
                    Font = Gui1.Appearances.SongStd.Regular(18),
                    ForeColor = new Color(189, 189, 190),
                    Text = "SKILL",
                    TextAlign = Alignment.BottomLeft,
                    Padding = new Padding(0, 0, 0, 7f),
                    Dock = DockStyle.Fill
                };
                _skillPoints = new Label
                {
                    Font = Gui1.Appearances.SongStd.Bold(35),
                    ForeColor = Color.White.Alpha(224),
                    TextAlign = Alignment.BottomRight,
                    Padding = new Padding(0, 0, 0, -2),
                    Size = new Size(50f, 0f),
                    Dock = DockStyle.Right
                };
                // The skill number uses the same text and red-for-negative colour bindings as the
                // stat number, but on the Skill field.
                _skillPoints.DataBinding.Add<CharacterPointsModel, int, string>(e => e.Skill, e => e.Text);
                _skillPoints.DataBinding.Add<CharacterPointsModel, int, Color>(e => e.Skill, e => e.ForeColor,
                    source => (int) source >= 0 ? Color.White.Alpha(224) : Colors.Red.Alpha(224));

                _skillConvert = new Button(Appearances.ButtonUp)
                {
                    Size = new Size(32, 32f),
                    Margin = new Padding(8, 0, 0, 0),
                    Dock = DockStyle.Right
                };
                // Each click asks the model to convert one skill point back to a stat point. With
                // no model it does nothing.
                _skillConvert.Click += sender => DataSource?.ConvertSkillToStat(1);
                var panel = new Panel()
                {
                    Size = new Size(200f, 32),
                    Dock = DockStyle.Bottom
                };

                Children.Add(panel);
            }

            private void Init_Cost()
            {
                var panel = new Panel()
                {
                    Size = new Size(100f, 100f),
                    Dock = DockStyle.Fill
                };
                // The cost sits 40 units down in a panel that fills the middle of the block.
                // SignedIcon shows the sign with the currency icon.
                _conversionCost = new CurrencyLabel()
                {
                    Font = Gui1.Appearances.SongStd.Bold(18),
                    ForeColor = Color.White.Alpha(224),
                    Padding = new Padding(0, 0, 0, 2),
                    Size = new Size(100f, 20f),
                    Position = new Point(0f, 40f),
                    Anchor = AnchorStyle.MiddleCenter,
                    HideZeroValue = true,
                    SignedIcon = true
                };
                panel.Children.Add(_conversionCost);
                
                Children.Add(panel);
            }

            #endregion

            #region DataSource

            private void OnDataSourceChanged(CharacterLevelingModel before)
            {
                if (before != null)
                {
                    // Both number labels stop reading the old model's NewPoints before the new one
                    // is added.
                    _statPoints.DataBinding.Remove(before.NewPoints);
                    _skillPoints.DataBinding.Remove(before.NewPoints);

                    DataSource.Changeset.Points.PropertyChanged -= LevelingPointsPropertyChanged;
                }

                if (DataSource == null) return;

                // The new NewPoints becomes the binding source, so both numbers and their colours
                // update from it.
                _statPoints.DataBinding.Add(DataSource.NewPoints);
                _skillPoints.DataBinding.Add(DataSource.NewPoints);

                // Conversion changes live on the changeset, not on NewPoints, so a separate
                // handler refreshes the captions and cost.
                DataSource.Changeset.Points.PropertyChanged += LevelingPointsPropertyChanged;

                // Sets captions and cost from the changeset right away, in case a conversion is
                // already pending.
                UpdateConversion();
            }

            private void LevelingPointsPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    // Only the two conversion fields matter here. Other changeset point fields are
                    // ignored.
                    case nameof(DataSource.Changeset.Points.StatToSkill):
                    case nameof(DataSource.Changeset.Points.SkillToStat):
                        UpdateConversion();
                        break;
                }
            }

            #endregion

            #region Update

            /// <summary>
            /// Stat-to-skill is checked first, so it wins if both values are positive. For example,
            /// StatToSkill 2 gives a cost of -2, "STAT POINTS:  -2" and "SKILL +2".
            /// </summary>
            private void UpdateConversion()
            {
                // For example, SkillToStat 3 with StatToSkill 0 gives a cost of -3, "STAT POINTS:
                // +3" and "SKILL -3". With both at 0 the captions return to their plain text and
                // the cost is hidden.
                if (DataSource.Changeset.Points.StatToSkill > 0)
                {
                    _conversionCost.Value = -DataSource.Changeset.Points.StatToSkill;
                    _statLabel.Text = $"STAT POINTS:  -{DataSource.Changeset.Points.StatToSkill}";
                    _skillLabel.Text = $"SKILL +{DataSource.Changeset.Points.StatToSkill}";
                }
                else if (DataSource.Changeset.Points.SkillToStat > 0)
                {
                    _conversionCost.Value = -DataSource.Changeset.Points.SkillToStat;
                    _statLabel.Text = $"STAT POINTS:  +{DataSource.Changeset.Points.SkillToStat}";
                    _skillLabel.Text = $"SKILL -{DataSource.Changeset.Points.SkillToStat}";
                }
                else
                {
                    _conversionCost.Value = 0;
                    _statLabel.Text = $"STAT POINTS: ";
                    _skillLabel.Text = $"SKILL";
                }
            }

            #endregion
        }

        /// <summary>
        /// Respec points summary with plus and minus buttons to buy or sell respec points. The
        /// signed cost of the pending purchase is shown below it.
        /// </summary>
        private class RespecAvailableRespecPointsControl : Panel
        {
            #region Properties

            /// <summary>
            /// Backing field for DataSource. OnDataSourceChanged moves three bindings and two
            /// handlers between models.
            /// </summary>
            private CharacterLevelingModel _dataSource;

            public CharacterLevelingModel DataSource
            {
                get => _dataSource;
                set
                {
                    if (Equals(_dataSource, value))
                        return;

                    var before = _dataSource;
                    _dataSource = value;
                    OnDataSourceChanged(before);
                }
            }

            #endregion

            /// <summary>
            /// Large number bound to NewPoints.Respec. It turns red below 0.
            /// </summary>
            private Label _points;

            private Label _label;

            private Button _increase;
            private Button _decrease;

            /// <summary>
            /// Cost label bound to the changeset's Respec count with the sign flipped.
            /// </summary>
            private CurrencyLabel _cost;

            public RespecAvailableRespecPointsControl()
            {
                Init();
            }

            #region Event handling

            /// <summary>
            /// Raised with the respec explanation on enter and an empty string on leave.
            /// </summary>
            public event EventHandler<string> ShowHint;

            protected override void OnMouseEnter()
            {
                base.OnMouseEnter();
                ShowHint?.Invoke(this,
                    "Respec points are required if you want to remove assigned points from " +
                    "a stat. They can be aquired by leveling up.");
            }

            protected override void OnMouseLeave()
            {
                base.OnMouseLeave();
                ShowHint?.Invoke(this, "");
            }

            #endregion

            #region Init

            private void Init()
            {
                // Points are built before the cost, so the cost label docked Fill is added after
                // the top row.
                Size = new Size(200f, 200f);
                Init_Points();
                Init_Cost();
            }

            private void Init_Points()
            {
                _label = new Label
                {
                    Font = Gui1.Appearances.SongStd.Regular(18),
                    ForeColor = new Color(189, 189, 190),
                    Text = "RESPEC POINTS: ",
                    TextAlign = Alignment.BottomLeft,
                    Padding = new Padding(0, 0, 0, 7f),
                    Dock = DockStyle.Fill
                };
                // 0 shows the plain caption, 3 shows "RESPEC POINTS: +3", and -2 shows "RESPEC
                // -2".
                _label.DataBinding.Add<CharacterLevelingChangesetPointsModel, int, string>(
                    e => e.Respec, e => e.Text, value =>
                    {
                        // The bound value arrives as object and is cast to int, as the other
                        // converters in this file do.
                        var number = (int) value;
                        if (number == 0)
                            return $"RESPEC POINTS: ";
                        if (number > 0)
                            return $"RESPEC POINTS: +{number}";
                        return $"RESPEC {number}";
                    });
                _points = new Label
                {
                    Font = Gui1.Appearances.SongStd.Bold(35),
                    ForeColor = Color.White.Alpha(224),
                    TextAlign = Alignment.BottomRight,
                    Padding = new Padding(0, 0, 0, -2),
                    Size = new Size(50f, 0f),
                    Dock = DockStyle.Right
                };
                // The number shows the remaining balance after pending edits, since it reads
                // NewPoints, not CurrentPoints.
                _points.DataBinding.Add<CharacterPointsModel, int, string>(e => e.Respec, e => e.Text);
                _points.DataBinding.Add<CharacterPointsModel, int, Color>(e => e.Respec, e => e.ForeColor,
                    source => (int) source >= 0 ? Color.White.Alpha(224) : Colors.Red.Alpha(224));
                _increase = new Button(Appearances.ButtonPlus)
                {
                    Size = new Size(32, 32f),
                    Dock = DockStyle.Top
                };
                // Each plus click asks the model to buy one respec point. With no model it does
                // nothing.
                _increase.Click += sender => DataSource?.BuyRespec(1);
                _decrease = new Button(Appearances.ButtonMinus)
                {
                    Size = new Size(32, 32f),
                    Dock = DockStyle.Top
                };
                // Each minus click asks the model to sell one respec point.
                // UpdateDecreaseVisibility hides the minus when there is nothing to sell back.
                _decrease.Click += sender => DataSource?.SellRespec(1);
                var panel = new Panel()
                {
                    Size = new Size(200f, 32),
                    Dock = DockStyle.Top
                };
                panel.Children.Add(_points, _label);
                var buttons = new Panel
                {
                    Size = new Size(32, 200f),
                    Margin = new Padding(8, 0, 0, 0),
                    Dock = DockStyle.Right
                };
                buttons.Children.Add(_increase, _decrease);
                
                Children.Add(panel);
            }

            private void Init_Cost()
            {
                // Signed and zero-hiding, so no cost text appears while no respec points are
                // pending.
                _cost = new CurrencyLabel()
                {
                    Font = Gui1.Appearances.SongStd.Bold(18),
                    ForeColor = Color.White.Alpha(224),
                    Size = new Size(0f, 20f),
                    Dock = DockStyle.Fill,
                    HideZeroValue = true,
                    SignedIcon = true,
                    Padding = new Padding(0, 0, 0, 2)
                };
                // The sign is flipped so bought respec points show as a cost. Respec 2 shows -2.
                _cost.DataBinding.Add<CharacterLevelingChangesetPointsModel, int, int>(
                    e => e.Respec, e => e.Value, source => -(int) source);
                
                Children.Add(_cost);
            }

            #endregion

            #region DataSource

            private void OnDataSourceChanged(CharacterLevelingModel before)
            {
                if (before != null)
                {
                    // All three bindings and both handlers leave the old model before the new one
                    // is attached.
                    _points.DataBinding.Remove(before.NewPoints);
                    _label.DataBinding.Remove(before.Changeset.Points);
                    _cost.DataBinding.Remove(before.Changeset.Points);
                    before.NewPoints.PropertyChanged -= DataSourceNewPointsPropertyChanged;
                    before.Changeset.Points.PropertyChanged -= DataSourceChangesetPointsPropertyChanged;
                }

                if (DataSource == null) return;

                // The number binds to NewPoints, while the caption and cost bind to the
                // changeset's points.
                _points.DataBinding.Add(DataSource.NewPoints);
                _label.DataBinding.Add(DataSource.Changeset.Points);
                _cost.DataBinding.Add(DataSource.Changeset.Points);
                DataSource.NewPoints.PropertyChanged += DataSourceNewPointsPropertyChanged;
                DataSource.Changeset.Points.PropertyChanged += DataSourceChangesetPointsPropertyChanged;

                // Shows or hides the minus button from the new model's values right away.
                UpdateDecreaseVisibility();
            }

            private void DataSourceNewPointsPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    // Respec on NewPoints changes whenever the remaining balance changes.
                    case nameof(DataSource.NewPoints.Respec):
                        UpdateDecreaseVisibility();
                        break;
                }
            }

            private void DataSourceChangesetPointsPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    // nameof gives only the last name, "Respec", which is also the name of the
                    // changeset's field, so this case matches changeset Respec changes.
                    case nameof(DataSource.NewPoints.Respec):
                        UpdateDecreaseVisibility();
                        break;
                }
            }

            #endregion

            #region Update

            /// <summary>
            /// Minus is shown while respec points remain or a respec change is pending, so a
            /// purchase can still be undone.
            /// </summary>
            private void UpdateDecreaseVisibility()
            {
                // For example, NewPoints.Respec 0 with changeset Respec 2 shows minus, and both at
                // 0 hide it.
                _decrease.Visible = DataSource.NewPoints.Respec > 0 || DataSource.Changeset.Points.Respec != 0;
            }

            #endregion
        }

        /// <summary>
        /// Shows how many respec items the player holds and controls the visibility of the use
        /// button that RespecControl assigns to SpendButton.
        /// </summary>
        private class RelicAvailableCurrencyPointsControl : Panel
        {
            #region Properties

            private CharacterLevelingModel _dataSource;

            public CharacterLevelingModel DataSource
            {
                get => _dataSource;
                set
                {
                    if (Equals(_dataSource, value))
                        return;

                    var before = _dataSource;
                    _dataSource = value;
                    OnDataSourceChanged(before);
                }
            }

            #endregion

            private Label _label;

            private Label _points;
            /// <summary>
            /// Public field that RespecControl sets before calling UpdateTotal. While it is null,
            /// UpdateTotal changes nothing.
            /// </summary>
            public Button SpendButton;

            private CurrencyLabel _total;

            public RelicAvailableCurrencyPointsControl()
            {
                Init();
            }

            #region Event handling

            /// <summary>
            /// Raised with the item explanation on enter and an empty string on leave.
            /// </summary>
            public event EventHandler<string> ShowHint;
            public event VoidEventHandler ButtonClicked;

            protected override void OnMouseEnter()
            {
                base.OnMouseEnter();
                ShowHint?.Invoke(this,
                    "The number of Masterwort Roots you have available. \n" +
                    "Masterwort refunds 5 random respec points.");
            }

            protected override void OnMouseLeave()
            {
                base.OnMouseLeave();
                ShowHint?.Invoke(this, "");

            }

            #endregion

            #region Init

            private void Init()
            {
                // Fixed 250 by 100 area. The caption fills it, and the 50-unit count label is
                // docked right.
                Size = new Size(250, 100f);
                _label = new Label
                {
                    Font = Gui1.Appearances.SongStd.Regular(18),
                    ForeColor = new Color(189, 189, 190),
                    Text = "MASTERWORT: ",
                    TextAlign = Alignment.BottomLeft,
                    Padding = new Padding(0, 0, 0, 7f),
                    Dock = DockStyle.Fill
                };
                // The count is aligned top right, unlike the bottom-aligned numbers of the other
                // summary controls.
                _points = new Label
                {
                    Font = Gui1.Appearances.SongStd.Bold(35),
                    ForeColor = Color.White.Alpha(224),
                    TextAlign = Alignment.TopRight,
                    Padding = new Padding(0, 0, 0, -2),
                    Size = new Size(50f, 0f),
                    Dock = DockStyle.Right
                };
                Children.Add(_label, _points);
            }

            #endregion

            #region DataSource

            private void OnDataSourceChanged(CharacterLevelingModel before)
            {
                if (before != null)
                {
                    // The old NewPoints is removed as binding source for the count label.
                    _points.DataBinding.Remove(before.NewPoints);
                    DataSource.NewPoints.PropertyChanged -=
                        NewPointsPropertyChanged;
                }

                if (DataSource == null) return;

                // The new NewPoints becomes the count's binding source, and RespecItems changes
                // then refresh the total.
                _points.DataBinding.Add(DataSource.NewPoints);
                DataSource.NewPoints.PropertyChanged += NewPointsPropertyChanged;

                // Runs on every model swap. It has no effect until SpendButton is assigned.
                UpdateTotal();
            }

            private void NewPointsPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    // Only RespecItems changes refresh the count and the button.
                    case nameof(DataSource.NewPoints.RespecItems):
                        UpdateTotal();
                        break;
                }
            }

            #endregion

            #region Update


            /// <summary>
            /// Does nothing until SpendButton is assigned. The use button shows only while the
            /// player holds at least one item.
            /// </summary>
            public void UpdateTotal()
            {
                if (SpendButton != null)
                {
                    // For example, RespecItems 0 hides the use button and shows "0". Any positive
                    // count shows the button with that number.
                    SpendButton.Visible = DataSource.NewPoints.RespecItems > 0;
                    var number = DataSource.NewPoints.RespecItems;
                    _points.Text = number.ToString();
                }
            }

            #endregion
        }

        /// <summary>
        /// Pending currency balance with a currency icon, plus a signed total of the change from
        /// the current currency.
        /// </summary>
        private class RespecAvailableCurrencyPointsControl : Panel
        {
            #region Properties

            /// <summary>
            /// Backing field for DataSource. OnDataSourceChanged moves the number binding and the
            /// Currency handler.
            /// </summary>
            private CharacterLevelingModel _dataSource;

            public CharacterLevelingModel DataSource
            {
                get => _dataSource;
                set
                {
                    if (Equals(_dataSource, value))
                        return;

                    var before = _dataSource;
                    _dataSource = value;
                    OnDataSourceChanged(before);
                }
            }

            #endregion

            private Label _points;

            private CurrencyLabel _total;
            
            public RespecAvailableCurrencyPointsControl()
            {
                Init();
            }

            #region Event handling

            /// <summary>
            /// Raised with the currency explanation on enter and an empty string on leave.
            /// </summary>
            public event EventHandler<string> ShowHint;

            protected override void OnMouseEnter()
            {
                base.OnMouseEnter();
                ShowHint?.Invoke(this, "Your available money minus any expenses.");
            }

            protected override void OnMouseLeave()
            {
                base.OnMouseLeave();
                ShowHint?.Invoke(this, "");
            }

            #endregion

            #region Init

            private void Init()
            {
                // A single 32-unit-high row with the number and the icon docked right.
                Size = new Size(200f, 32f);
                _points = new Label
                {
                    Font = Gui1.Appearances.SongStd.Bold(35),
                    ForeColor = Color.White.Alpha(224),
                    TextAlign = Alignment.BottomRight,
                    Padding = new Padding(0, 0, 0, -2),
                    Size = new Size(100f, 0f),
                    Dock = DockStyle.Right
                };
                // The number reads NewPoints.Currency, the balance after pending expenses. It
                // turns red when negative.
                _points.DataBinding.Add<CharacterPointsModel, int, string>(e => e.Currency, e => e.Text);
                _points.DataBinding.Add<CharacterPointsModel, int, Color>(e => e.Currency, e => e.ForeColor,
                    source => (int) source >= 0 ? Color.White.Alpha(224) : Colors.Red.Alpha(224));
                // Label used only as an icon. Its style's skin draws the currency image.
                var image = new Label
                {
                    Size = new Size(32f, 32),
                    Margin = new Padding(8, 0, 0, 0),
                    ControlStyle = new Style
                    {
                        Skin = Skin.CreateSimple("/mod/ui/icons/general/currency")
                    },
                    Dock = DockStyle.Right
                };
                // Signed, zero-hiding label that UpdateTotal fills with the difference between new
                // and current currency.
                _total = new CurrencyLabel
                {
                    Font = Gui1.Appearances.SongStd.Regular(18),
                    ForeColor = new Color(189, 189, 190),
                    Size = new Size(0f, 20f),
                    Dock = DockStyle.Fill,
                    HideZeroValue = true,
                    SignedIcon = true,
                };
                Children.Add(image, _points);
            }

            #endregion

            #region DataSource

            private void OnDataSourceChanged(CharacterLevelingModel before)
            {
                if (before != null)
                {
                    // The old NewPoints is removed as binding source for the currency number.
                    _points.DataBinding.Remove(before.NewPoints);
                    DataSource.NewPoints.PropertyChanged -=
                        NewPointsPropertyChanged;
                }

                if (DataSource == null) return;

                // NewPoints becomes the source of the currency number, and Currency changes then
                // recompute the total.
                _points.DataBinding.Add(DataSource.NewPoints);
                DataSource.NewPoints.PropertyChanged += NewPointsPropertyChanged;

                UpdateTotal();
            }

            private void NewPointsPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    // Only Currency changes trigger the recalculation.
                    case nameof(DataSource.NewPoints.Currency):
                        UpdateTotal();
                        break;
                }
            }

            #endregion

            #region Update

            /// <summary>
            /// The difference between pending and current currency. For example, current 100 and
            /// new 85 gives -15.
            /// </summary>
            private void UpdateTotal()
            {
                // A difference of 0 is hidden by HideZeroValue, so nothing shows while no currency
                // is being spent.
                var number = DataSource.NewPoints.Currency - DataSource.CurrentPoints.Currency;
                _total.Value = number;
            }

            #endregion
        }

        /// <summary>
        /// Read-only display of the four character stats on the sheet. Each value label is bound to
        /// a field of the model's Stats.
        /// </summary>
        private class CurrentStatPointsControl : CurrentPointsControlBase
        {
            /// <summary>
            /// Used by AddControls to build each label's Tag, such as "stats/health", which
            /// PointsSizeChanged turns into an icon path.
            /// </summary>
            protected override string IconsSubFolder => "stats";

            /// <summary>
            /// Called from the base constructor. Each AddControls call adds one row and returns its
            /// value label for the binding below it.
            /// </summary>
            protected override void Init()
            {
                var health = AddControls(CharacterStat.Health.GetName(), "health");
                // The binding is declared without a source. AddDataSource later adds the model's
                // Stats object to every label in Points.
                health.DataBinding.Add<CharactersModel.StatsModel, int, string>(e => e.Health, e => e.Text);

                var damage = AddControls(CharacterStat.Damage.GetName(), "damage");
                damage.DataBinding.Add<CharactersModel.StatsModel, int, string>(e => e.Damage, e => e.Text);

                var attackSpeed = AddControls(CharacterStat.AttackSpeed.GetName(), "attackspeed");
                attackSpeed.DataBinding.Add<CharactersModel.StatsModel, int, string>(e => e.AttackSpeed,
                    e => e.Text);

                var movementSpeed = AddControls(CharacterStat.MovementSpeed.GetName(), "movementspeed");
                movementSpeed.DataBinding.Add<CharactersModel.StatsModel, int, string>(e => e.MovementSpeed,
                    e => e.Text);
            }

            protected override void RemoveDataSource(CharactersModel dataSource)
            {
                // Every label in Points drops the old Stats object as binding source.
                Points.ForEach(e => e.DataBinding.Remove(dataSource.Stats));
            }

            protected override void AddDataSource(CharactersModel dataSource)
            {
                // Every label in Points gets the new Stats object as binding source. The bindings
                // declared in Init then pick their own fields.
                Points.ForEach(e => e.DataBinding.Add(dataSource.Stats));
            }
        }

        /// <summary>
        /// Read-only display of the four skills, built the same way as the stat display but bound
        /// to the model's Skills.
        /// </summary>
        private class CurrentSkillPointsControl : CurrentPointsControlBase
        {
            protected override string IconsSubFolder => "skills";

            /// <summary>
            /// Adds armor, melee, ranged and cavalry rows in that order. Each Tag takes the form
            /// "skills/&lt;name&gt;".
            /// </summary>
            protected override void Init()
            {
                var armor = AddControls(CharacterSkill.Armor.GetName(), "armor");
                armor.DataBinding.Add<CharactersModel.SkillsModel, int, string>(e => e.Armor, e => e.Text);

                var melee = AddControls(CharacterSkill.Melee.GetName(), "melee");
                melee.DataBinding.Add<CharactersModel.SkillsModel, int, string>(e => e.Melee, e => e.Text);

                var ranged = AddControls(CharacterSkill.Ranged.GetName(), "ranged");
                ranged.DataBinding.Add<CharactersModel.SkillsModel, int, string>(e => e.Ranged, e => e.Text);

                var cavalry = AddControls(CharacterSkill.Cavalry.GetName(), "cavalry");
                cavalry.DataBinding.Add<CharactersModel.SkillsModel, int, string>(e => e.Cavalry, e => e.Text);
            }

            protected override void RemoveDataSource(CharactersModel dataSource)
            {
                // Same pattern as the stats version, using Skills as the binding source.
                Points.ForEach(e => e.DataBinding.Remove(dataSource.Skills));
            }

            protected override void AddDataSource(CharactersModel dataSource)
            {
                Points.ForEach(e => e.DataBinding.Add(dataSource.Skills));
            }
        }

        /// <summary>
        /// Shared base for the read-only stat and skill displays. It builds one row per value
        /// through AddControls and moves the binding source between models.
        /// </summary>
        private abstract class CurrentPointsControlBase : FlowLayoutPanel
        {
            #region Properties

            /// <summary>
            /// Backing field for DataSource. The setter calls OnDataSourceChanged with the previous
            /// value.
            /// </summary>
            private CharactersModel _dataSource;

            public CharactersModel DataSource
            {
                get => _dataSource;
                set
                {
                    if (Equals(_dataSource, value))
                        return;

                    var before = _dataSource;
                    _dataSource = value;
                    OnDataSourceChanged(before);
                }
            }

            #endregion
            
            /// <summary>
            /// Value labels in the order they were added. RemoveDataSource and AddDataSource walk
            /// this list.
            /// </summary>
            protected List<Label> Points { get; } = new List<Label>();

            public CurrentPointsControlBase()
            {
                FlowDirection = FlowDirection.TopToBottom;
                WidthTransform = DimensionTransform.Fill;
                HeightTransform = DimensionTransform.Parent;
                
                // The constructor sets a 100 by 68 starting size before the rows are added.
                Size = new Size(100, 68);

                // This is a virtual call from the base constructor into the subclass, so it runs
                // before the subclass constructor body. It works here because the overrides use
                // only IconsSubFolder, which returns a constant.
                Init();
            }
            /// <summary>
            /// Subclasses add their rows here with AddControls and declare one binding per row.
            /// </summary>
            protected abstract void Init();

            #region Abstract

            /// <summary>
            /// Icon folder name joined into each row's Tag, such as "stats" or "skills".
            /// </summary>
            protected abstract string IconsSubFolder { get; }
            protected abstract void RemoveDataSource(CharactersModel dataSource);
            protected abstract void AddDataSource(CharactersModel dataSource);

            #endregion

            #region DataSource

            /// <summary>
            /// Bindings are moved from the old model to the new one. Subclasses choose which
            /// sub-model (stats or skills) is bound.
            /// </summary>
            protected virtual void OnDataSourceChanged(CharactersModel before)
            {
                // The old model is unbound before the new one is bound. A null value on either
                // side skips that step.
                if (before != null)
                {
                    RemoveDataSource(before);
                }

                if (DataSource != null)
                {
                    AddDataSource(DataSource);
                }
            }
            #endregion

            /// <summary>
            /// Builds one 50 by 50 cell with the upper-cased caption along the bottom and a large
            /// value label above it. The value label is returned so the caller can bind it.
            /// </summary>
            protected Label AddControls(string caption, string icon)
            {
                var labelPanel = new Panel
                {
                    Size = new Size(50f, 50f)
                };
                // Despite its name, this label shows the caption text. The icon is drawn behind
                // the value label by PointsSizeChanged.
                var labelIcon = new Label
                {
                    Dock = DockStyle.Bottom,
                    Text = caption.ToUpper(),
                    Font = Gui1.Appearances.SongStd.Regular(18),
                    ForeColor = new Color(189, 189, 190),
                    Size = new Size(0, 20),
                };
                // The value label stores its icon path in Tag. Its -12 bottom margin lets it
                // overlap the caption slightly.
                var label = new Label
                {
                    Dock = DockStyle.Fill,
                    Text = "",
                    TextAlign = Alignment.BottomCenter,
                    Padding = new Padding(0, 0, 0, 4f),
                    Margin = new Padding(0, 0, 0, -12f),
                    Font = Gui1.Appearances.SongStd.Bold(35),
                    ForeColor = Color.White.Alpha(224),
                    Tag = $"{IconsSubFolder}/{icon}"
                };
                // The icon skin depends on the label's size, so it is rebuilt each time the size
                // changes.
                label.SizeChanged += PointsSizeChanged;
                Points.Add(label);

                labelPanel.Children.Add(labelIcon, label);
                Children.Add(labelPanel);

                return label;
            }

            #region Event handling

            /// <summary>
            /// Keeps the icon square and places it at the bottom centre. For a 50x80 label,
            /// iconSize is 50, the side margins are 0 and the top margin is 30.
            /// </summary>
            private void PointsSizeChanged(Control sender)
            {
                // Calculate size
                var size = sender.Size;
                // For example, an 80 by 50 label gives iconSize 50, side margins of 15 and a top
                // margin of 0.
                var iconSize = Math.Min(size.Width, size.Height);

                // Update style
                sender.ControlStyle = new Style
                {
                    Skin = new Skin
                    {
                        Type = SkinType.Simple,
                        Inner = new SkinPart(new Color(128, 142, 107, 70), "mod/ui/icons/character/" + sender.Tag),
                        InnerMargin = new Padding((size.Width - iconSize) / 2f,
                            size.Height - iconSize,
                            (size.Width - iconSize) / 2f, 0f)
                    }
                };
            }

            #endregion
        }

        /// <summary>
        /// Editor row for one value. It shows the icon with the new value, the caption, plus and
        /// minus buttons, and a pip bar comparing the old and new values. Buttons only raise
        /// Change; the model decides the new value.
        /// </summary>
        private class ChangePointsControl : Panel
        {
            #region Properties

            /// <summary>
            /// Cache for the typed DataBinding wrapper. It is created on first access.
            /// </summary>
            private TypedBindingCollection<ChangePointsControl> _typedDataBinding;

            /// <summary>
            /// Created lazily, and it wraps the base binding collection so typed bindings share the
            /// same entries.
            /// </summary>
            public new TypedBindingCollection<ChangePointsControl> DataBinding => _typedDataBinding
                                                                                  ?? (_typedDataBinding =
                                                                                      new
                                                                                          TypedBindingCollection<
                                                                                              ChangePointsControl>(
                                                                                          base.DataBinding
                                                                                              .Collection));

            #endregion

            #region Members

            /// <summary>
            /// Icon label that also shows NewValue as large text over the icon skin.
            /// </summary>
            private Label _icon;
            private Button _increase;
            private Button _decrease;
            private Label _label;
            private FlowLayoutPanel _points;
            /// <summary>
            /// Holder for the plus and minus buttons. UpdateButtons replaces it with a new panel.
            /// </summary>
            private FlowLayoutPanel buttons;

            #endregion

            /// <summary>
            /// The icon path is joined to "mod/ui/icons/character/", so an empty path gives just
            /// that folder.
            /// </summary>
            public ChangePointsControl(string iconPath)
            {
                Size = new Size(100, 100f);
                // The icon takes a 68-unit strip on the left, and its text is written by
                // UpdatePointsLabel.
                _icon = new Label
                {
                    Size = new Size(68f, 100f),
                    Font = Gui1.Appearances.SongStd.Bold(35),
                    ForeColor = Color.White.Alpha(224),
                    Margin = new Padding(0, 0, 15f, 0),
                    Dock = DockStyle.Left,
                    ControlStyle = new Style()
                    {
                        Skin = new Skin
                        {
                            Type = SkinType.Simple,
                            Inner = new SkinPart(new Color(128, 142, 107, 70),
                                "mod/ui/icons/character/" + iconPath)
                        }
                    }
                };
                // Buttons stack vertically in a 50-unit column next to the icon.
                buttons = new FlowLayoutPanel
                {
                    FlowDirection = FlowDirection.Top,
                    WidthTransform = DimensionTransform.Parent,
                    HeightTransform = DimensionTransform.Fill,
                    Size = new Size(50, 76f),
                    Dock = DockStyle.Left
                };
                _increase = new Button(Appearances.HudButton)
                {
                    Text = "+",
                    Size = new Size(50f, 0f),
                };
                // Plus raises Change with +1 and minus with -1. No value is changed here; the
                // bound model sends new values back through NewValue.
                _increase.Click += sender => Change?.Invoke(this, 1);
                _decrease = new Button(Appearances.HudButton)
                {
                    Text = "-",
                    Size = new Size(50f, 0f),
                };
                _decrease.Click += sender => Change?.Invoke(this, -1);
                buttons.Children.Add(_increase, _decrease);
                _label = new Label()
                {
                    Size = new Size(0, 20),
                    Margin = new Padding(15f, 0, 0, 5f),
                    ForeColor = new Color(189, 189, 190),
                    Font = Gui1.Appearances.SongStd.Regular(18),
                    TextAlign = Alignment.MiddleLeft,
                    Dock = DockStyle.Top
                };
                // Pip strip that UpdatePointsBar fills with one label per value from FromValue to
                // ToValue.
                _points = new FlowLayoutPanel
                {
                    FlowDirection = FlowDirection.TopToBottom,
                    WidthTransform = DimensionTransform.Fill,
                    HeightTransform = DimensionTransform.Parent,
                    Dock = DockStyle.Fill,
                    Margin = new Padding(15f, 0f, 0f, 0),
                };

                // Order of the row: icon, buttons, caption, pips.
                Children.Add(_icon, buttons, _label, _points);
            }

            public void UpdateButtons()
            {
                Children.Clear();
                
                buttons = new FlowLayoutPanel
                {
                    FlowDirection = FlowDirection.Top,
                    WidthTransform = DimensionTransform.Parent,
                    HeightTransform = DimensionTransform.Fill,
                    Size = new Size(50, 76f),
                    Dock = DockStyle.Left
                };

                // Plus shows from 15 up and minus from 15 down, so at exactly 15 both show.
                if (_newValue >= 15)
                    buttons.Children.Add(_increase);
                if (_newValue <= 15)
                    buttons.Children.Add(_decrease);
                Children.Add(buttons);

                Children.Add(_icon, buttons, _label, _points);
            }

            #region Event handling

            /// <summary>
            /// The int argument is the requested change, +1 or -1.
            /// </summary>
            public event EventHandler<int> Change;

            #endregion

            #region Point values

            #region Properties

            /// <summary>
            /// These fields are written only by SetValuesInternal. The property setters pass just
            /// the argument that changed.
            /// </summary>
            private int _fromValue, _toValue, _minValue, _oldValue, _newValue;

            public int FromValue
            {
                get => _fromValue;
                set
                {
                    // Equal values return early, so a binding that sets the same value again does
                    // not rebuild the pip bar.
                    if (_fromValue == value) return;
                    SetValuesInternal(from: value);
                }
            }

            public int ToValue
            {
                get => _toValue;
                set
                {
                    if (_toValue == value) return;
                    SetValuesInternal(to: value);
                }
            }

            public int MinValue
            {
                get => _minValue;
                set
                {
                    if (_minValue == value) return;
                    SetValuesInternal(min: value);
                }
            }

            public int OldValue
            {
                get => _oldValue;
                set
                {
                    if (_oldValue == value) return;
                    SetValuesInternal(old: value);
                }
            }

            public int NewValue
            {
                get => _newValue;
                set
                {
                    if (_newValue == value) return;
                    // NewValue is the usual target of the model bindings. Each change rewrites the
                    // icon number and rebuilds the pips.
                    SetValuesInternal(@new: value);
                }
            }

            /// <summary>
            /// Sets all five values at once with a single redraw, used for the starting range of
            /// each row.
            /// </summary>
            public void SetValues(int @from, int to, int min, int old, int @new)
            {
                SetValuesInternal(from, to, min, old, @new);
            }

            #endregion

            #region Hints

            public string Hint { get; set; }

            public event EventHandler<string> ShowHint;

            protected override void OnMouseEnter()
            {
                base.OnMouseEnter();
                ShowHint?.Invoke(this, Hint);
            }

            protected override void OnMouseLeave()
            {
                base.OnMouseLeave();
                ShowHint?.Invoke(this, "");
            }

            #endregion

            #region SetValuesInternal

            /// <summary>
            /// Only the arguments that are passed overwrite fields. The label and bar always
            /// redraw, even if nothing changed.
            /// </summary>
            protected virtual void SetValuesInternal(int? from = null, int? to = null, int? min = null, int? old = null,
                int? @new = null)
            {
                if (from != null)
                    _fromValue = from.Value;
                if (to != null)
                    _toValue = to.Value;
                if (min != null)
                    _minValue = min.Value;
                if (old != null)
                    _oldValue = old.Value;
                if (@new != null)
                    _newValue = @new.Value;

                // Runs after any field update, even one that leaves every value unchanged.
                UpdatePointsLabel();
                UpdatePointsBar();
            }

            #endregion

            #region Update

            /// <summary>
            /// When Text changes, the caption label is refreshed too, since it copies Text.
            /// </summary>
            protected override void OnTextChanged()
            {
                base.OnTextChanged();
                UpdatePointsLabel();
            }

            private void UpdatePointsLabel()
            {
                // The icon shows the new value, not the old one, so the number reflects pending
                // edits.
                _icon.Text = NewValue.ToString();
                _label.Text = Text;
            }

            /// <summary>
            /// One pip per value from From to To. For example, with From 1, To 5, Old 2 and New 4:
            /// pips 1 and 2 are assigned, 3 and 4 are added, and 5 is empty. With Old 4 and New 2,
            /// pips 3 and 4 are shown as removed.
            /// </summary>
            private void UpdatePointsBar()
            {
                _points.Children.Clear();

                // Inclusive range, so From 1 To 30 gives 30 pips. A To below From gives no pips.
                for (var i = FromValue; i <= ToValue; i++)
                {
                    var stat = new Label
                    {
                        Margin = new Padding(2f, 0, 2f, 0)
                    };

                    // Pips up to NewValue are filled. The ones above OldValue among them are
                    // marked as newly added.
                    if (NewValue >= i)
                    {
                        if (i > OldValue)
                            stat.ControlStyle = _additionalSkillPointStyle;
                        else
                            stat.ControlStyle = _assignedSkillPointStyle;
                    }
                    else
                    {
                        // Pips above NewValue are either removed ones still covered by OldValue or
                        // empty ones.
                        if (OldValue >= i)
                            stat.ControlStyle = _removedSkillPointStyle;
                        else
                            stat.ControlStyle = _unassignedSkillPointStyle;
                    }

                    _points.Children.Add(stat);
                }
            }
            
            #endregion

            #region Styles

            private static Style _increaseActiveStyle = new Style
            {
                Skin = new Skin
                {
                    Type = SkinType.Simple,
                    Inner = new SkinPart("/mod/ui/icons/small/plus")
                    {
                        Tint = Colors.White
                    }
                }
            };

            private static Style _decreaseActiveStyle = new Style
            {
                Skin = new Skin
                {
                    Type = SkinType.Simple,
                    Inner = new SkinPart("/mod/ui/icons/small/minus")
                    {
                        Tint = Color.White
                    }
                }
            };

            private static Style _increaseInactiveStyle = new Style
            {
                Skin = new Skin
                {
                    Type = SkinType.Simple,
                    Inner = new SkinPart("/mod/ui/icons/small/plus")
                    {
                        Tint = Colors.White.Alpha(128)
                    }
                }
            };
            private static Style _decreaseInactiveStyle = new Style
            {
                Skin = new Skin
                {
                    Type = SkinType.Simple,
                    Inner = new SkinPart("/mod/ui/icons/small/minus")
                    {
                        Tint = Colors.White.Alpha(128)
                    }
                }
            };

            /// <summary>
            /// Pip colours: red for kept points, light red for added, faint white for removed,
            /// faint black for unassigned.
            /// </summary>
            private static Style _assignedSkillPointStyle = new Style()
            {
                BackColor = Colors.Red
            };

            private static Style _unassignedSkillPointStyle = new Style()
            {
                BackColor = Colors.Black.Alpha(64)
            };

            private static Style _removedSkillPointStyle = new Style()
            {
                BackColor = Colors.White.Alpha(64)
            };

            private static Style _additionalSkillPointStyle = new Style()
            {
                BackColor = Colors.LightRed
            };

            #endregion

            #endregion
        }

        /// <summary>
        /// Left-hand character sheet with level ring, name, XP line, daily-win text, stats,
        /// military stats, point and reset buttons, retire controls and the appearance button. It
        /// raises events for CharacterScreen to open the side panels.
        /// </summary>
        private class SheetControl : Control
        {
            #region Properties

            /// <summary>
            /// Backing field for DataSource. The setter moves the Statistics.Updated handlers, and
            /// OnDataSourceChanged moves the rest.
            /// </summary>
            private CharactersModel _dataSource;

            /// <summary>
            /// The old model's Updated handlers are removed before the swap and added to the new
            /// one after it. The new value must be non-null, because the subscription reads it.
            /// </summary>
            public CharactersModel DataSource
            {
                get => _dataSource;
                set
                {
                    // Equal models return at once, so the Updated handlers are not added a second
                    // time.
                    if (Equals(_dataSource, value))
                        return;

                    if (_dataSource != null)
                    {
                        // Both handlers come off the old model's statistics before the swap.
                        _dataSource.Statistics.Updated -= UpdateDailyWin;
                        _dataSource.Statistics.Updated -= UpdateRetireAvailable;
                    }

                    var before = _dataSource;
                    _dataSource = value;
                    OnDataSourceChanged(before);

                    // The new model's Statistics.Updated refreshes the daily-win text and the
                    // retire controls, in addition to the StatisticsChanged handler added in
                    // OnDataSourceChanged.
                    _dataSource.Statistics.Updated += UpdateDailyWin;
                    _dataSource.Statistics.Updated += UpdateRetireAvailable;
                }
            }

            #endregion

            #region Members

            private FlowLayoutPanel _content;

            private CurrentLevelControl _level;
            private CurrentCurrencyControl _currency;

            private Label _name;
            private Label _xp;

            private CurrentStatPointsControl _statPoints;
            private CurrentSkillPointsControl _skillPoints;

            private Button _respec;
            private Button _retire;
            private Label _cannotRetireMessage;
            private Button _appearance;

            private CharacterScreen_RaidControl _troops;
            private Label upkeepMessage;
            private Label _dailyWin;
            private Label _loginBonusCounter;

            #endregion

            /// <summary>
            /// Public flag written only by UpdateXp. It is true only at level 50 when succession XP
            /// is reached, and UpdateRetireAvailable reads it.
            /// </summary>
            public bool CanRetire = false;

            /// <summary>
            /// A fixed 720 by 550 sheet. Layout is built first because every later Init adds to
            /// _content.
            /// </summary>
            public SheetControl()
            {
                Size = new Size(720, 550);
                ControlStyle = Gui1.Appearances.WindowThinBorderWithBar;

                Init_Layout();
                // Level, points, raid and appearance sections are added to _content in this order,
                // so they stack top to bottom in that order.
                Init_Level();
                Init_Points();
                Init_Raid();
                Init_Appearance();
            }

            public void HideToolTips()
            {
                // Hides the troops control's tooltip, passing null as the argument.
                _troops.HideToolTip(null);
            }

            #region Events

            /// <summary>
            /// Raised by the sheet's buttons. CharacterScreen subscribes to all three in its
            /// constructor.
            /// </summary>
            public event VoidEventHandler OpenRespec;
            public event VoidEventHandler OpenRetire;
            public event VoidEventHandler OpenFullRespec;

            #endregion

            #region Init

            private void Init_Layout()
            {
                var header = new Label(Gui1.Appearances.WindowHeader)
                {
                    Text = "CHARACTER",
                    Dock = DockStyle.Top
                };
                // Content flows top to bottom inside a 30-unit margin below the header.
                _content = new FlowLayoutPanel
                {
                    FlowDirection = FlowDirection.Top, WidthTransform = DimensionTransform.Parent,
                    Margin = new Padding(30f),
                    Dock = DockStyle.Fill,
                };

                Children.Add(header, _content);
            }

            private void Init_Level()
            {
                var nameLevelXp = new Panel
                {
                    Size = new Size(0, 100f),
                };
                // The level ring is docked left and the currency display right, with the name and
                // XP stack filling the middle.
                _level = new CurrentLevelControl
                {
                    Dock = DockStyle.Left,
                    Size = new Size(100, 100f),
                };
                _currency = new CurrentCurrencyControl
                {
                    Dock = DockStyle.Right,
                    Size = new Size(100, 100f),
                };
                var nameXpStack = new Panel
                {
                    Size = new Size(100, 100f),
                    Margin = new Padding(15f, 0, 0, 0),
                    Dock = DockStyle.Fill
                };
                _name = new Label()
                {
                    Font = Gui1.Appearances.SongStd.Bold(30),
                    ForeColor = Color.White,
                    TextAlign = Alignment.MiddleLeft,
                    Size = new Size(100f, 25f),
                    Anchor = AnchorStyle.TopCenter,
                };
                // The name is declared bound to General.Name. OnDataSourceChanged adds the model's
                // General as source.
                _name.DataBinding.Add<CharactersModel.GeneralModel, string, string>(
                    e => e.Name, e => e.Text);
                nameXpStack.Children.Add(_name, Alignment.TopLeft);
                _xp = new Label()
                {
                    Font = Gui1.Appearances.SongStd.Regular(22),
                    ForeColor = new Color(189, 189, 190),
                    TextAlign = Alignment.MiddleLeft,
                    Size = new Size(100f, 20f),
                    Anchor = AnchorStyle.TopCenter
                };
                // The XP line sits 30 units below the name. UpdateXp fills its text.
                nameXpStack.Children.Add(_xp, Alignment.TopLeft, new Padding(0, 30, 0, 0));
                _dailyWin = new Label
                {
                    Font = Gui1.Appearances.SongStd.Regular(22),
                    ForeColor = new Color(189, 189, 190),
                    TextAlign = Alignment.MiddleLeft,
                    Size = new Size(100f, 20f),
                    Anchor = AnchorStyle.BottomCenter
                };
                // The daily-win line is anchored to the bottom of the stack. UpdateDailyWin sets
                // its text, colour and visibility.
                nameXpStack.Children.Add(_dailyWin, Alignment.BottomLeft, new Padding(0, 30, 0, 0));
                _loginBonusCounter = new Label
                {
                    Font = Gui1.Appearances.SongStd.Regular(22),
                    ForeColor = new Color(189, 189, 190),
                    TextAlign = Alignment.MiddleLeft,
                    Size = new Size(100f, 20f),
                    Anchor = AnchorStyle.MiddleCenter
                };

                // Order of the top strip: level ring, currency display, name and XP stack.
                nameLevelXp.Children.Add(_level, _currency, nameXpStack);

                _content.Children.Add(nameLevelXp);
            }

            private void Init_Raid()
            {
                var levelPointsDivider = new Panel()
                {
                    ControlStyle = Gui1.Appearances.WindowHorizontalDivider
                };
                _content.Children.Add(levelPointsDivider);

                var attacks = new Label()
                {
                    Font = Gui1.Appearances.SongStd.Bold(22),
                    ForeColor = new Color(189, 189, 190),
                    TextAlign = Alignment.TopCenter,
                    Size = new Size(100f, 40),
                    Text = "MILITARI STATS",
                    Anchor = AnchorStyle.TopCenter
                };
                _content.Children.Add(attacks);

                // The raid control gets this sheet as its constructor argument. UpdateTroops and
                // UpdateRaidStats pass it values.
                _troops = new CharacterScreen_RaidControl(this);
                _content.Children.Add(_troops);
                
                upkeepMessage = new Label()
                {
                    Font = Gui1.Appearances.SongStd.Regular(20),
                    ForeColor = new Color(189, 189, 190),
                    TextAlign = Alignment.BottomCenter,
                    Size = new Size(200, 30),
                    Anchor = AnchorStyle.TopCenter,
                };
                // Upkeep line below the military stats. UpdateUpkeep sets it to an empty string.
                _content.Children.Add(upkeepMessage);
            }

            private void Init_Appearance()
            {
                var divider = new Panel()
                {
                    ControlStyle = Gui1.Appearances.WindowHorizontalDivider
                };
                _content.Children.Add(divider);

                _appearance = new Button(Gui1.Appearances.HudButton)
                {
                    Font = Gui1.Appearances.SongStd.Regular(22),
                    ForeColor = Color.White,
                    TextAlign = Alignment.Middle,
                    Size = new Size(700, 50f),
                    Anchor = AnchorStyle.Bottom,
                    Text = "Appearance",
                    Visible = true,
                };
                // The appearance screen is opened through My.Barracks. Nothing on this sheet
                // changes.
                _appearance.Click += sender =>
                    My.Barracks.ShowAppearanceScreen();

                // The button stays visible until UpdateRetireAvailable checks the game mode.
                _content.Children.Add(_appearance);
            }

            private void Init_Points()
            {
                var statUpdate = new Panel
                {
                    ControlStyle = Gui1.Appearances.WindowHorizontalDivider
                };
                _statPoints = new CurrentStatPointsControl();
                _skillPoints = new CurrentSkillPointsControl
                {
                    Margin = new Padding(0, 25, 0, 0)
                };
                var buttonContainer = new Panel()
                {
                    Size = new Size(0, 40),
                    Margin = new Padding(0, 35, 0, 0),
                };
                // The starting caption is replaced by UpdateAvailablePoints as soon as a model is
                // attached.
                _respec = new Button(Appearances.HudButton)
                {
                    Text = $"Assign points - 0 + 0",
                    Size = new Size(200, 0),
                    Dock = DockStyle.Right,
                };
                // Opening is handled by CharacterScreen.OpenRespec, which ignores the click until
                // the model is initialized.
                _respec.Click += sender => OpenRespec?.Invoke();
                var resetAll = new Button(Gui1.Appearances.HudButton)
                {
                    Text = "Reset",
                    Size = new Size(100, 0),
                    Dock = DockStyle.Right,
                    Margin = new Padding(5, 0, 0, 0),
                };
                // The full-reset panel opens through the same event route and initialization
                // check.
                resetAll.Click += sender => OpenFullRespec?.Invoke();

                // Retire starts hidden. UpdateRetireAvailable shows it only when CanRetire is true
                // and the mode is barracks.
                _retire = new Button(Appearances.HudButton)
                {
                    Size = new Size(100, 40),
                    Text = $"Retire",
                };
                _retire.Click += sender => OpenRetire?.Invoke();
                _retire.Dock = DockStyle.Left;
                _retire.Visible = false;
                // The message shows in place of Retire when succession is available outside
                // barracks. Its text is set again with the current mode name each time.
                _cannotRetireMessage = new Label()
                {
                    Size = new Size(300, 40),
                    Text = "Exit " + Gamemode.GetGamemode() + " to Retire.",
                    ForeColor = Color.White,
                    Font = Gui1.Appearances.SongStd.Regular(22),
                    Dock = DockStyle.Left,
                    Visible = false
                };
                // The Respec button is docked right. Retire and the message are docked left, so
                // only one of them is meant to show at a time.
                buttonContainer.Children.Add(_respec, _retire, _cannotRetireMessage);

                _content.Children.Add(statUpdate, _statPoints, buttonContainer);
            }

            #endregion

            #region DataSource

            /// <summary>
            /// Child controls get the model first, so they are bound even when it is null.
            /// </summary>
            protected void OnDataSourceChanged(CharactersModel before)
            {
                // Child controls get the model first, so their own bindings move even when the new
                // model is null.
                _level.DataSource = DataSource;
                _currency.DataSource = DataSource;
                _statPoints.DataSource = DataSource;
                _skillPoints.DataSource = DataSource;

                if (before != null)
                {
                    // All four handlers and the name binding come off the old model before the new
                    // one is attached.
                    before.UpdatingChanged -= DataSourceUpdatingChanged;
                    before.General.PropertyChanged -= GeneralPropertyChanged;
                    before.Points.PropertyChanged -= PointsPropertyChanged;
                    before.Statistics.Updated -= StatisticsChanged;
                    _name.DataBinding.Remove(before.General);
                }

                if (DataSource == null)
                    return;

                // The daily-win text is computed before the handlers are attached. The other
                // sections are refreshed once at the end.
                UpdateDailyWin();
                DataSource.UpdatingChanged += DataSourceUpdatingChanged;
                DataSource.General.PropertyChanged += GeneralPropertyChanged;
                DataSource.Points.PropertyChanged += PointsPropertyChanged;
                DataSource.Statistics.Updated += StatisticsChanged;
                _name.DataBinding.Add(DataSource.General);

                // UpdateXp runs before anything reads CanRetire, so a later UpdateRetireAvailable
                // sees the value for this model.
                UpdateXp();
                UpdateAvailablePoints();
                UpdateTroops();
                UpdateRaidStats();
                UpdateUpkeep();
            }

            private void GeneralPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    // Any of the three XP-related General fields rewrites the XP line and
                    // recomputes CanRetire.
                    case nameof(DataSource.General.LevelUpProgress):
                    case nameof(DataSource.General.Xp):
                    case nameof(DataSource.General.XpNextLevel):
                        UpdateXp();
                        break;
                }
            }

            private void PointsPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    // Respec changes update the button caption, and Troops changes update the raid
                    // control.
                    case nameof(DataSource.Points.Respec):
                        UpdateAvailablePoints();
                        break;
                    case nameof(DataSource.Points.Troops):
                        UpdateTroops();
                        break;
                }
            }
            
            /// <summary>
            /// Raised through Statistics.Updated. It refreshes the attack and defence counts.
            /// </summary>
            private void StatisticsChanged()
            {
                UpdateRaidStats();
            }

            #endregion

            #region Event handling

            /// <summary>
            /// Updates both the appearance button and the retire controls from the current game
            /// mode and CanRetire.
            /// </summary>
            public void UpdateRetireAvailable()
            {
                // The game mode name is compared in lower case. Appearance and retiring are
                // offered only in the barracks mode.
                _appearance.Visible = Gamemode.GetGamemode().ToLowerInvariant() == "barracks";
                // CanRetire comes from UpdateXp, so the XP must be refreshed before this is
                // called.
                if (CanRetire)
                {
                    // When CanRetire is true, exactly one of the two shows: the Retire button in
                    // barracks, the message anywhere else.
                    _retire.Visible = Gamemode.GetGamemode().ToLowerInvariant() == "barracks";
                    _cannotRetireMessage.Visible = Gamemode.GetGamemode().ToLowerInvariant() != "barracks";
                    // The mode name is read again here, so the message names the current mode
                    // instead of the one at construction.
                    _cannotRetireMessage.Text = "Exit " + Gamemode.GetGamemode() + " to Retire.";
                }
                else
                {
                    _retire.Visible = false;
                    _cannotRetireMessage.Visible = false;
                }
            }

            /// <summary>
            /// Hides both retire controls without looking at CanRetire. OpenCharacterSheet calls it
            /// before UpdateRetireAvailable.
            /// </summary>
            public void HideRetirement()
            {
                _retire.Visible = false;
                _cannotRetireMessage.Visible = false;
            }

            public void UpdateLoginCounter()
            {
                // The count is fixed at 5, so the bright colour always applies.
                var number = 5;
                // The caption always reads "Consecutive Daily Logins: 5".
                _loginBonusCounter.Text = "Consecutive Daily Logins: " + number.ToString();
                _loginBonusCounter.ForeColor = number > 0
                    ? new Color(189, 189, 190)
                    : new Color(75, 75, 75);
            }

            /// <summary>
            /// Sets the daily-win line from the time since the most recent first win, measured in
            /// UTC.
            /// </summary>
            public void UpdateDailyWin()
            {
                // The label stays hidden until at least one kind of battle statistics exists.
                if (DataSource?.Statistics == null || (DataSource.Statistics.SkirmishStats == null && DataSource.Statistics.SequentialBattleStats == null))
                {
                    _dailyWin.Visible = false;
                    return;
                }

                // With no recorded first win, MinValue makes the difference huge, so the prompt is
                // shown. The bonus counts as available again after 22 hours.
                var diff = DateTime.UtcNow - (DataSource?.Statistics?.MostRecentFirstWin ?? DateTime.MinValue);

                // For example, a first win 23 hours ago shows the prompt. One 10 hours ago shows
                // the greyed "collected" text.
                if (diff.TotalHours > 22.0)
                {
                    _dailyWin.Text = "Win a match today for your daily bonus XP!";
                    _dailyWin.ForeColor = new Color(189, 189, 190);
                    _dailyWin.Visible = true;
                }
                else
                {
                    _dailyWin.Text = "Daily win bonus collected.";
                    _dailyWin.ForeColor = new Color(75, 75, 75);
                    _dailyWin.Visible = true;
                }
            }

            /// <summary>
            /// The whole sheet is disabled while the model is updating and enabled again when the
            /// flag clears.
            /// </summary>
            private void DataSourceUpdatingChanged(object sender, bool e)
            {
                Enabled = !e;
            }

            #endregion

            #region Update

            public void UpdateTroops()
            {
                // Passes the model's troop count to the raid control on every Troops change.
                _troops.SetTroops(_dataSource.Points.Troops);
            }

            public void UpdateUpkeep()
            {
                // The upkeep line is cleared to empty text on each model swap.
                upkeepMessage.Text = "";
            }

            public void UpdateRaidStats()
            {
                // Missing strategic-map stats show as 0.
                _troops.SetAttacks(_dataSource.Statistics?.StrategicMapStats?.AttacksWon ?? 0);
                _troops.SetDefends(_dataSource.Statistics?.StrategicMapStats?.DefensesWon ?? 0);
            }
            /// <summary>
            /// At level 50, XP beyond MaxXp counts toward succession. Once Generation passes the
            /// number of succession thresholds, no further succession is possible. CanRetire is set
            /// here on every path.
            /// </summary>
            private void UpdateXp()
            {
                // Only level 50 exactly enters the succession branch. Any other level shows normal
                // level-up progress.
                if (DataSource.General.Level == 50)
                {
                    // Generation is compared with the count of succession thresholds. A greater
                    // value ends succession.
                    if (DataSource.General.Generation > BattlegroundsConstants.Xp.SuccessionXp.Count)
                    {
                        _xp.Text = "You have achieved the highest level of succession!";
                        CanRetire = false;
                        return;
                    }

                    // The XP still needed is the threshold minus the XP earned past the cap. When
                    // this reaches zero or below, succession is available.
                    var remainingXp = DataSource.General.XpNextSuccession -
                                      ((int) DataSource.General.Xp - BattlegroundsConstants.Xp.MaxXp);
                    // For example, XpNextSuccession 1000 and Xp equal to MaxXp + 400 give 600,
                    // shown as "600 until succession - 400 of 1000". At MaxXp + 1000 the result is
                    // 0 and succession is available.
                    if (remainingXp > 0)
                    {
                        _xp.Text =
                            $"{remainingXp} until succession - {(int) DataSource.General.Xp - BattlegroundsConstants.Xp.MaxXp} of {DataSource.General.XpNextSuccession}";
                        CanRetire = false;
                    }
                    else
                    {
                        _xp.Text = $"Succession Available!";
                        CanRetire = true;
                    }
                }
                else
                {
                    // For example, Xp 320 and XpNextLevel 500 give "180 until next level-up - 320
                    // of 500".
                    _xp.Text =
                        $"{DataSource.General.XpNextLevel - DataSource.General.Xp} until next level-up - {DataSource.General.Xp} of {DataSource.General.XpNextLevel}";
                    CanRetire = false;
                }
            }

            private void UpdateAvailablePoints()
            {
                // The button caption shows the current respec points, for example "Respec Points -
                // 4".
                _respec.Text =
                    $"Respec Points - {DataSource.Points.Respec}";
            }

            #endregion
        }

        /// <summary>
        /// Delegate type for handlers that receive a single CharacterSkill.
        /// </summary>
        private delegate void CombatSkillEventHandler(CharacterSkill skill);
    }
}
