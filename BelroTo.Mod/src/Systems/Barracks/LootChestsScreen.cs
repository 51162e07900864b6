/*
 * Runs the barracks loot-chest panel: four chest buttons with counts, an open-all button, a list
 * of recently awarded items and a hint about the next chest level. A click on a chest with a count
 * above zero asks the characters model to open it. When rewards arrive in barracks mode, a chest
 * model is spawned in front of the agent, its lid animation plays after a delay, and the loot
 * notification is shown. Dismissing that notification removes the chest and clears the stored
 * rewards, which allows the next chest click. Any change to the general character data refreshes
 * the counts and the award list.
 */
using System;
using System.Collections.Generic;
using BelroTo.Sdk;
using BelroTo.Mod.GameModes.Barracks;
using BelroTo.Sdk.Gui;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Gui1;
using Color = BelroTo.Sdk.Color;
using Rarity = BelroTo.Common.Rarity;

namespace BelroTo.Mod.Systems.Barracks
{
    /// <summary>
    /// Displays the barracks lootchests screen.
    /// </summary>
    public class LootChestsScreen : Panel
    {
        /// <summary>
        /// Shows the player what loot he has recently received.
        /// </summary>
        LootNotification _notification;

        /// <summary>
        /// Hint line under the award list with the next level that grants a chest, or a retirement
        /// hint at level 50.
        /// </summary>
        Label _nextLootBox;

        /// <summary>
        /// Seconds between the rewards arriving and the lid animation starting; also part of the
        /// length of the agent's chest-opening action.
        /// </summary>
        const float OPENNING_TIME = 2.0f;

        const float GRACE_TIME = 2.0f;

        /// <summary>
        /// Reloaded from the game mode on each visibility change and each reward, so it may be null
        /// outside barracks mode.
        /// </summary>
        Agent _barracksAgent;

        /// <summary>
        /// Lid-opening animation; its duration is used both to play the lid and to size the agent's
        /// special action.
        /// </summary>
        AgentAction _openAnim;

        /// <summary>
        /// Read again on every access, so it always reflects the current barracks system
        /// characters.
        /// </summary>
        private CharactersModel _dataSource
        {
            get { return BarracksSystem.Instance.Characters; }
        }

        Button _allChestsButton;

        ChestButton _commonChestButton;

        ChestButton _uncommonChestButton;

        ChestButton _rareChestButton;

        ChestButton _royalChestButton;

        /// <summary>
        /// The width of the overall lootchest container.
        /// </summary>
        const float LOOT_CHESTS_CONTAINER_WIDTH = 720.0f;

        /// <summary>
        /// Holds the two chest rows, the open-all button, the divider, the award labels and the
        /// hint, in that order of insertion.
        /// </summary>
        FlowLayoutPanel _content;

        /// <summary>
        /// Instantiates the barracks's lootchest screen.
        /// </summary>
        /// <param name="manager">The GUI manager.</param>
        public LootChestsScreen(GuiManager manager)
        {
            Size = new Size(LOOT_CHESTS_CONTAINER_WIDTH, 550.0f);
            ControlStyle = Appearances.WindowThinBorderWithBar;

            var header = new Label(Appearances.WindowHeader);
            header.Text = "LOOT CHESTS";
            header.Size = new Size(640.0f, Appearances.WindowHeader.Control.Default.Height);
            header.Dock = DockStyle.Top;

            _content = new FlowLayoutPanel()
            {
                FlowDirection = FlowDirection.LeftToRightBottomToTop,
                WidthTransform = DimensionTransform.KeepChildWidthConstant,
                Margin = new Padding(30.0f),
                Dock = DockStyle.Fill
            };

            // Sized for ten entries, the same as the award labels built in Init_Loot.
            _notification = new LootNotification(10);
            _notification.Visible = false;
            // Dismissing the notification is the only shown path that clears _chest_entity and so
            // allows the next chest click.
            _notification.OnWindowDismissed += DestroyChest;

            _openAnim = Assets.Get<AgentAction>("/mod/props/Chests/chest_open_lid/open_chest");

            // The chest rows must be added to _content before Init_Loot adds the divider and
            // labels, because the flow panel lays children out in insertion order.
            Init_Chests();
            Init_Loot();

            // Any general data change, such as new awarded items or a level change, redraws counts
            // and award text.
            _dataSource.General.PropertyChanged += (sender, e) => UpdateScreen();

            // The notification is registered with the GUI manager rather than added as a child, so
            // it is centered on the screen and not placed inside this panel.
            manager.Add(_notification, Alignment.CenterMiddle);

            Children.Add(header, _content);
        }

        protected override void OnVisibleChanged(bool causedByParent)
        {
            // Refreshes before the base call so the content is current when it becomes visible.
            UpdateScreen();

            // Base call
            base.OnVisibleChanged(causedByParent);

            // Only in barracks mode: showing the screen puts the agent into an idle action, hiding
            // it restores the normal combat type.
            if (BelroTo.Game is BarracksGameMode)
            {
                _barracksAgent = ((BarracksGameMode)BelroTo.Game).GetAgent();
                if (_barracksAgent != null)
                {
                    if (Visible)
                    {
                        _barracksAgent.Get<HumanAgentData>().Combat.SpecificCombat.SetIdleAction(0, true);
                    }
                    else
                    {
                        _barracksAgent.Get<HumanAgentData>().Combat.SetCombatType();
                    }
                }
            }
        }

        void Init_Chests()
        {
            Label group1 = new Label();
            group1.Size = new Size(LOOT_CHESTS_CONTAINER_WIDTH, 225.0f);

            _commonChestButton = new ChestButton(Rarity.COMMON);
            _commonChestButton.Anchor = AnchorStyle.Center;
            // With a group width of 720, x becomes -halfWidth + 180 (a quarter of 720), and y is
            // (225 - height) / 2, which centers the button vertically in the 225-high row.
            _commonChestButton.Position =
                        new Point(-_commonChestButton.Size.Width / 2.0f + group1.Size.Width / 4,
                        -(_commonChestButton.Size.Height - group1.Size.Height )/ 2.0f);
            // Tilts the chest by half of 30 degrees around Z and back by the same amount around X.
            _commonChestButton.Transform = _commonChestButton.Transform.RotateZ(MathHelper.Rad30Degrees / 2.0f).RotateX(-MathHelper.Rad30Degrees / 2.0f);
            _commonChestButton.Click +=  sender => OnChestClicked(Rarity.COMMON);

            _uncommonChestButton = new ChestButton(Rarity.UNCOMMON);
            _uncommonChestButton.Anchor = AnchorStyle.Center;
            // Same layout as the common chest but at three quarters of the width: -halfWidth +
            // 540.
            _uncommonChestButton.Position =
                        new Point(-_commonChestButton.Size.Width / 2.0f + group1.Size.Width*3.0f / 4,
                        -(_uncommonChestButton.Size.Height - group1.Size.Height)/2.0f );
            _uncommonChestButton.Transform = _uncommonChestButton.Transform.RotateZ(MathHelper.Rad30Degrees / 2.0f).RotateX(-MathHelper.Rad30Degrees / 2.0f);
            _uncommonChestButton.Click +=  sender => OnChestClicked(Rarity.UNCOMMON);

            group1.Children.Add(_commonChestButton, _uncommonChestButton);

            Label group2 = new Label();
            group2.Size = new Size(LOOT_CHESTS_CONTAINER_WIDTH, 225.0f);

            _rareChestButton = new ChestButton(Rarity.RARE);
            _rareChestButton.Anchor = AnchorStyle.Center;
            // Second row repeats the first: rare at the quarter point, royal at three quarters.
            _rareChestButton.Position =
                        new Point(-_commonChestButton.Size.Width / 2.0f + group2.Size.Width / 4.0f,
                        -(_rareChestButton.Size.Height- group2.Size.Height) / 2.0f);
            _rareChestButton.Transform = _rareChestButton.Transform.RotateZ(MathHelper.Rad30Degrees / 2.0f).RotateX(-MathHelper.Rad30Degrees / 2.0f);
            _rareChestButton.Click +=  sender => OnChestClicked(Rarity.RARE);

            _royalChestButton = new ChestButton(Rarity.ROYAL);
            _royalChestButton.Anchor = AnchorStyle.Center;
            _royalChestButton.Position =
                        new Point(-_commonChestButton.Size.Width / 2.0f + group2.Size.Width * 3.0f / 4,
                        -(_royalChestButton.Size.Height - group2.Size.Height) / 2.0f);
            _royalChestButton.Transform = _royalChestButton.Transform.RotateZ(MathHelper.Rad30Degrees / 2.0f).RotateX(-MathHelper.Rad30Degrees / 2.0f);
            _royalChestButton.Click +=  sender => OnChestClicked(Rarity.ROYAL);

            group2.Children.Add(_rareChestButton, _royalChestButton);

            _allChestsButton = new Button(Appearances.HudButton);
            _allChestsButton.Font = Appearances.SongStd.Regular(22.0f);
            _allChestsButton.ForeColor = Color.White;
            _allChestsButton.TextAlign = Alignment.TopCenter;
            _allChestsButton.Size = new Size(500.0f, 50.0f);
            _allChestsButton.Margin = new Padding(100.0f, 0.0f, 100.0f, 0.0f);
            _allChestsButton.Anchor = AnchorStyle.Center;
            _allChestsButton.Text = "Open All Chests";
            _allChestsButton.Visible = true;
            // Opening all chests is left to the characters model; the counts shown here change
            // once it raises a property change.
            _allChestsButton.Click += sender => { _dataSource.OpenAllChests(); };

            _content.Children.Add(group1, group2, _allChestsButton);
        }

        /// <summary>
        /// Two early exits: a chest entity still exists (a chest is animating or its notification
        /// is still open), or the chosen rarity has no chests left. A rarity outside the four cases
        /// skips the check and is passed on.
        /// </summary>
        public void OnChestClicked(Rarity rarity)
        {
            if (_chest_entity != null)
            {
                return;
            }

            switch (rarity)
            {
                case Rarity.COMMON:
                {
                    if (_dataSource.Points.CommonChests <= 0)
                    {
                        return;
                    }
                    break;
                }
                case Rarity.UNCOMMON:
                {
                    if (_dataSource.Points.UncommonChests <= 0)
                    {
                        return;
                    }
                    break;
                }
                case Rarity.RARE:
                {
                    if (_dataSource.Points.RareChests <= 0)
                    {
                        return;
                    }
                    break;
                }
                case Rarity.ROYAL:
                {
                    if (_dataSource.Points.RoyalChests <= 0)
                    {
                        return;
                    }
                    break;
                }
            }

            // The rewards come back later through OnChestOpenned, not from this call.
            _dataSource.OpenChest(rarity);
        }


        /// <summary>
        /// In barracks mode, stores the rewards, spawns the chest and schedules OpenChest after
        /// OPENNING_TIME; elsewhere the notification opens at once. If the game is in barracks mode
        /// but there is no agent, nothing is shown.
        /// </summary>
        public void OnChestOpenned(ChestRewardsDto rewards)
        {
            if (BelroTo.Game is BarracksGameMode)
            {
                _barracksAgent = ((BarracksGameMode)BelroTo.Game).GetAgent();
                if (_barracksAgent != null)
                {
                    // Correspond to the time it takes for our 3d representation of the chest to do the open chest animation.
                    _barracksAgent.Get<HumanAgentData>().Combat.SpecificCombat.StartSpecialAction(SpecialActionHandler.SpecialActionsTypes.ChestOpening, OPENNING_TIME + _openAnim.Duration);

                    // Must run before OpenChest fires, since OpenChest plays the lid on
                    // _chest_entity.
                    SpawnPlayerChest((Rarity)rewards.Rarity);

                    // Kept in a field because the timed callback receives only a time value.
                    _rewards = rewards;

                    BattleEvent.TimedEvent(OpenChest, OPENNING_TIME, true);
                }
            }
            else
            {
                _notification.ShowScreen(rewards);
            }
        }

        /// <summary>
        /// Called by the timer: plays the lid once on the spawned chest, then shows the stored
        /// rewards.
        /// </summary>
        void OpenChest(float time)
        {
            _chest_entity.Animator.Play(0, _openAnim.Animation, _openAnim.StartTime, _openAnim.EndTime,
                _openAnim.Duration,
                AnimatorWrapMode.ONCE, 1.0f, null, _openAnim.FadeInDuration, _openAnim.FadeOutDuration, 0, -1);

            // Show notification
            _notification.ShowScreen(_rewards);

            BattleEvent.TimedEvent(OpenChest, 0.01f, false);
        }

        /// <summary>
        /// Reloads partial barracks data so counts and awards refresh, removes the chest from the
        /// world, and resets both fields so OnChestClicked accepts clicks again.
        /// </summary>
        void DestroyChest()
        {
            // Destroy chest.
            My.Barracks.LoadPartialData();
            SuperKludge.RemoveEntity(_chest_entity);
            _chest_entity = null;
            _rewards = null;
        }

        void OnWindowDismissed()
        {
            DestroyChest();
        }

        /// <summary>
        /// Rewards waiting for the delayed OpenChest; null again after DestroyChest.
        /// </summary>
        ChestRewardsDto _rewards;

        /// <summary>
        /// Non-null from spawning until the notification is dismissed; OnChestClicked uses this as
        /// its busy flag.
        /// </summary>
        Entity _chest_entity;

        /// <summary>
        /// Builds the chest entity for the given rarity from its blueprint and the chest rig
        /// skeleton, then places it in the world scene.
        /// </summary>
        void SpawnPlayerChest(Rarity rarity)
        {
            Transform player_transform = _barracksAgent.Position;

            _chest_entity = new Entity();

            // Starts one unit up and one unit along the agent's forward direction, then drops the
            // point onto the ground.
            _chest_entity.Position = TransformHelper.GetAlignedToGround (_barracksAgent.Position.Translate(Vector3.Up + player_transform.Forward), true);

            var blueprint = AssetsHelper.Blueprint(Chest.ChestTypes[rarity]);
            _chest_entity.AddAnimatedModelInstance(blueprint.GetModel(0), -1, blueprint.GetModelTransform(0));

            Animator animator = new Animator(Assets.Get<Skeleton>("/mod/props/Chests/Chest_RIG"), 1);
            _chest_entity.Animator = animator;

            // Transform changes are flushed before the entity joins the scene.
            _chest_entity.EndUpdate(EntityUpdateFlags.TRANSFORM);

            _chest_entity.Scene = World.Scene;
        }

        /// <summary>
        ///  This region contains the UI rendering for what new items the player has received.
        /// </summary>
        void Init_Loot()
        {
            // The divider separates the chest rows from the award list in the flow panel.
            Panel divider_panel = new Panel();
            divider_panel.ControlStyle = Appearances.WindowHorizontalDivider;
            _content.Children.Add(divider_panel);

            // Ten reusable award labels, the most entries UpdateAwardedItems can write; they start
            // hidden and become visible when text is written into them.
            for (int i = 0; i < 10; i++)
            {
                var label = new Label();
                label.Font = Appearances.SongStd.Regular(22.0f);
                label.ForeColor = new Color(189, 189, 190);
                label.TextAlign = Alignment.BottomCenter;
                label.Size = new Size(100.0f, 25.0f);
                label.Anchor = AnchorStyle.Center;
                label.Text = "[Awesome Gloves of Amazement] received for reaching level 20!";
                label.Visible = false;
                _recentItems.Add(label);
                _content.Children.Add(label);
            }

            // Hidden until UpdateAwardedItems runs with at least one unlockable item.
            _nextLootBox = new Label();
            _nextLootBox.Font = Appearances.SongStd.Bold(22.0f);
            _nextLootBox.ForeColor = Color.White;
            _nextLootBox.TextAlign = Alignment.BottomCenter;
            _nextLootBox.Size = new Size(100.0f, 60.0f);
            _nextLootBox.Anchor = AnchorStyle.Center;
            _nextLootBox.Text = "Next lootbox at level 44...";
            _nextLootBox.Visible = false;

            _content.Children.Add(_nextLootBox);

        }

        /// <summary>
        /// Returns the first level from the given one up to 49 that has a chest in the loot box
        /// table. For example, level 12 with table entries at 15 and 20 gives 15; a level already
        /// in the table returns itself; no entry below 50 gives -1.
        /// </summary>
        int NextLootboxLevel(int level)
        {
            for (int i = level; i<50; i++)
            {
                if (BattlegroundsConstants.Xp.LootBoxes.ContainsKey (i))
                {
                    return i;
                }
            }

            return -1;
        }

        const int NUMBER_OF_ITEMS_SHOWN = 5;

        private List<Label> _recentItems = new List<Label>();

        /// <summary>
        /// Award text is rebuilt first, then the chest counts and the open-all button.
        /// </summary>
        public void UpdateScreen()
        {
            UpdateAwardedItems();

            UpdateChests();
        }

        void UpdateChests()
        {
            // The button is enabled whenever any chest of any rarity is left, royal included.
            int chests = _dataSource.Points.CommonChests + _dataSource.Points.UncommonChests + _dataSource.Points.RareChests + _dataSource.Points.RoyalChests;
            if (chests > 0)
            {
                    _allChestsButton.Enabled = true;
            }
            else
            {
                    _allChestsButton.Enabled = false;
            }

            _commonChestButton.SetQuantity(_dataSource.Points.CommonChests);
            _uncommonChestButton.SetQuantity(_dataSource.Points.UncommonChests);
            _rareChestButton.SetQuantity(_dataSource.Points.RareChests);
            _royalChestButton.SetQuantity(_dataSource.Points.RoyalChests);

            // The label counts only common, uncommon and rare chests, capped at 250. For example,
            // 3 common, 2 uncommon, 1 rare and 4 royal give 10 chests in total but the text "Open
            // 6 Chests".
            var count = Mathf.Min (chests - _dataSource.Points.RoyalChests, 250);

            _allChestsButton.Text = "Open " + count.ToString() + " Chests";
        }

        /// <summary>
        /// Rebuilds the award labels from the character's awarded items, coloring each item name by
        /// its unlockable's threshold, then sets the hint for the next chest.
        /// </summary>
        void UpdateAwardedItems()
        {
            // Threshold colors: below 10 uses the first entry, below 20 the second, otherwise the
            // third; -2 means masterwork.
            Color[] rarityColor =     new Color [] { new Color(255,255, 100), new Color (100,255,100), new Color(100,100,255),new Color(255,178,100)};
            Color masterworkColor =  new Color (255,178,100);
            Color defaultColor = new Color(189, 189, 190);

            var items = BarracksSystem.Instance.UnlockableItems;
            var recent = _dataSource.General.AwardedItems;

            // Clear everything
            for (int i = 0; i < _recentItems.Count; i++)
            {
                _recentItems[i].Text = "";
            }

            // With no unlockable items, nothing below runs, and the hint keeps its previous text
            // and visibility.
            if (items.Count != 0)
            {
                if (recent != null)
                {
                    var j = 0;
                    
                    string masterwork = "\uE0000" + rarityColor[2].Value.ToString("X") + "\uE000" + "[Masterwort]";

                    // Awarded entries are written out until the labels run out. The labels were cleared above, but only
                    // the ones written here become visible again.
                    for (int i = 0; i < recent.Count && j < _recentItems.Count; i++)
                    {
                        AwardedItemDto awarded_item = recent[i];
                        // Scans the whole unlockable list once per awarded entry. No match leaves
                        // reference null, and the name-building branches below then show an empty
                        // name.
                        var reference = BarracksSystem.Instance.UnlockableItems.Where(a => awarded_item.UnlockableItemId == a.Id).FirstOrDefault();
                        Color color = Color.White;
                        Color cpcolor = Color.Goldenrod;

                        // For example, a threshold of 15 fails the -2 and below 10 checks and
                        // takes rarityColor[1]; a threshold of -2 takes the masterwork color
                        // before the range checks.
                        if (reference == null)
                        {
                            color = Color.White;
                        }
                        else if (reference.Threshold == -2)
                        {
                            color = masterworkColor;
                        }
                        else  if (reference.Threshold < 10)
                        {
                            color = rarityColor[0];
                        }
                        else if (reference.Threshold < 20)
                        {
                            color = rarityColor[1];
                        }
                        else
                        {
                            color = rarityColor[2];
                        }

                        string colorTokenStart = "\uE0000" + color.Value.ToString ("X") + "\uE000";                       
                        string normalColorTokenStart = "\uE0000" + defaultColor.Value.ToString ("X") + "\uE000";
                        // Item description
                        string name = "";
                        // Cp at zero or below is a plain item award; a positive Cp is a coin
                        // payout, with the item name added only when an item id above zero is
                        // given.
                        if (awarded_item.Cp <= 0)
                        {
                            name = colorTokenStart + "[" + (reference != null ? reference.Name : "") + "]";
                        }
                        else // This is an item that you sold.
                        {
                            string cpColorTokenStart = "\uE0000" + cpcolor.Value.ToString ("X") + "\uE000";
                            // One coin reads "1 Coin"; any other amount is plural, such as "3
                            // Coins".
                            string currency = awarded_item.Cp == 1 ? " Coin" : " Coins";
                            // Item description
                            if (awarded_item.UnlockableItemId <= 0)
                            {
                                name = cpColorTokenStart + awarded_item.Cp.ToString() + currency;

                            }
                            else
                            {
                                name = cpColorTokenStart + awarded_item.Cp.ToString() + currency + normalColorTokenStart + " for selling the " + colorTokenStart + "[" + (reference != null ? reference.Name : "") + "]";

                            }
                        }

                        // Stays "." for any reason outside the four handled cases.
                        string reason = ".";

                        switch (awarded_item.Reason)
                        {
                            case AwardReason.LOOTCHEST:
                                reason = normalColorTokenStart + "received from a chest!";
                                break;
                            case AwardReason.LEVEL:
                                reason = normalColorTokenStart + "received for reaching level " + awarded_item.Level.ToString() + "!";
                                break;
                            case AwardReason.RETIRE:
                                reason = normalColorTokenStart + "received for retiring!";
                                break;
                            case AwardReason.AUTHORIZED:
                                reason = normalColorTokenStart + "received for being you!";
                                break;
                        }

                        // Notification
                        var label = _recentItems[j];
                        label.Text = name + " " + reason;
                        label.Visible = true;

                        // Next slot.
                        j++;

                        // An entry with RespecItems above zero takes a second label slot for the
                        // masterwork line, so one award can use two of the ten labels. The line is
                        // skipped when no label is left.
                        if (awarded_item.RespecItems > 0 && j < _recentItems.Count)
                        {
                            label = _recentItems[j];
                            label.Text = masterwork + " " + reason;
                            label.Visible = true;
                            // Next slot.
                            j++;
                        }
                    }

                }

                // Lootbox reminder.
                if (_dataSource.General.Level == 50)
                {
                    // At level 50 the hint is empty once the generation exceeds the number of
                    // succession XP entries; otherwise it suggests retiring.
                    if (_dataSource.General.Generation > BattlegroundsConstants.Xp.SuccessionXp.Count)
                    {
                        _nextLootBox.Text = "";
                    }
                    else
                    {
                        _nextLootBox.Text = "Retire for a special item reward...";
                    }
                }
                else
                {
                    // Below level 50, the level comes from NextLootboxLevel, which can return -1
                    // when no table entry is left before 50.
                    _nextLootBox.Text = "Next loot chest granted at level " + NextLootboxLevel(_dataSource.General.Level) + "...";
                }

                // Shown whenever unlockable items exist, even when the hint text is empty.
                _nextLootBox.Visible = true;
            }
        }
    }
}
