    using System.Collections.Generic;
    using System.Linq;
    using BelroTo.Common.Battlegrounds.Dto;
    using BelroTo.Common.Common;
    using BelroTo.Mod;
    using BelroTo.Mod.Gui1;
    using BelroTo.Mod.Systems.Barracks;
    using BelroTo.Sdk;
    using BelroTo.Sdk.Gui;
    using BelroTo.Sdk.Internals;
    using System;
namespace BelroTo.Mod
{

    /// <summary>
    /// Builds a tab per quest from BarracksSystem.Instance.QuestManager, pads with empty tabs, then
    /// ends with an options tab holding the onboarding skip button. The whole tab set is rebuilt
    /// whenever the quest manager raises OnQuestsUpdated.
    /// </summary>
    class QuestsScreen : Control
    {
        private const float CHARACTER_CONTAINER_WIDTH = 820;
        private const float CHARACTER_OPTION_HEIGHT = 24;

        Panel _settingsWindow;
        TabControl _questTabs;
        Button SkipButton;
        Control FirstPage;
        /// <summary>
        /// Tab index at which the options tab sits when the quest tabs start at index 0.
        /// OnTabChanged compares the active index against it, so the padding loop in RefreshQuests
        /// must keep the options tab at this position.
        /// </summary>
        const int tabs_until_options = 13;
        const float segment_height = 150f;
        const float header_text_size = 30f;
        const float description_text_size = 28f;
        const float box_width = 460f;
        const float header_height = 50;
        const float l_padding = 10;
        const float b_padding = 3;
        private CharactersModel _dataSource { get => BarracksSystem.Instance.Characters; }

        List<Label> rewards_buttons = new List<Label>();

        public QuestsScreen()
        {
            _settingsWindow = new Panel();
            _settingsWindow.ControlStyle = Appearances.WindowThinBorderWithBar;
            _settingsWindow.Size = new Size(CHARACTER_CONTAINER_WIDTH, 100);
            _settingsWindow.Dock = DockStyle.Center;
            Label questLabel = new Label(Appearances.WindowHeader);
            questLabel.Text = "QUESTS";
            questLabel.Size = new Size(740, Appearances.WindowHeader.Control.Default.Height);
            questLabel.Dock = DockStyle.Top;

            _questTabs = new TabControl(Appearances.TabControlLeftForQuests);
            _questTabs.ShowDisabledTab = true;
            _questTabs.TabAlignment = TabAlignment.CenterLeft;
            _questTabs.Dock = DockStyle.Fill;
            _questTabs.Margin = new Padding(0, header_text_size, 50, 75);

            // Layout
            _settingsWindow.Children.Add(questLabel, _questTabs);
            Children.Add(_settingsWindow);

            // Put in Content
            RefreshQuests();
            // Subscribed after the first build, so every later quest update rebuilds all tabs from
            // scratch.
            BarracksSystem.Instance.QuestManager.OnQuestsUpdated += this.RefreshQuests;

        }

        protected void OnTabChanged(Control c)
        {
            // The skip button appears only on the options tab, and only while QuestProgress is not
            // negative. OnSkipTutorialQuestsClicked sets QuestProgress to -1, so after skipping,
            // the button stays hidden on every later tab change.
            SkipButton.Visible = _questTabs.ActiveTabIndex == tabs_until_options && BarracksSystem.Instance.QuestProgress >= 0;
        }

        public void RefreshQuests()
        {
            _questTabs.Children.Clear();
            var quests = BarracksSystem.Instance.QuestManager.Quests;
            // With no quests, a disabled "Congratulations!" tab is shown. The padding and options
            // tab are still added after it.
            if (quests.Count == 0)
            {
                FlowLayoutPanel notab = new FlowLayoutPanel();
                notab.FlowDirection = FlowDirection.TopDown;
                notab.WidthTransform = DimensionTransform.Fill;
                _questTabs.Children.Add(notab);
                Label completed_quest_text_control = new Label();
                completed_quest_text_control.Text = "You've completed all of your daily quests! Come back tomorrow for a new set.";
                completed_quest_text_control.Size = new Size(500, 50);
                completed_quest_text_control.Padding = new Padding(l_padding, 0, 0, 0);
                completed_quest_text_control.ForeColor = new Color(120, 120, 120);
                completed_quest_text_control.Font = Appearances.SongStd.Regular(30);
                completed_quest_text_control.Position = new Point(0, 0);
                completed_quest_text_control.TextSizing = TextSizing.AutoHeight;
                completed_quest_text_control.TextAlign = Alignment.MiddleLeft;
                var color = TextHelper.GetColor(new Color(255, 214, 000));
                notab.Text = $"{color}Congratulations!";
                notab.Enabled = false;
                notab.Children.Add(completed_quest_text_control);
            }
            var tracked = BarracksSystem.Instance.QuestManager.TrackedQuests;
            for (int i = 0; i < quests.Count; i++)
            {
                var questInfo = quests[i];
                var objs = QuestData.GetObjectives(questInfo.QuestType, questInfo.Difficulty);
                var max_progress = QuestData.GetMaxProgress(questInfo.QuestType, questInfo.Difficulty);
                // A quest counts as complete only when every objective has reached its target. A
                // quest with no objectives is therefore complete.
                var quest_completed = true;
                for (int j = 0; j < objs.Count; j++)
                {
                    // ObjectiveProgress and max_progress are indexed in the same order as objs, so
                    // each must have at least objs.Count entries.
                    if (questInfo.ObjectiveProgress[j] < max_progress[j])
                    {
                        quest_completed = false;
                    }
                }

                string quest_name;
                FlowLayoutPanel questsPanel = new FlowLayoutPanel();
                // The tab title is tinted gold when the quest is complete. The Tag keeps the plain
                // name without the color prefix.
                if (quest_completed)
                {
                    var color = TextHelper.GetColor(new Color(255, 214, 000));
                    quest_name = $"{color}{QuestData.QuestNames[questInfo.QuestType]}";
                    questsPanel.Text = quest_name;
                }
                else
                {
                    quest_name = $"{QuestData.QuestNames[questInfo.QuestType]}";
                    questsPanel.Text = quest_name;
                }
                questsPanel.Tag = QuestData.QuestNames[questInfo.QuestType];
                questsPanel.FlowDirection = FlowDirection.TopDown;
                questsPanel.WidthTransform = DimensionTransform.Fill;
                _questTabs.Children.Add(questsPanel);

                Label questHeader = new Label();
                questHeader.BackColor = Color.Black.Alpha(0.6f);
                questHeader.Text = $"{QuestData.QuestNames[questInfo.QuestType]}";
                // Only daily quests show their difficulty next to the name.
                if (QuestConstants.Daily.DailyQuests.Contains(questInfo.QuestType))
                {
                    questHeader.Text += TextHelper.GetColor(new Color(102, 102, 102)) + $" {QuestData.DifficultyNames[questInfo.Difficulty]}";
                }
                questHeader.Size = new Size(box_width, header_height);
                questHeader.ForeColor = new Color(225, 91, 8);
                questHeader.Padding = new Padding(l_padding, 0, 0, b_padding);
                questHeader.Font = Appearances.SongStd.Bold(header_text_size);
                questHeader.Position = new Point(0, 0);
                questHeader.TextSizing = TextSizing.Overflow;
                questHeader.TextAlign = Alignment.MiddleLeft;
                questsPanel.Children.Add(questHeader);

                Label questDescription = new Label();
                questDescription.Text = QuestData.QuestDescriptions[questInfo.QuestType];
                questDescription.Size = new Size(box_width, 90);
                questDescription.ForeColor = new Color(170, 170, 170);
                questDescription.Font = Appearances.SongStd.Regular(description_text_size);
                questDescription.Position = new Point(0, 0);
                questDescription.Margin = new Padding(0, 5, 0, 5);
                questDescription.Padding = new Padding(l_padding, 0, 0, 0);
                questDescription.TextSizing = TextSizing.AutoHeight;
                questDescription.TextAlign = Alignment.TopLeft;
                questDescription.AutoSize(false);
                questsPanel.Children.Add(questDescription);

                CheckBox trackedQuestCheck = new CheckBox(Appearances.CheckBox)
                {
                    Size = new Size(100, 40),
                    Text = "Track Quest",
                    Font = Appearances.SongStd.Regular(25),
                    ForeColor = new Color(170, 170, 170),
                    Padding = new Padding(5, 0, 0, 3),
                    Checked = tracked[questInfo.QuestType],
                    Tag = questInfo.QuestType
                };

                trackedQuestCheck.CheckedChanged += ToggleQuestTracked;
                questsPanel.Children.Add(trackedQuestCheck);

                Label progressHeader = new Label();
                progressHeader.Text = "Progress";
                progressHeader.BackColor = Color.Black.Alpha(0.6f);
                progressHeader.Padding = new Padding(l_padding, 0, 0, b_padding);
                progressHeader.Size = new Size(box_width, header_height);
                progressHeader.ForeColor = Color.White;
                progressHeader.Font = Appearances.SongStd.Bold(header_text_size);
                progressHeader.Position = new Point(0, 0);
                progressHeader.TextSizing = TextSizing.Overflow;
                progressHeader.TextAlign = Alignment.MiddleLeft;
                questsPanel.Children.Add(progressHeader);

                Panel objectivePanel = new Panel();
                objectivePanel.Size = new Size(box_width, 210);
                // Width of the widest "[progress/target] " prefix plus 5 px. Every description
                // starts at this x offset, so all objective texts line up in one column.
                var objective_number_size = 0f;
                var objectiveFont = Appearances.SongStd.Regular(25);
                for (int j = 0; j < objs.Count; j++)
                {
                    var objective = QuestData.ObjectiveDescriptions[objs[j]];
                    var progress = questInfo.ObjectiveProgress[j];
                    var targetProgress = max_progress[j];
                    string numberText = $"[{progress}/{targetProgress}] ";
                    var size = objectiveFont.MeasureText(numberText);
                    if (size + 5 > objective_number_size) objective_number_size = size + 5;
                }
                var heightPadding = 0f;
                for (int j = 0; j < objs.Count; j++)
                {
                    var objective = QuestData.ObjectiveDescriptions[objs[j]];
                    var progress = questInfo.ObjectiveProgress[j];
                    var targetProgress = max_progress[j];
                    var objectiveText = objective;
                    // Estimates wrapped line count from the text width, inflated by 5%, divided by
                    // the column width left after the prefix. For example, a text 900 px wide with
                    // an 80 px prefix gives floor(945 / 380) + 1 = 3 lines, so the label is 75 px
                    // tall.
                    int lines = (int)(Mathf.Floor(objectiveFont.MeasureText(objectiveText) * 1.05f / (box_width - objective_number_size))) + 1;

                    Label questObjective = new Label();
                    questObjective.Text = $"{TextHelper.GetColor(new Color(255, 214, 000))}[{questInfo.ObjectiveProgress[j]}/{max_progress[j]}] ";
                    questObjective.Size = new Size(header_height, 25);
                    questObjective.Padding = new Padding(l_padding, 0, 0, 0);
                    questObjective.Font = objectiveFont;
                    questObjective.Position = new Point(0, 0);
                    questObjective.TextSizing = TextSizing.AutoHeight;
                    questObjective.TextAlign = Alignment.MiddleLeft;

                    Label questObjectiveDescription = new Label();
                    questObjectiveDescription.Text = TextHelper.GetColor(Color.White) + objective;
                    questObjectiveDescription.Size = new Size(box_width - objective_number_size, 25 * lines);
                    questObjectiveDescription.Padding = new Padding(l_padding, 2, 0, 0);
                    questObjectiveDescription.Font = objectiveFont;
                    questObjectiveDescription.Position = new Point(0, 0);
                    questObjectiveDescription.TextSizing = TextSizing.AutoHeight;
                    questObjectiveDescription.TextAlign = Alignment.TopLeft;
                    // Each row's top is 10 px plus the heights of all earlier rows plus 5 px per
                    // earlier row. The prefix and its description share that top.
                    objectivePanel.Children.Add(questObjective, Alignment.TopLeft, new Padding(0, 10 + heightPadding + j * 5, 0, 0));
                    objectivePanel.Children.Add(questObjectiveDescription, Alignment.TopLeft, new Padding(objective_number_size, 10 + heightPadding + j * 5, 0, 0));
                    // Adds 25 px per line, matching the description label height set above.
                    heightPadding += lines * 25;
                }
                questsPanel.Children.Add(objectivePanel);

                Label rewardHeader = new Label();
                rewardHeader.Text = "Rewards";
                rewardHeader.Padding = new Padding(l_padding, 0, 0, b_padding);
                rewardHeader.BackColor = Color.Black.Alpha(0.6f);
                rewardHeader.Size = new Size(500, header_height);
                rewardHeader.ForeColor = Color.White;
                rewardHeader.Font = Appearances.SongStd.Bold(header_text_size);
                rewardHeader.Position = new Point(0, 0);
                rewardHeader.TextSizing = TextSizing.Overflow;
                rewardHeader.TextAlign = Alignment.MiddleLeft;
                questsPanel.Children.Add(rewardHeader);

                // The claim button starts disabled and is enabled only for a completed quest. Its
                // handler disables it again after a claim, so one build of the tab allows one
                // claim per click.
                Label button = new Label(Appearances.HudButtonSmallObviousDisabled);
                button.Text = "Claim Rewards";
                // OnQuestCompleteClicked casts this Tag back to QuestDto, so the Tag must stay the
                // quest's QuestDto.
                button.Tag = questInfo;
                button.Size = new Size(200, 40);
                button.Anchor = AnchorStyle.MiddleRight;
                button.Enabled = false;
                // ForceActiveTabs walks this list and uses each button's Parent, so every entry
                // must already be attached to a control.
                rewards_buttons.Add(button);
                button.Click += (sender) =>
                {
                    OnQuestCompleteClicked(sender);
                    button.Enabled = false;
                };
                button.Enabled = quest_completed;
                // Kept hidden until ForceActiveTabs re-attaches and shows it.
                button.Visible = false;
                rewardHeader.Children.Add(button, Alignment.MiddleRight, new Padding(0, 0, 25, 0));

                Label rewardListHeader = new Label();
                rewardListHeader.Text = "You will recieve:";
                rewardListHeader.Size = new Size(500, 35);
                rewardListHeader.Padding = new Padding(l_padding, 0, 0, 0);
                rewardListHeader.ForeColor = new Color(170, 170, 170);
                rewardListHeader.Font = Appearances.SongStd.Regular(description_text_size);
                rewardListHeader.Position = new Point(0, 0);
                rewardListHeader.TextSizing = TextSizing.Overflow;
                rewardListHeader.TextAlign = Alignment.MiddleLeft;
                questsPanel.Children.Add(rewardListHeader);

                Panel rewardsPanel = new Panel();
                rewardsPanel.Size = new Size(box_width, 130);
                var rewarditems = QuestData.GetQuestRewards(questInfo.QuestType, questInfo.Difficulty);
                for (int j = 0; j < rewarditems.Count; j++)
                {
                    Label itemReward = new Label();
                    itemReward.Text = rewarditems[j];
                    itemReward.Size = new Size(box_width, header_text_size);
                    itemReward.ForeColor = new Color(255, 214, 000);
                    itemReward.Padding = new Padding(l_padding, 0, 0, 0);
                    itemReward.Font = Appearances.SongStd.Regular(29);
                    itemReward.Position = new Point(0, 0);
                    itemReward.TextSizing = TextSizing.Overflow;
                    itemReward.TextAlign = Alignment.MiddleLeft;
                    // Reward lines are stacked 30 px apart from the top of the panel.
                    rewardsPanel.Children.Add(itemReward, Alignment.TopLeft, new Padding(0, j * 30, 0, 0));
                }
                questsPanel.Children.Add(rewardsPanel);

                Label note = new Label();
                note.Text = "This is a daily quest, you will recieve a new set of daily quests each day. \n\nYou must complete this quest outside of the Lobby.";
                note.Size = new Size(500, header_text_size);
                note.Padding = new Padding(l_padding, 0, 0, 0);
                note.ForeColor = new Color(120, 120, 120);
                note.Font = Appearances.SongStd.Regular(22);
                note.Position = new Point(0, 0);
                note.TextSizing = TextSizing.AutoHeight;
                note.TextAlign = Alignment.MiddleLeft;
                // The daily-quest note is hidden for onboarding quests.
                note.Visible = !QuestConstants.OnBoarding.OnboardingQuests.Contains(questInfo.QuestType);
                questsPanel.Children.Add(note);

                // Tab pages start hidden, and the tab control shows the active one.
                questsPanel.Visible = false;
                if (i == 0) { FirstPage = questsPanel; }
            }
            // Pads the tab list so the options tab lands at index tabs_until_options. With 5
            // quests, 8 empty tabs are added. With 13 or more quests the loop adds none.
            for (int i = 0; i < tabs_until_options - quests.Count; i++)
            {
                FlowLayoutPanel emptypanel = new FlowLayoutPanel();
                emptypanel.FlowDirection = FlowDirection.TopDown;
                emptypanel.WidthTransform = DimensionTransform.Fill;
                _questTabs.Children.Add(emptypanel);
                // Padding tabs are disabled and empty. ShowDisabledTab keeps their slots so the
                // options tab index stays fixed.
                emptypanel.Visible = false;
                emptypanel.Enabled = false;
            }
            FlowLayoutPanel optionspanel = new FlowLayoutPanel();
            optionspanel.Text = TextHelper.GetColor(GuiColor.Orange) + "Options";
            optionspanel.FlowDirection = FlowDirection.TopDown;
            optionspanel.WidthTransform = DimensionTransform.Fill;
            _questTabs.Children.Add(optionspanel);
            optionspanel.Visible = false;

            // The button is recreated on each rebuild, so OnTabChanged and
            // OnSkipTutorialQuestsClicked always act on the latest instance.
            SkipButton = new Button(Appearances.HudButtonSmall);
            SkipButton.Text = "Complete Quest";
            SkipButton.Margin = new Padding(header_height, 0, header_height, 0);
            SkipButton.Size = new Size(200, 40);
            SkipButton.Text = "Skip Onboarding Quests";
            SkipButton.Click += (sender) => { OnSkipTutorialQuestsClicked(this); };
            SkipButton.Visible = false;
            optionspanel.Children.Add(SkipButton);
            _questTabs.ActiveTabChanged += OnTabChanged;
            BattleEvent.TimedEvent(ForceActiveTabs, .1f, true);
        }
        /// <summary>
        /// Runs 0.1 s after a rebuild. It detaches and re-attaches each claim button on its reward
        /// header with a 5 px right padding, then makes it visible. Until this runs, the buttons
        /// built in RefreshQuests stay hidden.
        /// </summary>
        void ForceActiveTabs(float time)
        {
            for(int i = 0; i < rewards_buttons.Count; i++)
            {
                var parent = rewards_buttons[i].Parent;
                parent.Children.Remove(rewards_buttons[i]);
                parent.Children.Add(rewards_buttons[i], Alignment.MiddleRight, new Padding(0, 0, 5, 0));
                rewards_buttons[i].Visible = true;
            }
            // Schedules itself again with the last argument false, where RefreshQuests passes
            // true.
            BattleEvent.TimedEvent(ForceActiveTabs, .1f, false);
        }

        /// <summary>
        /// Completes the quest stored in the button's Tag and plays the earn-money sound.
        /// </summary>
        private void OnQuestCompleteClicked(Control button)
        {
            var info = (QuestDto)button.Tag;
            _dataSource.CompleteQuest(info);
            SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_earn_money"].GetSound());
        }

        private void ToggleQuestTracked(Control button)
        {
            var questType = (QuestType)button.Tag;
            BarracksSystem.Instance.QuestManager.ToggleTrackedQuest(questType);
        }

        /// <summary>
        /// Skips the onboarding quests, hides the button, and sets QuestProgress to -1 so
        /// OnTabChanged will not show the button again.
        /// </summary>
        private void OnSkipTutorialQuestsClicked(Control button)
        {
            _dataSource.SkipTutorialQuests();
            SkipButton.Visible = false;
            BarracksSystem.Instance.QuestProgress = -1;
        }
    }
}
