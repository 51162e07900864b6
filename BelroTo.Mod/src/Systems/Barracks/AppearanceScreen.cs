/*
 * Builds a barracks screen where the player edits a character's body morph, face features, voice
 * preset and title, with a live 3D preview. Slider handlers write bytes into _customisationData.
 * UpdateSliders clones those bytes into _temporaryData and clamps them against each slider's
 * limits, and _temporaryData is what CreateMorph, the preview meshes and SaveMorph read.
 * Face-feature choices live in feature_refs and become extra mesh parts appended after the morphed
 * base parts; UpdateModel strips and re-adds these on every change. Everything is built when
 * DataSource is assigned, and the titles tab is added on a later battle frame once the character
 * has titles.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.GameModes.Barracks;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Mesh = BelroTo.Sdk.Internals.Mesh;
using Model = BelroTo.Sdk.Internals.Model;
using BelroTo.Mod.Data.Parts;

namespace BelroTo.Mod.Systems.Barracks
{
    /// <summary>
    /// Its children are the settings window docked left and a panel holding the actions row and the
    /// preview. Both are added only when DataSource is set, so the constructor leaves the control
    /// empty.
    /// </summary>
    class AppearanceScreen : Control
    {
        private const float CHARACTER_CONTAINER_WIDTH = 720f;
        private const float CHARACTER_OPTION_HEIGHT = 24f;
        private const float CHARACTER_SLIDER_LABEL_WIDTH = 150f;
        private const float CHARACTER_SLIDER_WIDTH = 300f;
        private const float CHARACTER_SLIDER_POSITION = 180f;
        /// <summary>
        /// Tag carried by the voice tab and also by the titles tab. SettingsSlidersActiveTabChanged
        /// skips tabs with this tag, so no SliderGroups lookup is made for them.
        /// </summary>
        private const string TABPAGE_TAG_VOICE = "VOICE";

        private ModelBox _facePreview;
        private Sdk.Gui.Panel _settingsWindow;
        private TabControl _settingsSliders;
        /// <summary>
        /// Bytes the sliders edit directly through GetCharacterValue and SetCharacterValue.
        /// InitCustomisationValues and ResetToCharacter reload it from the saved morph, and
        /// RandomClick overwrites it.
        /// </summary>
        private AgentBodyMorph _customisationData;
        /// <summary>
        /// Working copy cloned from _customisationData on each UpdateSliders pass and then clamped
        /// per slider. CreateMorph, the preview meshes and SaveMorph all read this copy, not
        /// _customisationData.
        /// </summary>
        private AgentBodyMorph _temporaryData;
        private Random2 _random = new Random2(1337);
        private CharactersModel _dataSource;

        private List<RadioBox> _voiceBoxes = new List<RadioBox>();
        private FlowLayoutPanel _titleSelection;
        private Label _currentTitle;
        private ListBox _titleList;
        /// <summary>
        /// One face-feature slider per FaceFeatures group key. Its value is the position of the
        /// chosen option within that group's options.
        /// </summary>
        private Dictionary<string, Slider> featuresSliders = new Dictionary<string, Slider>();
        private Model baseModel;
        /// <summary>
        /// Chosen option, as a key and value pair, per face-feature group. AddModelFeatures passes
        /// it to GetFeatureModels and FeatureList turns it into the saved list.
        /// GetDataSourceFeatures and RandomizeFeatures replace it wholesale.
        /// </summary>
        private Dictionary<string, KeyValuePair<string, string>> feature_refs;
        /// <summary>
        /// Entries shown in the title list. The first is an empty-text no-title entry, which the
        /// list displays as None.
        /// </summary>
        private List<TitleDto> titles = new List<TitleDto>();
        private List<Model> _currentFeatures = new List<Model>();


        public AppearanceScreen()
        {
        }

        public CharactersModel DataSource
        {
            get { return _dataSource; }
            // Each assignment builds a new settings window, tabs and preview, adds them as
            // children, and subscribes the tab and property handlers again.
            set
            {
                _dataSource = value;
                
                _settingsWindow = new Sdk.Gui.Panel();
                _settingsWindow.ControlStyle = Appearances.WindowThinBorderWithBar;
                _settingsWindow.Size = new Size(720f, 100f);
                _settingsWindow.Dock = DockStyle.Left;

                var settingsTitle = new Label(Appearances.WindowHeader);
                settingsTitle.Text = "APPEARANCE";
                settingsTitle.Size = new Size(640f, Appearances.WindowHeader.Control.Default.Height);
                settingsTitle.Dock = DockStyle.Top;

                _settingsSliders = new TabControl(Appearances.TabControlLeftOnlyButtons);
                _settingsSliders.TabAlignment = TabAlignment.Middle;
                _settingsSliders.Dock = DockStyle.Fill;
                _settingsSliders.Margin = new Padding(10f, 30f, 30f, 10f);
                
                _settingsWindow.Children.Add(settingsTitle, _settingsSliders);

                // Must run first: it creates _customisationData, which the Init*Slider methods
                // read, plus _temporaryData, _facePreview and baseModel.
                InitCustomisationValues();

                // The tabs and sliders must exist before UpdateSliders looks them up by Tag;
                // GetDataSourceFeatures fills feature_refs before UpdateSliders sets the feature
                // sliders, whose handler writes into it, and before CreateModel adds feature parts.
                InitTabPagesWithSliders();
                GetDataSourceFeatures();
                UpdateSliders();
                // Builds the morph from the _temporaryData bytes that UpdateSliders just filled,
                // before CreateModel morphs the base meshes with it.
                _temporaryData.CreateMorph();
                CreateModel();
                InitTabPageForVoiceSelection();
                // Titles may not be loaded yet, so a per-frame handler builds the titles tab once
                // the character has any.
                BattleEvent.BattleFrameStarted(InitialiseTitlesWhenLoaded, true);

                var dock = new Panel();
                dock.Dock = DockStyle.Fill;
                dock.Children.Add(CreateActionsPanel(), _facePreview);

                base.Children.Add(_settingsWindow, dock);

                // Subscribed only after every tab exists. Index 0 is the first tab added, the
                // slider group with the largest Radius.
                _settingsSliders.ActiveTabChanged += SettingsSlidersActiveTabChanged;
                _settingsSliders.ActiveTabIndex = 0;

                // Morph changes made elsewhere reload the screen through
                // DataSourcePropertyChanged.
                _dataSource.General.PropertyChanged += DataSourcePropertyChanged;
            }
        }

        private void DataSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the Morph property is handled. The sender must be a
            // CharactersModel.GeneralModel for the debug cast to succeed, and ResetToCharacter
            // discards any unsaved slider edits.
            if (e.PropertyName != "Morph")
                return;

            DebugMessage.List("recv update??? - 1", _dataSource.General.Morph, ((CharactersModel.GeneralModel) sender).Morph);
            ResetToCharacter();
            DebugMessage.List("recv update??? - 2", _dataSource.General.Morph);
            DebugMessage.List("recv update??? - 2", e.PropertyName);
        }


        void InitTabPagesWithSliders()
        {
            // One tab per slider group, largest Radius first. Text and Tag both hold the group
            // key; InitTabPagesWithSliders finds tabs by Text and UpdateSliders finds them by Tag.
            var categories = BodyMorphData.SliderGroups
                .OrderByDescending(x => x.Value.Radius)
                .Select(x=>x.Key);

            foreach (string category in categories)
            {
                // Add the tab independent of morph values
                FlowLayoutPanel tabPage = new FlowLayoutPanel();
                tabPage.Text = category;
                tabPage.Tag = category;
                tabPage.FlowDirection = FlowDirection.TopToBottom;
                tabPage.WidthTransform = DimensionTransform.PreferFlow;
                _settingsSliders.Children.Add(tabPage);
            }

            // Each slider gets a panel tagged with its Name, whose child 0 is the label. The
            // Init*Slider methods append sliders from child 1 on, and the Update*Slider methods
            // read them back by those positions, so nothing may be inserted before them.
            for (int i = 0; i < BodyMorphData.CustomisationSliders.Count; ++i)
            {
                BodyMorphSlider sliderData = BodyMorphData.CustomisationSliders[i];

                Panel subSliderPanel = null;
                Panel sliderPanel = new Panel();
                sliderPanel.Tag = sliderData.Name;
                sliderPanel.Size = new Size(640f, CHARACTER_OPTION_HEIGHT);
                sliderPanel.Margin = new Padding(0f, 0f, 0f, 10f);
                sliderPanel.Enabled = true;

                Label sliderLabel = new Label();
                sliderLabel.Text = sliderData.Name;
                sliderLabel.Size = new Size(CHARACTER_SLIDER_LABEL_WIDTH, CHARACTER_OPTION_HEIGHT);
                sliderLabel.ForeColor = Color.White;
                sliderLabel.Font = Appearances.SongStd.Regular(20f);
                sliderLabel.Position = new Point(0f, 0f);
                sliderLabel.TextSizing = TextSizing.Shrink;
                sliderLabel.TextAlign = Alignment.MiddleLeft;

                sliderPanel.Children.Add(sliderLabel);

                // Color entries get only the label panel and no slider, and UpdateSliders also
                // does nothing for them.
                switch (sliderData.Type)
                {
                    case BodyMorphSlider.BodyMorphSliderType.Single:
                    {
                        InitSingleSlider(i, sliderPanel);
                        break;
                    }
                    case BodyMorphSlider.BodyMorphSliderType.Dual:
                    {
                        InitDualSlider(i, sliderPanel);
                        break;
                    }
                    case BodyMorphSlider.BodyMorphSliderType.Triangle:
                    {
                        InitTriangleSlider(i, sliderPanel);
                        break;
                    }
                    case BodyMorphSlider.BodyMorphSliderType.Multi:
                    {
                        // Multi sliders get a second row tagged with Name plus Sub. Its label
                        // shows the selected morph name and its slider sets that morph's amount.
                        subSliderPanel = new Panel();
                        subSliderPanel.Tag = $"{sliderData.Name}Sub";
                        subSliderPanel.Size = new Size(640f, CHARACTER_OPTION_HEIGHT);
                        subSliderPanel.Margin = new Padding(0f, 0f, 0f, 5f);
                        subSliderPanel.Enabled = true;

                        sliderLabel = new Label();
                        // Placeholder text; UpdateMultiSlider overwrites it with the selected
                        // morph name on the first sync.
                        sliderLabel.Text = "aaa";
                        sliderLabel.Size = new Size(CHARACTER_SLIDER_LABEL_WIDTH, CHARACTER_OPTION_HEIGHT);
                        sliderLabel.ForeColor = Colors.White;
                        sliderLabel.Font = Appearances.SongStd.Regular(20f);
                        sliderLabel.Position = new Point(0f, 0f);
                        sliderLabel.TextSizing = TextSizing.Shrink;
                        sliderLabel.TextAlign = Alignment.MiddleLeft;

                        subSliderPanel.Children.Add(sliderLabel);

                        InitMultiSlider(i, sliderPanel, subSliderPanel);
                        break;
                    }
                    case BodyMorphSlider.BodyMorphSliderType.Color:
                    {
                        break;
                    }
                }

                // First throws if a slider's Category has no tab, so every category must be a
                // SliderGroups key.
                Control tab = _settingsSliders.Children.First(e => e.Text == sliderData.Category);
                tab.Children.Add(sliderPanel);
                if (subSliderPanel != null) tab.Children.Add(subSliderPanel);
            }

            // The feature sliders go into the Head tab after the body sliders. The final call
            // syncs the bounding volume and the slider values if a tab is already active.
            InitSlidersForVisualFeatures();
            SettingsSlidersActiveTabChanged(null);
        }

        /// <summary>
        /// Moves each feature slider to the saved option. For a group, the first saved feature
        /// whose name is an option key in that group sets the slider to that key's position.
        /// Example: options None, Scar, Beard and saved features [Beard] give value 2. If no saved
        /// feature belongs to the group, the slider keeps its value; with no saved list at all it
        /// is set to 0.
        /// </summary>
        private void UpdateSlidersForVisualFeatures()
        {
            var characters_features = _dataSource?.General.VisualFeatures;
            foreach (var features in BodyMorphData.FaceFeatures)
            {
                if (characters_features != null)
                {
                    for (int i = 0; i < characters_features.Count; i++)
                    {
                        var feature = characters_features[i];
                        int valueIndex = -1;
                        for (int j = 0; j < features.Value.Count(); j++)
                        {
                            if (characters_features[i] == features.Value.ElementAt(j).Key)
                            {
                                valueIndex = j;
                                break;
                            }
                        }
                        if (valueIndex != -1)
                        {
                            featuresSliders[features.Key].Value = valueIndex;
                            break;
                        }
                    }
                }
                else
                {
                    featuresSliders[features.Key].Value = 0;
                }
            }
        }

        /// <summary>
        /// Pushes feature_refs back onto the sliders after RandomizeFeatures. For every group and
        /// every ref, the ref's option key is searched in that group's options. On a match, the
        /// slider of the ref's own group is set to the match position, so a ref compared against
        /// its own group lands on its chosen index.
        /// </summary>
        private void RefreshFeatureSliders()
        {
            foreach (var features in BodyMorphData.FaceFeatures)
            {
                if (feature_refs != null)
                {
                    for (int i = 0; i < feature_refs.Count; i++)
                    {
                        var refPair = feature_refs.ElementAt(i);
                        var refValue = refPair.Value.Key;
                        for (int j = 0; j < features.Value.Count(); j++)
                        {
                            if (refValue == features.Value.ElementAt(j).Key)
                            {
                                this.featuresSliders[feature_refs.ElementAt(i).Key].Value = j;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A group's options are listed in dictionary order, so slider value n stands for the nth
        /// option. The label shows the group key with the current option key in brackets.
        /// </summary>
        void InitSlidersForVisualFeatures()
        {
            // Append the face feature sliders to the Head tab
            Control features_tab = _settingsSliders.Children.First(e => e.Text=="Head");

            foreach (KeyValuePair<string, Dictionary<string, string>> feature in BodyMorphData.FaceFeatures)
            {
                int index = 0;
                List<KeyValuePair<string, string>> values = feature.Value.ToList();

                Panel sliderPanel = new Panel();
                sliderPanel.Tag = feature.Key;
                sliderPanel.Size = new Size(640f, CHARACTER_OPTION_HEIGHT);
                sliderPanel.Margin = new Padding(0f, 0f, 0f, 10f);
                sliderPanel.Enabled = true;

                Label sliderLabel = new Label();
                sliderLabel.Text = $"{feature.Key} ({values[index].Key})";
                sliderLabel.Size = new Size(200f, CHARACTER_OPTION_HEIGHT);
                sliderLabel.ForeColor = Color.White;
                sliderLabel.Font = Appearances.SongStd.Regular(20f);
                sliderLabel.Position = new Point(-50f, 0f);
                sliderLabel.TextSizing = TextSizing.Shrink;
                sliderLabel.TextAlign = Alignment.MiddleLeft;

                sliderPanel.Children.Add(sliderLabel);

                Slider slider = new Slider(Appearances.Slider);
                slider.Size = new Size(CHARACTER_SLIDER_WIDTH, CHARACTER_OPTION_HEIGHT);
                slider.Position = new Point(CHARACTER_SLIDER_POSITION, 0f);
                slider.Minimum = 0f;
                // A group with a single option gives a maximum of 0, so its slider cannot move.
                slider.Maximum = feature.Value.Count() - 1;
                slider.Value = 0f;
                slider.SmallChange = 1f;
                slider.Snap = 1f;
                // No morph bytes change here, so UpdateModel only re-morphs the base parts with
                // the current _temporaryData and swaps the feature parts for the new choice.
                slider.ValueChanged += sender =>
                {
                    float value = ((Slider)sender).Value;
                    sliderLabel.Text = $"{feature.Key} ({values[(int)value].Key})";
                    feature_refs[feature.Key] = values[(int)value];
                    UpdateModel();
                };
                // UpdateSlidersForVisualFeatures and RefreshFeatureSliders look sliders up here by
                // group key.
                featuresSliders.Add(feature.Key, slider);

                sliderPanel.Children.Add(slider);
                features_tab.Children.Add(sliderPanel);
            }
        }

        void InitTabPageForVoiceSelection()
        {
            // Add the tab
            FlowLayoutPanel tabPage = new FlowLayoutPanel();
            tabPage.Text = "Voice";
            tabPage.Tag = TABPAGE_TAG_VOICE;
            tabPage.FlowDirection = FlowDirection.TopToBottom;
            tabPage.WidthTransform = DimensionTransform.PreferFlow;
            _settingsSliders.Children.Add(tabPage);

            // Builder voice boxes
            var presets = new List<string>();
            presets.Add("male1_");
            presets.Add("male2_");
            presets.Add("male3_");
            // Each preset ends with an underscore. The box text drops it, so male1_ shows as
            // male1, while Tag keeps the full string; Tag is what is compared with and saved to
            // ManualConfig.MyConfig.VoicePreset.
            foreach (string preset in presets)
            {
                RadioBox box = new RadioBox(Appearances.CheckBox);
                box.Size = new Size(100f, 25f);
                box.Text = preset.Substring(0, preset.Length - 1);
                box.Font = Appearances.SongStd.Regular(20f);
                box.Checked = (preset == ManualConfig.MyConfig.VoicePreset);
                box.Tag = preset;
                // All boxes share the group name voices, and SaveVoicePreset reads whichever one
                // is checked.
                box.Group = "voices";
                box.Click += sender =>
                {
                    // Clicking previews the voice. The sound key is the box text plus
                    // _trigger_yell, for example male1_trigger_yell, and the dictionary indexer
                    // throws if that key is missing.
                    SoundSystem.PlaySoundEvent(new List<SoundEvent> { SoundSystem._soundsDictionary[$"{sender.Text}_trigger_yell"] });
                };

                tabPage.Children.Add(box);
                _voiceBoxes.Add(box);
            }
        }

        /// <summary>
        /// Builds a row with a Title label and a button showing the current title, plus a hidden
        /// list that opens over it. The tab reuses TABPAGE_TAG_VOICE, so selecting it also leaves
        /// the bounding volume and the sliders untouched.
        /// </summary>
        void InitTabPageForTitleSelection()
        {
            // Add the tab
            FlowLayoutPanel tabPage = new FlowLayoutPanel();
            tabPage.Text = "Titles";
            tabPage.Tag = TABPAGE_TAG_VOICE;
            tabPage.FlowDirection = FlowDirection.TopToBottom;
            tabPage.WidthTransform = DimensionTransform.PreferFlow;
            _settingsSliders.Children.Add(tabPage);

            _titleSelection = new FlowLayoutPanel();
            _titleSelection.Anchor = AnchorStyle.Bottom;
            _titleSelection.Dock = DockStyle.Top;
            _titleSelection.Size = new Size(200, 30);
            _titleSelection.FlowDirection = FlowDirection.LeftToRight;
            _titleSelection.WidthTransform = DimensionTransform.Manual;
            _titleSelection.Children.Add(new Label(Appearances.WindowHeader)
            {
                Text = "Title",
                Size = new Size(200, 30),
                ForeColor = Colors.White,
                Dock = DockStyle.Left,
                Font = Appearances.SongStd.Regular(22),
                TextAlign = Alignment.MiddleRight
            });

            tabPage.Children.Add(_titleSelection);

            var initialText = "";

            // Created with an empty handler. SetupTitleList sets its text and attaches
            // CurrentTitleClicked, so the button must exist before that call.
            _currentTitle = CreateButton(initialText, sender => { });

            _currentTitle.ForeColor = Colors.White;
            _currentTitle.Size = new Size(200, 30);
            _currentTitle.Margin = new Padding(15, 0, 0, 0);
            SetupTitleList(tabPage);

            _titleSelection.Children.Add(_currentTitle);
        }

        /// <summary>
        /// Rebuilds the list from the character's current titles before opening it, since they may
        /// have changed since SetupTitleList ran. The button is hidden at once and the list is
        /// shown by the next frame handler, not in this click.
        /// </summary>
        void CurrentTitleClicked(Control sender)
        {
            if (_titleList != null)
            {
                titles.Clear();
                titles.Add(new TitleDto()
                {
                    Text = "",
                    Type = CharacterTitleType.None
                }); // Add default no title option
                foreach (TitleDto title in _dataSource.General.Titles)
                {
                    if (!titles.Contains(title))
                        titles.Add(title);
                }

                _titleList.Items = new ObservableCollection<object>(
                    titles.Select(r => r.Text == "" ? "None" : r.Text).ToList());

                // Falls back to the first owned title when none is selected. The titles tab is
                // only built once Titles is non-empty, so the fallback has an entry then.
                var titleSelect = _dataSource.General.SelectedTitle ?? _dataSource.General.Titles.FirstOrDefault();
                _titleList.SelectedItem = titleSelect.Text == "" ? "None" : titleSelect.Text;
                _currentTitle.Text = _titleList.SelectedItem.ToString();

                _currentTitle.Visible = false;
                BattleEvent.BattleFrameStarted(ShowTitleListOnFrame, true);
            }
        }

        void SetupTitleList(Control our_parent)
        {
            _titleList = new ListBox(new RegionAppearance());

            titles.Add(new TitleDto()
            {
                Text = "",
                Type = CharacterTitleType.None
            }); // Add default no title option
            foreach (TitleDto title in _dataSource.General.Titles)
            {
                if (!titles.Contains(title))
                    titles.Add(title);
            }

            // The list is at least three rows of 22 units tall, plus 50. Five entries give 50 + 5
            // * 22 = 160, and the list is shifted by (100, 20 + 5 * 11 = 75) from its MiddleRight
            // placement.
            int height = Math.Max(titles.Count, 3);
            _titleList.Size = new Size(100, 50 + height * 22);
            _titleList.Font = Appearances.SongStd.Regular(22);
            _titleList.Visible = false;
            _titleList.Anchor = AnchorStyle.Top; // So it opens upwards
            our_parent.Children.Add(_titleList, Alignment.MiddleRight);
            _titleList.Position += new Point(100, 20 + height * 11); // Move abovethe selection box

            _titleList.Items = new ObservableCollection<object>(
                titles.Select(r => r.Text == "" ? "None" : r.Text).ToList());

            var titleSelect = _dataSource.General.SelectedTitle ?? _dataSource.General.Titles.FirstOrDefault();
            _titleList.SelectedItem = titleSelect.Text == "" ? "None" : titleSelect.Text;
            _currentTitle.Text = _titleList.SelectedItem.ToString();

            // Picking an entry hides the list and leaves restoring the button and saving the title
            // to HideTitleListOnFrame.
            _titleList.SelectionChanged += l =>
            {
                _titleList.Visible = false;
                BattleEvent.BattleFrameStarted(HideTitleListOnFrame, true);
            };

            // Removing the handler first keeps a single subscription if this method runs again for
            // the same button.
            _currentTitle.Click -= CurrentTitleClicked;
            _currentTitle.Click += CurrentTitleClicked;
        }

        /// <summary>
        /// Runs on each battle frame while registered. Once titles are present, it builds the tab
        /// and passes itself to BattleEvent.BattleFrameStarted with false.
        /// </summary>
        private void InitialiseTitlesWhenLoaded(float time)
        {
            if (_dataSource.General.Titles != null && _dataSource.General.Titles.Count > 0)
            {
                InitTabPageForTitleSelection();
                BattleEvent.BattleFrameStarted(InitialiseTitlesWhenLoaded, false);
            }
        }

        private void ShowTitleListOnFrame(float time)
        {
            // Passes itself with false before showing the list, the same pattern the hide handler
            // uses.
            BattleEvent.BattleFrameStarted(ShowTitleListOnFrame, false);
            _titleList.Visible = true;
        }

        private void HideTitleListOnFrame(float time)
        {
            BattleEvent.BattleFrameStarted(HideTitleListOnFrame, false);
            _currentTitle.Visible = true;
            // The list's selection wins. If nothing is selected, the button text is mapped back
            // (None to empty) and selected in the list. The result is saved immediately, without
            // waiting for Done.
            if (_titleList.SelectedItem != null)
                _currentTitle.Text = _titleList.SelectedItem.ToString() == "" ? "None" : _titleList.SelectedItem.ToString();
            else if (_currentTitle.Text != null)
                _titleList.SelectedItem = _currentTitle.Text == "None" ? "" : _currentTitle.Text;

            SaveTitleChange();
        }

        /// <summary>
        /// Builds a label styled as a small HUD button. The handler is attached to Click and the
        /// label is returned without being placed.
        /// </summary>
        Label CreateButton(string text, ControlEventHandler action)
        {
            Label button = new Label(Appearances.HudButtonSmall)
            {
                Text = text,
                Margin = new Padding(5f, 0f, 5f, 0f),
                Size = new Size(200f, 40f)
            };

            button.Click += action;

            return button;
        }

        /// <summary>
        /// Runs when the tab changes, and once at the end of InitTabPagesWithSliders with a null
        /// sender. For slider-group tabs it sets the preview's bounding volume to that group and
        /// re-syncs the slider positions from _customisationData without touching the feature
        /// sliders.
        /// </summary>
        void SettingsSlidersActiveTabChanged(Control sender)
        {
            if (_settingsSliders.ActiveTabPage == null || _settingsSliders.ActiveTabPage.Tag as string == TABPAGE_TAG_VOICE)
                return;

            _facePreview.Model.BoundingVolume = BodyMorphData.SliderGroups[_settingsSliders.ActiveTabPage.Tag as string];

            UpdateSliders(false);
        }

        /// <summary>
        /// Done commits the morph and features, then the voice preset. Reset reloads the saved
        /// character, and Random changes only the preview until Done is pressed.
        /// </summary>
        FlowLayoutPanel CreateActionsPanel()
        {
            FlowLayoutPanel actionPanel = new FlowLayoutPanel();
            actionPanel.Size = new Size(0f, Appearances.HudButtonSmall.Control.Default.Height);
            actionPanel.Dock = DockStyle.Bottom;
            actionPanel.Margin = new Padding(0f, 10f, 0f, 0f);
            actionPanel.FlowDirection = FlowDirection.RightToLeft;

            Button randomButton = new Button(Appearances.HudButtonSmall);
            randomButton.Text = "Random";
            randomButton.Click += (sender) =>
            {
                RandomClick();
            };

            Button resetButton = new Button(Appearances.HudButtonSmall);
            resetButton.Text = "Reset";
            resetButton.Margin = new Padding(5f, 0f, 0f, 0f);
            resetButton.Click += (sender) =>
            {
                ResetToCharacter();
            };

            Button doneButton = new Button(Appearances.HudButtonSmall);
            doneButton.Text = "Done";
            doneButton.Margin = new Padding(5f, 0f, 0f, 0f);
            doneButton.Click += (sender) =>
            {
                // SaveMorph runs first: it respawns the barracks agent and shows the character
                // screen before the voice preset is written.
                SaveMorph();
                SaveVoicePreset();
            };

            actionPanel.Children.Add(randomButton, resetButton, doneButton);

            return actionPanel;
        }

        void InitCustomisationValues()
        {
            // _customisationData starts from the saved morph bytes, which may be null when there
            // is no data source, and _temporaryData starts from an empty string. UpdateSliders
            // later replaces the temporary bytes with a clone.
            _customisationData = new AgentBodyMorph(_dataSource ?.General.Morph);

            if (_dataSource?.General.Morph != null)
            {
                DebugMessage.List("load", System.Text.Encoding.UTF8.GetString(_customisationData.Values));
            }

            _temporaryData = new AgentBodyMorph("");

            _facePreview = new ModelBox();
            _facePreview.UnlockRotation = true;
            _facePreview.Dock = DockStyle.Fill;
            _facePreview.RotateX = true;

            // Create the part-only model (non-animated) and save it, this will be the one we copy from as needed
            baseModel = new Model(); // Base to copy from
            baseModel.AddLod(new Vector2(0f, 100000f));// Has to be a huge value otherwise the model will pop in and out of the toolbox seemlessly if the user changes LoD

            Dictionary<BodyParts, AbstractBodyPart> body_parts = new Dictionary<BodyParts, AbstractBodyPart>
            {
                [BodyParts.Hands] = new HandsBodyPart(),
                [BodyParts.Head] = new HeadBodyPart(),
                [BodyParts.Legs] = new LegsBodyPart(),
                [BodyParts.Feet] = new FeetBodyPart(),
                [BodyParts.Torso] = new TorsoBodyPart(),
            };
            // Every LOD 0 part of every model of the five body parts is copied, with its material,
            // into baseModel's single LOD. These unmorphed meshes are the source for every later
            // morph, and their order defines the base part indices that UpdateModel uses.
            foreach (var body_part in body_parts.Values)
            {
                foreach (var model in body_part.GetModels())
                {
                    List<Mesh> parts = model.GetParts(0).ToList();
                    for (int j = 0; j < parts.Count; j++)
                        baseModel.AddPart(0, parts[j], model.GetMaterial(0, j), ~0u);
                }
            }


            // Initialize the model (this is the one we'll actually be using)
            _facePreview.Model = Assets.GetCopy(baseModel);

            // The preview runs on a copy of baseModel, so editing the preview never alters
            // baseModel. The first SliderGroups entry sets the initial bounding volume, and the
            // view is tilted by pi/5, which is 36 degrees.
            _facePreview.Model.BoundingVolume = BodyMorphData.SliderGroups.First().Value;
            _facePreview.Transform = _facePreview.Transform.RotateUp((float)Math.PI / 5);
        }

        /// <summary>
        /// Rebuilds feature_refs from the character's saved VisualFeatures. For each group, a saved
        /// name that matches an option key selects that option. A group with no match, or with no
        /// saved list at all, falls back to its first option. Dictionary.Add throws if two saved
        /// names fall into one group, so at most one per group is expected.
        /// </summary>
        void GetDataSourceFeatures()
        {
            // _dataSource must be non-null here, unlike in InitCustomisationValues, which allows
            // null.
            var characters_features = _dataSource.General.VisualFeatures;
            feature_refs = new Dictionary<string, KeyValuePair<string, string>>();
            foreach (var features in BodyMorphData.FaceFeatures)
            {
                if (characters_features != null)
                {
                    for (int i = 0; i < characters_features.Count; i++)
                    {
                        var feature = characters_features[i];
                        for (int j = 0; j < features.Value.Count(); j++)
                        {
                            if (characters_features[i] == features.Value.ElementAt(j).Key)
                            {
                                feature_refs.Add(features.Key, features.Value.ElementAt(j));
                                break;
                            }
                        }
                    }
                    if (!feature_refs.Any(arg => arg.Key == features.Key))
                    {
                        feature_refs.Add(features.Key, features.Value.ElementAt(0));
                    }
                }
                else
                {
                    feature_refs.Add(features.Key, features.Value.ElementAt(0));
                }
            }
        }

        /// <summary>
        /// Picks one option per group with _random.Next(count), replacing feature_refs.
        /// RefreshFeatureSliders moves the sliders to match afterwards.
        /// </summary>
        void RandomizeFeatures()
        {
            feature_refs = new Dictionary<string, KeyValuePair<string, string>>();
            foreach (var features in BodyMorphData.FaceFeatures)
            {
                int randomFeatureIndex = _random.Next(features.Value.Count);
                feature_refs.Add(features.Key, features.Value.ElementAt(randomFeatureIndex));
            }
        }

        /// <summary>
        /// Returns the chosen option keys in feature_refs order, leaving out any key that is None.
        /// This is the list SaveMorph stores.
        /// </summary>
        List<string> FeatureList()
        {
            List<string> features_list = new List<string>();
            for (int i = 0; i < feature_refs.Count(); i++)
            {
                if (feature_refs.ElementAt(i).Value.Key != "None")
                {
                    features_list.Add(feature_refs.ElementAt(i).Value.Key);
                }

            }
            return features_list;
        }

        int baseParts = 0;

        /// <summary>
        /// Fully rebuilds the preview's parts. Every LOD is removed and one LOD covering 0 to 100
        /// is added. The base meshes are morphed with _temporaryData and appended in baseModel
        /// order, and the feature parts follow. UpdateModel, by contrast, only re-morphs in place.
        /// </summary>
        void CreateModel()
        {
            // Work on the preview model
            Model model = _facePreview.Model;

            // Clear any LoDs
            int lod = model.LodCount;
            // Counting down keeps each index valid as the LOD list shrinks.
            while (lod-- > 0)
                model.RemoveLod(lod);

            // Create a new LoD
            model.AddLod(new Vector2(0f, 100f));

            // Take the meshes from the base model, modify them, then add them back in as parts to the model LoD.
            for (int i = 0; i < baseModel.GetPartCount(0); ++i)
                model.AddPart(0, _temporaryData.GetBodyMorphModel(baseModel).GetMesh(0, i), baseModel.GetMaterial(0, i), ~0u);

            // Store how many of these base parts we have, for future detaching and re-attaching of parts, saves recalcing it
            baseParts = model.GetPartCount(0);

            // Get our feature choices and add them to the model
            AddModelFeatures(model);

            _facePreview.Model = model;
        }

        /// <summary>
        /// The body part objects are created fresh on each call. Each one's
        /// GetFeatureModels(feature_refs) yields the models for the chosen options, and their LOD 0
        /// parts are morphed with _temporaryData and appended after the base parts; UpdateModel
        /// relies on that order when stripping them.
        /// </summary>
        void AddModelFeatures(Model model)
        {
            // Our feature models are stored in each body part class, we'll need to iterate them all and their models and add whatever we need to our model
            Dictionary<BodyParts, AbstractBodyPart> body_parts = new Dictionary<BodyParts, AbstractBodyPart>
            {
                [BodyParts.Hands] = new HandsBodyPart(),
                [BodyParts.Head] = new HeadBodyPart(),
                [BodyParts.Legs] = new LegsBodyPart(),
                [BodyParts.Feet] = new FeetBodyPart(),
                [BodyParts.Torso] = new TorsoBodyPart(),
            };

            // Iterate each body part
            foreach (var body_part in body_parts.Values)
            {
                // Iterate each models in the body part
                foreach (var mod in body_part.GetFeatureModels(feature_refs))
                {
                    // Iterate each part in the model (skip LoD 1 as the base model only holds a single LoD atm)
                    for (int j = 0; j < mod.GetPartCount(0); j++)
                    {
                        // GetBodyMorphModel takes the whole feature model and only mesh j of its
                        // LOD 0 is kept, so the morph is computed once per part.
                        Mesh part = _temporaryData.GetBodyMorphModel(mod).GetMesh(0, j);

                        int partsCount = model.GetPartCount(0);

                        // Add the morphed part, to the model copy
                        model.AddPart(0, part, mod.GetMaterial(0, j), ~0u);
                    }
                }
            }
        }

        /// <summary>
        /// Removes LOD 0 parts whose Path contains the value string of any chosen option.
        /// </summary>
        void RemoveFeatures(Model model)
        {
            if (feature_refs == null)
                return; // Safety check

            List<Mesh> parts = model.GetParts(0).ToList();
            for (int i = 0; i < parts.Count(); i++)
            {
                if (parts[i].Path != null)
                {
                    if (feature_refs.Any(a => parts[i].Path.Contains(a.Value.Value)))
                    {
                        model.RemovePart(0, i);
                    }
                }
            }
        }

        /// <summary>
        /// Randomises the working bytes with SetRandom(0.25f) and saves them straight away through
        /// SaveMorph, bypassing the sliders.
        /// </summary>
        public void RandomizeForGeneration()
        {
            _temporaryData.SetRandom(0.25f);
            SaveMorph();
        }

        /// <summary>
        /// Cheaper refresh than CreateModel. The base parts are re-morphed in place from their base
        /// meshes, matched by Guid, then every part after them is removed and the current features
        /// are re-added. Example: 12 base parts and 3 feature parts give 15, and the loop below
        /// removes index 12 three times.
        /// </summary>
        void UpdateModel()
        {
            // Work on the preview model
            Model model = _facePreview.Model;

            // The model has its original parts + any added from featires, so only remorph the base parts, until we get to the total base parts count
            for (int i = 0; i < model.GetPartCount(0); i++)
            {
                // Only indices below the base count are base parts. Anything above is a feature
                // part and is not morphed here.
                if (i < baseModel.GetPartCount(0))
                    _temporaryData.UpdateBodyMorph(baseModel.GetMesh(0, i).Guid, model.GetMesh(0, i));
            }

            // The model has its original parts + any added from features,
            // so remove all since the base parts count, then re-add selected features below.
            while (model.GetPartCount(0) > baseModel.GetPartCount(0))
            {
                // Always removing the first index past the base parts keeps the base parts in
                // place while the feature tail shrinks.
                model.RemovePart(0, baseModel.GetPartCount(0));
            }

            // Get our feature choices and add them to the model
            AddModelFeatures(model);
            _facePreview.Model = model;
        }

        void SaveMorph()
        {
            // Saves _temporaryData, the clamped working bytes, with the selected feature keys. If
            // SetMorph raises a Morph change, DataSourcePropertyChanged also resets the screen
            // from the saved data.
            var selectedFeatures = this.FeatureList();

            DebugMessage.List("save", Convert.ToBase64String(_temporaryData.Values));
            DataSource.SetMorph(_temporaryData.Values, selectedFeatures);

            // The live agent is respawned only when the game is a BarracksGameMode.
            if (BelroTo.Game is BarracksGameMode)
            {
                ((BarracksGameMode) BelroTo.Game).ReSpawnAgent();
            }

            My.Barracks.ShowCharacterScreen();
            // feature_refs is rebuilt from the now saved features before UpdateModel refreshes the
            // preview.
            GetDataSourceFeatures();
            UpdateModel();
        }

        void SaveVoicePreset()
        {
            // The config is written and saved, and the sound rules reinitialised, only when the
            // checked preset differs. First throws if no voice box is checked, as when the
            // configured preset matches none of the three.
            string originalPreset = ManualConfig.MyConfig.VoicePreset;
            string selectedPreset = (string)_voiceBoxes.First(box => box.Checked).Tag;

            if (originalPreset != selectedPreset)
            {
                ManualConfig.MyConfig.VoicePreset = selectedPreset;
                ManualConfig.SaveConfig();

                SoundSystem.InitializeSoundRulesAndTriggers();
            }
        }

        public void SaveTitleChange()
        {
            // None maps back to empty text. The lookup searches only the character's Titles, where
            // the added no-title entry is not present, so for None SetTitle receives null unless
            // some title has empty text.
            var title_text = _currentTitle.Text == "None" ? "" : _currentTitle.Text;
            DataSource.SetTitle(_dataSource.General.Titles.Where(t => t.Text == title_text).FirstOrDefault());
        }

        /// <summary>
        /// Discards edits by reloading _customisationData from the saved morph. It then re-syncs
        /// the sliders, rebuilds feature_refs and the morph, runs a full CreateModel, and checks
        /// the configured voice box; if no box matches, the voice boxes are left as they are.
        /// </summary>
        void ResetToCharacter()
        {
            _customisationData = new AgentBodyMorph(_dataSource ?.General.Morph);

            UpdateSliders();
            GetDataSourceFeatures();
            _temporaryData.CreateMorph();
            CreateModel();
            
            foreach (RadioBox box in _voiceBoxes)
            {
                if (box.Tag as string == ManualConfig.MyConfig.VoicePreset)
                {
                    box.Checked = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Central re-sync. It clones _customisationData into _temporaryData, so the working copy
        /// never shares the edited array. Each slider type then reads its raw value, applies its
        /// limits, shows the result and writes the adjusted byte into _temporaryData. With
        /// update_features false, the face-feature sliders keep their positions.
        /// </summary>
        void UpdateSliders(bool update_features = true)
        {
            _temporaryData.Values = (byte[])_customisationData.Values.Clone();
            for (int i = 0; i < BodyMorphData.CustomisationSliders.Count; ++i)
            {
                BodyMorphSlider sliderData = BodyMorphData.CustomisationSliders[i];
                // Tabs and panels are found by Tag: the category for the tab, Name for the panel,
                // and Name plus Sub for the Multi second row. First throws if any of them is
                // missing.
                Sdk.Gui.Control tab = _settingsSliders.Children.First(e => (string)e.Tag == sliderData.Category);
                Sdk.Gui.Panel sliderPanel = tab.Children.First(e => (string)e.Tag == sliderData.Name) as Sdk.Gui.Panel;

                Sdk.Gui.Panel subSliderPanel = null;
                if (sliderData.Type == BodyMorphSlider.BodyMorphSliderType.Multi)
                    subSliderPanel = tab.Children.First(e => (string)e.Tag == $"{sliderData.Name}Sub") as Sdk.Gui.Panel;

                switch (sliderData.Type)
                {
                    case BodyMorphSlider.BodyMorphSliderType.Color:
                    {
                        break;
                    }
                    case BodyMorphSlider.BodyMorphSliderType.Single:
                    {
                        UpdateSingleSlider(i, sliderPanel);
                        break;
                    }
                    case BodyMorphSlider.BodyMorphSliderType.Dual:
                    {
                        UpdateDualSlider(i, sliderPanel);
                        break;
                    }
                    case BodyMorphSlider.BodyMorphSliderType.Triangle:
                    {
                        UpdateTriangleSlider(i, sliderPanel);
                        break;
                    }
                    case BodyMorphSlider.BodyMorphSliderType.Multi:
                    {
                        UpdateMultiSlider(i, sliderPanel, subSliderPanel);
                        break;
                    }
                }
            }

            if (update_features)
                UpdateSlidersForVisualFeatures();
        }

        /// <summary>
        /// GetLimit returns fractions of the slider range, computed from _temporaryData, which
        /// earlier sliders in this pass may already have clamped. Example: a range of 0 to 255 with
        /// limit (0.2, 0.8) allows 51 to 204. A stored 230 then shows as 204 and 204 goes to
        /// _temporaryData, while _customisationData keeps 230.
        /// </summary>
        void UpdateSingleSlider(int sliderIndex, Sdk.Gui.Panel sliderPanel)
        {
            int charValue = GetCharacterValue(sliderIndex);
            Slider slider = sliderPanel.Children[1] as Slider;
            Vector2 limit = BodyMorphData.CustomisationSliders[sliderIndex].GetLimit(_temporaryData.Values);

            slider.Enabled = false;
            slider.Value = (int)Mathf.Clamp(charValue,
                slider.Minimum + (slider.Maximum - slider.Minimum) * limit.X,
                slider.Minimum + (slider.Maximum - slider.Minimum) * limit.Y);

            slider.Enabled = true;

            SetTempCharacterValue(sliderIndex, slider.Value);
        }

        /// <summary>
        /// Range 0 to 255 in whole steps, one byte per slider. Each drag writes the byte through
        /// SetCharacterValue, which re-syncs every slider and rebuilds the preview.
        /// </summary>
        void InitSingleSlider(int sliderIndex, Sdk.Gui.Panel sliderPanel)
        {
            // Get active slider value
            int charValue = GetCharacterValue(sliderIndex);

            // Initialize slider and set limits
            Slider slider = new Slider(Appearances.Slider);
            slider.Size = new Size(CHARACTER_SLIDER_WIDTH, CHARACTER_OPTION_HEIGHT);
            slider.Position = new Point(CHARACTER_SLIDER_POSITION, 0f);
            slider.Minimum = 0f;
            slider.Maximum = 255f;
            slider.Value = charValue;
            slider.SmallChange = 1f;
            slider.Snap = 1f;
            slider.ValueChanged += sender =>
            {
                float value = ((Slider)sender).Value;
                SetCharacterValue(sliderIndex, value);
            };

            // Add slider to panel
            sliderPanel.Children.Add(slider);
        }

        /// <summary>
        /// Three bytes that share a budget of 255. When their sum exceeds it, they are passed to
        /// MathHelper.NormalizeToSum with 255 before being shown and copied to _temporaryData.
        /// _customisationData keeps the raw values.
        /// </summary>
        void UpdateTriangleSlider(int sliderIndex, Sdk.Gui.Panel sliderPanel)
        {
            // Get active slider values
            var comp = Enumerable.Range(0, 3).Select(x => GetCharacterValue(sliderIndex, x)).ToList();

            if (comp.Sum() > 255)
                MathHelper.NormalizeToSum(comp, 255);

            for (int i = 0; i < 3; ++i)
            {
                int charValue = comp[i];
                // The sliders are children 1 to 3, after the label, in component order.
                Slider slider = sliderPanel.Children[1 + i] as Slider;

                // Set slider value
                slider.Enabled = false;
                slider.Value = charValue;

                slider.Enabled = true;

                SetTempCharacterValue(sliderIndex, charValue, i);
            }
        }

        void InitTriangleSlider(int sliderIndex, Sdk.Gui.Panel sliderPanel)
        {
            // The panel is three rows tall, and component i sits at row 2 - i, so component 0 is
            // the bottom row and component 2 the top. Example: i = 0 gives y = 24 * 2 = 48.
            sliderPanel.Size = new Size(sliderPanel.Size.Width, CHARACTER_OPTION_HEIGHT * 3);
            for (int i = 0; i < 3; ++i)
            {
                // Copied for the closure so each handler keeps its own component index instead of
                // the shared loop variable.
                int additionalIndex = i;
                // Get active slider value
                int charValue = GetCharacterValue(sliderIndex, i);

                // Initialize slider and set limits
                Slider slider = new Slider(Appearances.Slider);
                slider.Size = new Size(CHARACTER_SLIDER_WIDTH, CHARACTER_OPTION_HEIGHT);
                slider.Position = new Point(CHARACTER_SLIDER_POSITION, CHARACTER_OPTION_HEIGHT * (3 - (i + 1)));
                slider.Minimum = 0f;
                slider.Maximum = 255f;
                slider.Value = charValue;
                slider.SmallChange = 1f;
                slider.Snap = 1f;
                slider.ValueChanged += sender =>
                {
                    float value = ((Slider)sender).Value;
                    SetCharacterValue(sliderIndex, value, additionalIndex);
                };

                // Add slider to panel
                sliderPanel.Children.Add(slider);
            }
        }

        /// <summary>
        /// Byte 0 holds the sign, where any odd value counts as positive, and byte 1 holds the
        /// magnitude. The slider shows the signed value clamped by GetLimit over its -255 to 255
        /// range. Example: limit (0.25, 0.75) allows -127.5 to 127.5, so magnitude 200 with sign 0
        /// becomes -127 after the int cast, and bytes 0 and 127 go to _temporaryData.
        /// </summary>
        void UpdateDualSlider(int sliderIndex, Sdk.Gui.Panel sliderPanel)
        {
            // Get active slider values
            bool sign = GetCharacterValue(sliderIndex, 0) % 2 == 1;
            int charValue = GetCharacterValue(sliderIndex, 1);
            Slider slider = sliderPanel.Children[1] as Slider;
            Vector2 limit = BodyMorphData.CustomisationSliders[sliderIndex].GetLimit(_temporaryData.Values);

            slider.Enabled = false;
            slider.Value = (int)Mathf.Clamp(sign ? charValue : -charValue,
                slider.Minimum + (slider.Maximum - slider.Minimum) * limit.X,
                slider.Minimum + (slider.Maximum - slider.Minimum) * limit.Y);

            slider.Enabled = true;

            SetTempCharacterValue(sliderIndex, slider.Value > 0 ? 1 : 0, 0);
            SetTempCharacterValue(sliderIndex, Math.Abs(slider.Value), 1);
        }

        /// <summary>
        /// Here only a sign byte of exactly 1 counts as positive. Dragging writes sign 1 for values
        /// above 0 and sign 0 otherwise, so a value of 0 is stored as sign 0 with magnitude 0.
        /// </summary>
        void InitDualSlider(int sliderIndex, Sdk.Gui.Panel sliderPanel)
        {
            // Get active slider values
            bool sign = GetCharacterValue(sliderIndex, 0) == 1;
            int charValue = GetCharacterValue(sliderIndex, 1);

            // Initialize slider and set limits
            Slider slider = new Slider(Appearances.Slider);
            slider.Size = new Size(CHARACTER_SLIDER_WIDTH, CHARACTER_OPTION_HEIGHT);
            slider.Position = new Point(CHARACTER_SLIDER_POSITION, 0f);
            slider.Minimum = -255f;
            slider.Maximum = 255f;
            slider.Value = sign ? charValue : -charValue;
            slider.SmallChange = 1f;
            slider.Snap = 1f;
            slider.ValueChanged += sender =>
            {
                float value = ((Slider)sender).Value;
                SetCharacterValue(sliderIndex, value > 0 ? 1 : 0, 0);
                SetCharacterValue(sliderIndex, Math.Abs(value), 1);
            };

            // Add slider to panel
            sliderPanel.Children.Add(slider);
        }

        /// <summary>
        /// Byte 0 picks a morph name, wrapped modulo the number of names, and byte 1 is its amount.
        /// Example: four names and byte 6 give index 2, and that name replaces the Sub row's label.
        /// </summary>
        void UpdateMultiSlider(int sliderIndex, Sdk.Gui.Panel sliderPanel, Sdk.Gui.Panel subSliderPanel)
        {
            Slider slider = sliderPanel.Children[1] as Slider;
            slider.Enabled = false;
            slider.Value = GetCharacterValue(sliderIndex, 0) % BodyMorphData.CustomisationSliders[sliderIndex].AffectedMorphName.Length;
            slider.Enabled = true;
            SetTempCharacterValue(sliderIndex, slider.Value, 0);

            (subSliderPanel.Children[0] as Label).Text = BodyMorphData.CustomisationSliders[sliderIndex].AffectedMorphName[(int)slider.Value % BodyMorphData.CustomisationSliders[sliderIndex].AffectedMorphName.Length];

            slider = subSliderPanel.Children[1] as Slider;
            slider.Enabled = false;
            slider.Value = GetCharacterValue(sliderIndex, 1);
            slider.Enabled = true;
            SetTempCharacterValue(sliderIndex, slider.Value, 1);
        }

        /// <summary>
        /// The main slider steps through AffectedMorphName indices and writes byte 0. The sub
        /// slider in the Sub row writes byte 1, from 0 to 255. The initial main value is not
        /// wrapped here; UpdateSliders wraps it on the first sync.
        /// </summary>
        void InitMultiSlider(int sliderIndex, Sdk.Gui.Panel sliderPanel, Sdk.Gui.Panel subSliderPanel)
        {
            int charValue = GetCharacterValue(sliderIndex);
            string[] deformNames = BodyMorphData.CustomisationSliders[sliderIndex].AffectedMorphName;

            // Initialize slider and set limits
            Slider slider = new Slider(Appearances.Slider);
            slider.Size = new Size(CHARACTER_SLIDER_WIDTH, CHARACTER_OPTION_HEIGHT);
            slider.Position = new Point(CHARACTER_SLIDER_POSITION, 0f);
            slider.Minimum = 0f;
            slider.Maximum = deformNames.Length - 1;
            slider.Value = charValue;
            slider.SmallChange = 1f;
            slider.Snap = 1f;
            slider.ValueChanged += sender =>
            {
                float value = ((Slider)sender).Value;
                SetCharacterValue(sliderIndex, value);
            };

            charValue = GetCharacterValue(sliderIndex, 1);

            // Add slider to panel
            sliderPanel.Children.Add(slider);

            // Initialize slider and set limits
            Slider subSlider = new Slider(Appearances.Slider);
            subSlider.Size = new Size(CHARACTER_SLIDER_WIDTH, CHARACTER_OPTION_HEIGHT);
            subSlider.Position = new Point(CHARACTER_SLIDER_POSITION, 0f);
            subSlider.Minimum = 0f;
            subSlider.Maximum = 255f;
            subSlider.Value = charValue;
            subSlider.SmallChange = 1f;
            subSlider.Snap = 1f;
            subSlider.ValueChanged += sender =>
            {
                float value = ((Slider)sender).Value;
                SetCharacterValue(sliderIndex, value, 1);
            };

            // Add slider to panel
            subSliderPanel.Children.Add(subSlider);
        }

        /// <summary>
        /// Reads from _customisationData, the unclamped edited bytes. GetValueIndex maps a slider
        /// and component to a byte position.
        /// </summary>
        int GetCharacterValue(int sliderIndex, int additionalIndex = 0)
        {
            int valueIndex = BodyMorphData.CustomisationSliders[sliderIndex].GetValueIndex(additionalIndex);

            return _customisationData.Values[valueIndex];
        }

        /// <summary>
        /// Casting to byte holds the slider ranges' 0 to 255 values. The method then re-syncs every
        /// slider, since GetLimit is computed from the byte array, rebuilds the morph and updates
        /// the preview, so each drag step costs a full pass.
        /// </summary>
        void SetCharacterValue(int sliderIndex, float value, int additionalIndex = 0)
        {
            // Set character value
            int valueIndex = BodyMorphData.CustomisationSliders[sliderIndex].GetValueIndex(additionalIndex);
            _customisationData.Values[valueIndex] = (byte)value;

            var stopwatch = new Stopwatch();
            stopwatch.Start();
            // Update sliders
            UpdateSliders(false);

            stopwatch.Restart();

            // Update character
            {
                _temporaryData.CreateMorph();
            }

            stopwatch.Restart();
            {
                UpdateModel();
            }
            stopwatch.Restart();
        }

        /// <summary>
        /// Writes only the working copy. The Update*Slider methods use it to store clamped values
        /// without feeding them back into _customisationData.
        /// </summary>
        void SetTempCharacterValue(int sliderIndex, float value, int additionalIndex = 0)
        {
            // Set character value
            int valueIndex = BodyMorphData.CustomisationSliders[sliderIndex].GetValueIndex(additionalIndex);
            _temporaryData.Values[valueIndex] = (byte)value;
        }

        /// <summary>
        /// Randomises the edited bytes and the face features, then runs the same sync as a slider
        /// change plus RefreshFeatureSliders. Nothing is saved until Done.
        /// </summary>
        void RandomClick()
        {
            _customisationData.SetRandom();
            RandomizeFeatures();
            UpdateSliders(false);
            RefreshFeatureSliders();
            _temporaryData.CreateMorph();
            UpdateModel();
        }
    }
}
