using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Common.Common;
using BelroTo.Mod.Gui1;
using BelroTo.Mod.Systems.Barracks;
using BelroTo.Mod.Systems.MainMenu;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;
using System.Linq;
using Font = BelroTo.Sdk.Gui.Font;

namespace BelroTo.Mod
{
    /// <summary>
    /// Side-logging panel which logs user quest progress. 
    /// </summary>
    public class QuestSideLog : FlowLayoutPanel
    {
        /// <summary>
        /// Current instance of the side log
        /// </summary>
        public static QuestSideLog I;

        // max number of quests to be displayed
        private const int MAX_DISPLAYED_QUESTS = 3;

        // Offset heights for progress bars
        private const float HEIGHT_OFFSET = 250;

        /// <summary>
        /// Child widths use this unscaled value, while the panel's own Size multiplies it by
        /// ScaleFactor.
        /// </summary>
        private const float WIDTH = 350;

        /// <summary>
        /// Height of the whole panel in the collapsed view, when only the header is shown.
        /// </summary>
        private const float TITLE_HEIGHT = 35;

        private const float HEIGHT_PER_TITLE = 35;

        /// <summary>
        /// Used as the height of each quest name label.
        /// </summary>
        private const float HEIGHT_PER_OBJECTIVE = 30;

        /// <summary>
        /// Height of the spacer labels placed before, after and under each quest name.
        /// </summary>
        private const float QUEST_PADDING = 20;

        /// <summary>
        /// Serves both as the objective font size and as the height of one wrapped line of
        /// objective text.
        /// </summary>
        private const int OBJECTIVE_TEXT_SIZE = 25;

        /// <summary>
        /// Header label
        /// </summary>
        private Label _header;

        /// <summary>
        /// Whether the view is expanded
        /// </summary>
        private bool expanded_view;

        /// <summary>
        /// Whether the panel was hidden because there were no quests
        /// </summary>
        private bool hidden_empty;

        /// <summary>
        /// Gets the view state
        /// </summary>
        public bool ExpandedView => expanded_view;

        /// <summary>
        /// Labels on the display
        /// </summary>
        private Dictionary<QuestDto, QuestLabels> Labels = new Dictionary<QuestDto, QuestLabels>();

        /// <summary>
        /// Create a new quest side log
        /// </summary>
        public QuestSideLog()
        {
            // check if we're overriding an old one
            if (I != null)
            {
                // The previous instance is detached from the frame callback (false here, true for
                // this instance's registration at the end), from both quest events and from the
                // GUI, so only one panel reacts and draws.
                BattleEvent.GameFrameStarted(I.Update, false);
                BarracksSystem.Instance.QuestManager.OnQuestsUpdated -= I.UpdateQuests;
                BarracksSystem.Instance.QuestManager.OnQuestVisibilityChanged -= I.UpdateQuests;
                BelroTo.Game.NewGui.Children.Remove(I);
            }

            I = this;

            Anchor = AnchorStyle.Right | AnchorStyle.Top;
            Dock = DockStyle.None;
            WidthTransform = DimensionTransform.RelativeScaling;

            // header
            _header = new Label
            {
                Text = "QUESTS " + TextHelper.GetColor(new Sdk.Color(225, 91, 8)) + "[" + KeyBindingsScreen.GetKeyCodeString(MappedInputKey.Expand_Quests) + "] to expand",
                Appearance = Appearances.WindowHeader,
                ForeColor = Colors.White,
                Font = Appearances.SongStd.Bold(25),
                Size = new Size(WIDTH - 30, 40),
                BackColor = Color.Black.Alpha(0.7f),
                Dock = DockStyle.Left,
                TextAlign = Alignment.MiddleCenter,
                TextSizing = TextSizing.OneLine
            };
            // The header is the first child; RefreshQuests clears the children and re-adds it
            // first, so it stays on top.
            Children.Add(_header);

            // add to gui
            BelroTo.Game.NewGui.Add(this, Alignment.TopRight, new Padding(5, 5, 0, 0));

            // event registration
            BarracksSystem.Instance.QuestManager.OnQuestsUpdated += UpdateQuests;
            // Both quest changes and visibility changes go through the same parity check in
            // UpdateQuests.
            BarracksSystem.Instance.QuestManager.OnQuestVisibilityChanged += UpdateQuests;

            // The display is built here, before the frame callback is registered, so it starts in
            // the collapsed layout because expanded_view defaults to false.
            RefreshQuests();

            // update store
            BattleEvent.GameFrameStarted(Update, true);
        }

        /// <summary>
        /// Update. is actually only run when we need to toggle the quests window, everything else is event driven
        /// </summary>
        /// <param name="time"></param>
        public void Update(float time)
        {
            // expand quests
            if (MappedInputHandler.KeyClicked(MappedInputKey.Expand_Quests) && BarracksSystem.Instance.QuestManager.Quests.Count > 0)
            {
                // The key only opens or closes the list when quests exist.
                ToggleView();
            }

            // If all quests disappear while expanded, the panel is collapsed so the other message
            // panels are re-enabled; the two conditions can't both hold in one frame, so the view
            // never toggles twice.
            if (BarracksSystem.Instance.QuestManager.Quests.Count == 0 && expanded_view)
            {
                ToggleView();
            }
        }

        /// <summary>
        /// Toggle the view
        /// </summary>
        public void ToggleView()
        {
            // The flipped flag drives every branch below and the layout chosen by RefreshQuests.
            expanded_view = !expanded_view;

            if (BelroTo.Game.KillMessagesManager != null)
            {
                if (expanded_view)
                {
                    // While the list is expanded, kill messages and general client messages are
                    // disabled, and they are enabled again on collapse.
                    BelroTo.Game.KillMessagesManager.Disable();
                }
                else
                {
                    BelroTo.Game.KillMessagesManager.Enable();
                }
            }

            // disable general messages
            if (BelroTo.Game.GeneralClientMessages != null)
            {
                if (expanded_view)
                {
                    BelroTo.Game.GeneralClientMessages.Disable();
                }
                else
                {
                    BelroTo.Game.GeneralClientMessages.Enable();
                }
            }

            // close options if exist
            if (BelroTo.Game.VoiceCommands != null && expanded_view)
            {
                // The voice and emote menus are only closed when expanding; collapsing leaves them
                // alone.
                BelroTo.Game.VoiceCommands.CloseMenu();
            }

            // close emote menu if exist
            if (BelroTo.Game.EmoteCommands != null && expanded_view)
            {
                BelroTo.Game.EmoteCommands.CloseMenu();
            }

            // Every toggle rebuilds the display from scratch.
            RefreshQuests();
        }

        /// <summary>
        /// Update the quests if necessary
        /// </summary>
        public void UpdateQuests()
        {
            List<QuestDto> quests = BarracksSystem.Instance.QuestManager.Quests;

            var tracked_quests = BarracksSystem.Instance.QuestManager.TrackedQuests;

            // if quests do not have parity, recreate the whole thing
            if (!QuestsHaveParity(quests, tracked_quests))
            {
                // A full rebuild happens whenever the displayed set no longer matches the
                // manager's quests. In the collapsed view Labels is empty, so with any quests
                // present every update ends up here.
                RefreshQuests();
                return;
            }

            // run through quests and update progress
            foreach (var item in Labels)
            {

                // Completed entries have no progress to update.
                if (item.Value.Complete)
                {
                    continue;
                }

                // Quests are matched by type and difficulty rather than by reference. The parity
                // check above guarantees a match exists for every entry in Labels.
                var match = quests.Where(d => d.QuestType == item.Key.QuestType && d.Difficulty == item.Key.Difficulty).FirstOrDefault();

                List<QuestObjective> objectives = QuestData.GetObjectives(match.QuestType, match.Difficulty);
                List<int> max_progress = QuestData.GetMaxProgress(match.QuestType, match.Difficulty);

                for (int i = 0; i < match.ObjectiveProgress.Length; i++)
                {
                    // The progress is copied into the stored key so it mirrors the manager's
                    // latest values.
                    item.Key.ObjectiveProgress[i] = match.ObjectiveProgress[i];

                    Label objective_label = item.Value.Objectives[i];

                    string objective_desc = QuestData.ObjectiveDescriptions[objectives[i]];

                    // Only the progress cell ("[p/max] ") is rewritten. The description cell and
                    // the row heights worked out in RefreshQuests stay as they were.
                    objective_label.Text = TextHelper.GetColor(new Sdk.Color(255, 214, 0)) + "[" + match.ObjectiveProgress[i].ToString() + "/" + max_progress[i].ToString() + "] ";
                }
            }
        }

        // a quest has parity if tracked objectives + quest objective progresses match
        private bool QuestsHaveParity(List<QuestDto> quests, Dictionary<QuestType, bool> tracked_quests)
        {
            // check stale quests against new ones
            foreach (var item in Labels)
            {
                // The first pass fails if a displayed quest has vanished, changed completion or
                // changed tracking since the last rebuild. TrackedQuests must hold every quest
                // type, or the Dictionary indexer throws KeyNotFoundException.
                var match = quests.Where(q => q.QuestType == item.Key.QuestType && q.Difficulty == item.Key.Difficulty).FirstOrDefault();

                if (match == null)
                {
                    return false;
                }

                if (QuestIsComplete(match) != item.Value.Complete || tracked_quests[match.QuestType] != item.Value.Tracked)
                {
                    return false;
                }
            }

            // run through quests against stale quests
            for (int i = 0; i < Math.Min(quests.Count, MAX_DISPLAYED_QUESTS); i++)
            {
                // The second pass walks the manager's first three quests in their unsorted order.
                // Any of them that is missing from Labels, such as a completed or untracked quest,
                // makes parity fail.
                if (!Labels.Any(a => a.Key.QuestType == quests[i].QuestType && a.Key.Difficulty == quests[i].Difficulty))
                {
                    return false;
                }

                var match = Labels.Where(a => a.Key.QuestType == quests[i].QuestType && a.Key.Difficulty == quests[i].Difficulty).FirstOrDefault();

                if (QuestIsComplete(quests[i]) != match.Value.Complete || tracked_quests[quests[i].QuestType] != match.Value.Tracked)
                {
                    return false;
                }
            }

            // True means the cached labels can be updated in place.
            return true;
        }

        // wee little helper
        private bool QuestIsComplete(QuestDto q)
        {
            // A quest counts as complete only when every objective has reached its maximum, so a
            // quest with zero objectives is complete. ObjectiveProgress must have at least as many
            // entries as the objective list.
            bool is_complete = true;

            List<QuestObjective> objectives = QuestData.GetObjectives(q.QuestType, q.Difficulty);
            List<int> max_progress = QuestData.GetMaxProgress(q.QuestType, q.Difficulty);

            for (int i = 0; i < objectives.Count; i++)
            {
                if (q.ObjectiveProgress[i] < max_progress[i])
                {
                    is_complete = false;
                }
            }

            return is_complete;
        }

        /// <summary>
        /// Refresh the quest display
        /// </summary>
        public void RefreshQuests()
        {
            List<QuestDto> quests = BarracksSystem.Instance.QuestManager.Quests;

            var tracked_quests = BarracksSystem.Instance.QuestManager.TrackedQuests;

            // The current gamemode decides which quests are listed first.
            var current_gamemode_type = Gamemode.GetGamemodeServerType();

            // OrderBy on a bool puts false first, so quests whose primary mode equals the current
            // gamemode come first. Because OrderBy is stable, the rest keep their original order.
            // For example, with modes [other, current, none], the result is [current, other,
            // none].
            quests = quests.OrderBy(q => !QuestConstants.QuestPrimaryMode.ContainsKey(q.QuestType) || QuestConstants.QuestPrimaryMode[q.QuestType] != current_gamemode_type).ToList();

            // With no quests the panel is hidden and left untouched; it is shown again once
            // quests exist, while a panel hidden elsewhere (the raid end screen) stays hidden.
            if (quests.Count <= 0)
            {
                Visible = false;
                hidden_empty = true;
                return;
            }

            if (hidden_empty)
            {
                Visible = true;
                hidden_empty = false;
            }

            // remove existing numbers
            Children.Clear();

            // Clear removed the header too, so it is added back before any quest rows.
            Children.Add(_header);

            // Labels is rebuilt from empty, and in the collapsed view it stays empty.
            Labels.Clear();

            if (!expanded_view)
            {
                // The collapsed panel is just one header row tall.
                Size = new Size(WIDTH * ScaleFactor, TITLE_HEIGHT);

                _header.Text = "QUESTS " + TextHelper.GetColor(new Sdk.Color(225, 91, 8)) + "[" + KeyBindingsScreen.GetKeyCodeString(MappedInputKey.Expand_Quests) + "] to expand";
                _header.TextAlign = Alignment.MiddleCenter;
                _header.Padding = new Padding(0, 0, 0, 3);

                BelroTo.Game.NewGui.Children.Remove(this);
                // The panel is removed and re-added to move its anchor. Collapsed, it sits top
                // right; expanded, it moves to the top left below HEIGHT_OFFSET.
                BelroTo.Game.NewGui.Add(this, Alignment.TopRight, new Padding(5, 3, 0, 0));
                Invalidate();
                // don't display quest objectives
                return;
            }

            int quests_displayed = 0;
            int questline_progresses = 0;
            int labels = 0;
            int num_complete = 0;

            // All quests are walked, even past the display cap, so the completed count covers
            // every quest.
            for (int i = 0; i < quests.Count; i++)
            {
                QuestDto q = quests[i];

                QuestLabels ql = new QuestLabels();

                List<QuestObjective> objectives = QuestData.GetObjectives(q.QuestType, q.Difficulty);
                List<int> max_progress = QuestData.GetMaxProgress(q.QuestType, q.Difficulty);

                // save whether or not the quest is complete now
                ql.Complete = QuestIsComplete(q);

                // save whether or not the quest is tracked
                ql.Tracked = tracked_quests[q.QuestType];

                if (ql.Complete)
                {
                    // Completion is counted before the skip below, so completed quests show up in
                    // the header total even though they get no rows.
                    num_complete++;
                }

                // A quest is shown only if it is unfinished and tracked, and only the first three
                // that qualify, in sorted order, are shown.
                if (ql.Complete || !ql.Tracked || quests_displayed >= MAX_DISPLAYED_QUESTS)
                {
                    continue;
                }

                ql.Objectives = new Label[objectives.Count];

                string title = QuestData.QuestNames[q.QuestType];

                // spacer
                Label spacer = new Label
                {
                    Size = new Size(WIDTH, QUEST_PADDING),
                };
                Children.Add(spacer);


                // quest name
                Label quest_name_label = new Label()
                {
                    Text = title,
                    Appearance = Appearances.WindowHeader,
                    ForeColor = new Sdk.Color(225, 91, 8),
                    Font = Appearances.SongStd.Bold(25),
                    BackColor = Color.Black.Alpha(0.7f),
                    Size = new Size(WIDTH - 30, HEIGHT_PER_OBJECTIVE),
                    Dock = DockStyle.Left,
                    TextAlign = Alignment.Top,
                    TextSizing = TextSizing.OneLine,
                    Padding = new Padding(10, 0, 0, 3)
                };


                // daily quests add the name
                if (QuestConstants.Daily.DailyQuests.Contains(q.QuestType))
                {
                    // For daily quests, the difficulty name is added to the title in grey.
                    quest_name_label.Text += TextHelper.GetColor(new Sdk.Color(102, 102, 102)) + " " + QuestData.DifficultyNames[q.Difficulty];
                }

                // if completed, add the completed label
                if (ql.Complete)
                {
                    title += TextHelper.GetColor(new Sdk.Color(255, 214, 0)) + " [Done]";
                }

                Children.Add(quest_name_label);
                // The name label is kept with the objective cells in the QuestLabels entry.
                ql.Name = quest_name_label;

                questline_progresses++;

                // spacer
                Label spacer2 = new Label
                {
                    Size = new Size(320, QUEST_PADDING),
                    BackColor = Color.Black.Alpha(0.4f)
                };
                Children.Add(spacer2);

                Font objective_font = Appearances.SongStd.Regular(OBJECTIVE_TEXT_SIZE);

                // All progress prefixes of a quest are measured so its progress cells share one
                // column width, the widest plus 5. For example, widths of 40 and 52 give 57.
                float widest_progress = 0;
                for (int k = 0; k < objectives.Count; k++)
                {
                    QuestObjective objective = objectives[k];
                    int obj_progress = q.ObjectiveProgress[k];
                    int max_prog = max_progress[k];

                    string desc = QuestData.ObjectiveDescriptions[objective];
                    string progress = "[" + q.ObjectiveProgress[k].ToString() + "/" + max_progress[k] + "] ";
                    float w = objective_font.MeasureText(progress);

                    if (w + 5 > widest_progress)
                    {
                        widest_progress = w + 5;
                    }
                }

                // quest steps
                if (!ql.Complete)
                {
                    int objs_displayed_this_tick = 0;

                    for (int k = 0; k < objectives.Count; k++)
                    {
                        QuestObjective objective = objectives[k];
                        int obj_progress = q.ObjectiveProgress[k];
                        int max_prog = max_progress[k];

                        string objective_desc = QuestData.ObjectiveDescriptions[objective];
                        string objective_desc_full = "[" + q.ObjectiveProgress[k].ToString() + "/" + max_progress[k] + "] " + objective_desc;

                        // The description gets the rest of the 350 width after the progress column
                        // and 15 of margin.
                        float desc_width = WIDTH - widest_progress - 15;
                        // calc lines of wrapping
                        int lines_of_wrapping = ((int)Mathf.Floor(objective_font.MeasureText(objective_desc_full) * 0.95f / desc_width)) + 1; // add one for what's already taken

                        // Example: if widest_progress is 57, desc_width is 278. A full text
                        // measuring 500 gives floor(500 × 0.95 / 278) + 1 = 2 lines, so the row is
                        // 50 high. The measurement includes the progress prefix even though this
                        // cell shows only the description.
                        int desc_height = OBJECTIVE_TEXT_SIZE * Mathf.Max(lines_of_wrapping, 1);

                        // Each objective row is a panel that holds the progress cell and the
                        // description cell side by side.
                        Panel objectiveprogress_label = new Panel() { Size = new Size(WIDTH, desc_height), BackColor = Color.Black.Alpha(0.4f) };

                        var objectiveprogress_cell = new Label()
                        {
                            Text = TextHelper.GetColor(new Sdk.Color(255, 214, 0)) + "[" + q.ObjectiveProgress[k].ToString() + "/" + max_progress[k] + "] ",
                            Appearance = Appearances.WindowHeader,
                            ForeColor = Colors.DimWhite,
                            Font = objective_font,
                            Size = new Size(widest_progress, OBJECTIVE_TEXT_SIZE),
                            Padding = new Padding(10, 0, 0, 0),
                            TextSizing = TextSizing.CutOff,
                            TextAlign = Alignment.Top
                        };

                        var objectivedesc_cell = new Label
                        {
                            Text = TextHelper.GetColor(new Sdk.Color(255, 255, 255)) + objective_desc,
                            Appearance = Appearances.WindowHeader,
                            ForeColor = Colors.DimWhite,
                            Font = objective_font,
                            Size = new Size(WIDTH - widest_progress - 15, desc_height),
                            Padding = new Padding(10, 2, 0, 0),
                            TextSizing = TextSizing.CutOff,
                            TextAlign = Alignment.TopLeft,
                        };

                        // add to paper
                        objectiveprogress_label.Children.Add(objectiveprogress_cell, Alignment.TopLeft);
                        // The description is offset by the shared progress width, so descriptions
                        // line up across rows.
                        objectiveprogress_label.Children.Add(objectivedesc_cell, Alignment.TopLeft, new Padding(widest_progress, 0, 0, 0));

                        Children.Add(objectiveprogress_label);

                        // Objectives is indexed like the quest's objective list, so UpdateQuests
                        // can rewrite cell k from ObjectiveProgress[k].
                        ql.Objectives[k] = objectiveprogress_cell;

                        objs_displayed_this_tick++;

                        labels++;
                    }
                }

                quests_displayed++;
                // Only quests that got rows enter Labels, and this is the set the parity check
                // compares against.
                Labels.Add(q, ql);



                // spacer
                Label spacer3 = new Label
                {
                    Size = new Size(WIDTH, QUEST_PADDING),
                    BackColor = Color.Black.Alpha(0.4f)
                };
                Children.Add(spacer3);
            }

            // The expanded header drops the expand hint and shows the completed count, when there
            // is one.
            _header.Text = "QUESTS";
            _header.TextAlign = Alignment.TopCenter;

            if(num_complete > 0)
            {
                _header.Text += TextHelper.GetColor(new Sdk.Color(255, 214, 0)) + " [" + num_complete + " Completed]";
            }

            _header.Padding = new Padding(5, 0, 0, 0);

            // The expanded panel spans the full UI height, so the flow layout has room for every
            // quest row.
            Size = new Size(WIDTH * ScaleFactor, UI.Size.Y);

            BelroTo.Game.NewGui.Children.Remove(this);
            // Expanded, the panel is anchored top left, pushed down by HEIGHT_OFFSET scaled by
            // ScaleFactor.
            BelroTo.Game.NewGui.Add(this, Alignment.TopLeft, new Padding(5, HEIGHT_OFFSET * ScaleFactor, 0, 0));
            Invalidate();
        }

    }

    /// <summary>
    /// Quest-specific dynamic labels
    /// </summary>
    class QuestLabels
    {
        /// <summary>
        /// The quest's title label.
        /// </summary>
        public Label Name;

        /// <summary>
        /// Progress cells for each objective, in objective order, which UpdateQuests rewrites in
        /// place.
        /// </summary>
        public Label[] Objectives;

        /// <summary>
        /// Completion at the time of the last rebuild, which the parity check compares with the
        /// current state.
        /// </summary>
        public bool Complete;

        /// <summary>
        /// Tracking state at the time of the last rebuild; if it changes, the next update does a
        /// full rebuild.
        /// </summary>
        public bool Tracked;
    }
}
