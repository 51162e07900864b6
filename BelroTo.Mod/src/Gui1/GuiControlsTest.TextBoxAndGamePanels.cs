/*
 * Builds one preview screen per method for the controls test harness. Most methods clear the
 * shared `_gui` container and reset `_showingSelection`, then add a control filled with sample
 * data. Some methods also wire event handlers that change the sample controls while the screen is
 * open. Those handlers capture locals by closure, so the controls, styles and alignment values
 * they change live as long as the screen does. `KillMessagesPlusVoting` and `VotingPanel` do not
 * clear `_gui` themselves, so what they add joins whatever is already there.
 */
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds;
using BelroTo.Mod.Battlegrounds.Gamemodes.Development.Gui;
using BelroTo.Mod.Battlegrounds.Logic.Combat.GUI;
using BelroTo.Mod.GameModes.SequentialBattle.Client.Gui;
using BelroTo.Mod.Systems.MainMenu;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using static BelroTo.Sdk.Internals.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Color = BelroTo.Sdk.Color;
using Size = BelroTo.Sdk.Gui.Size;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Gui1
{
    internal partial class GuiControlsTest
    {
        /// <summary>
        /// Previews a sliced paper-stack skin on a panel passed to `SetupResizableControl` with
        /// 300. The button switches the panel between a stretched and a tiled version of the same
        /// slices, next to a fixed 64x832 side header.
        /// </summary>
        private void ShowSkinTiling()
        {
            _gui.Children.Clear();
            _showingSelection = false;
            // Both styles use the same 40x40 slice sizes and texture path and differ only in the
            // factory used. Any visual change on toggle therefore comes from the tiling mode
            // alone.
            var notile = new Style() { Skin = Skin.CreateSlicedSimple(40, 40, "/mod/ui/windows/paperstack/") };
            var tile = new Style() { Skin = Skin.CreateSlicedTiled(40, 40, "/mod/ui/windows/paperstack/") };
            var sideHeader = new Label()
            {
                ControlStyle = new Style()
                {
                    Skin = Sdk.Gui.Skin.CreateSimple("/mod/ui/windows/thin/default/l")
                },
                Size = new Size(64, 832),
                Position = new Point(0, 0)
            };
            _gui.Add(sideHeader);
            var panel = new Panel() { ControlStyle = notile };
            SetupResizableControl(panel, 300);
            var button = new Button(DefaultAppearances.Button)
            {
                Text = "Toggle tiling",
                Size = new Size(150, 30),
                Position = new Point(50, 50)
            };
            button.Click += sender =>
            {
                // This is a reference comparison against the captured `notile` instance. If any
                // other style were assigned to the panel, the next click would pick `notile`.
                panel.ControlStyle = panel.ControlStyle == notile ? tile : notile;
            };
            _gui.Add(button);
        }

        /// <summary>
        /// Three text boxes are stacked 200 px apart, and every option control below writes the
        /// same setting to all three. `newBox2` starts with text longer than its `MaxLength` of 10,
        /// to show how the control treats initial text beyond the limit.
        /// </summary>
        private void ShowTextBox()
        {
            _gui.Children.Clear();
            _showingSelection = false;
            var oldBox = new TextBox(DefaultAppearances.TextBox)
            {
                Size = new Size(250, 25)
            };
            _gui.Add(oldBox, Alignment.TopLeft, new Padding(50, 150, 0, 0));
            var newBox1 = new TextBox(DefaultAppearances.TextBox)
            {
                Size = new Size(250, 25)
            };
            _gui.Add(newBox1, Alignment.TopLeft, new Padding(50, 350, 0, 0));
            var newBox2 = new TextBox(DefaultAppearances.TextBox)
            {
                Size = new Size(250, 25),
                MaxLength = 10,
                Text = "This text is longer than max length"
            };
            _gui.Add(newBox2, Alignment.TopLeft, new Padding(50, 550, 0, 0));
            var singleBox = new RadioBox(DefaultAppearances.RadioBox)
            {
                Text = "Single",
                Size = new Size(150, 25),
                Group = "sizing",
                Checked = true
            };
            // The `Checked` test makes the handler act only when this box becomes the checked
            // member of the "sizing" group, not when it is cleared.
            singleBox.CheckedChanged += sender =>
            {
                if ((sender as RadioBox).Checked)
                {
                    oldBox.Multiline = newBox1.Multiline = newBox2.Multiline = false;
                    // The chained assignment gives all three boxes one size. This keeps them in
                    // step, which the slider handlers rely on when they read `oldBox.Size`.
                    oldBox.Size = newBox1.Size = newBox2.Size = new Size(250, 25);
                }
            };
            _gui.Add(singleBox, Alignment.TopRight, new Padding(0, 50, 50, 0));
            var multiBox = new RadioBox(DefaultAppearances.RadioBox)
            {
                Text = "Multi",
                Size = new Size(150, 25),
                Group = "sizing",
            };
            multiBox.CheckedChanged += sender =>
            {
                if ((sender as RadioBox).Checked)
                {
                    oldBox.Multiline = newBox1.Multiline = newBox2.Multiline = true;
                    oldBox.Size = newBox1.Size = newBox2.Size = new Size(250, 100);
                }
            };
            _gui.Add(multiBox, Alignment.TopRight, new Padding(0, 75, 50, 0));
            var passwordBox = new CheckBox(DefaultAppearances.CheckBox)
            {
                Text = "Password",
                Size = new Size(150, 25)
            };
            // `'\0'` turns masking off. Each box gets a different mask character so the three can
            // be told apart while masked.
            passwordBox.CheckedChanged += sender =>
            {
                var newState = (sender as CheckBox).Checked;
                oldBox.PasswordChar = newState ? '*' : '\0';
                newBox1.PasswordChar = newState ? '#' : '\0';
                newBox2.PasswordChar = newState ? '-' : '\0';
            };
            _gui.Add(passwordBox, Alignment.TopRight, new Padding(0, 100, 50, 0));
            var readOnlyBox = new CheckBox(DefaultAppearances.CheckBox)
            {
                Text = "Read-only",
                Size = new Size(150, 25)
            };
            readOnlyBox.CheckedChanged += sender =>
            {
                var newState = (sender as CheckBox).Checked;
                oldBox.ReadOnly = newBox1.ReadOnly = newBox2.ReadOnly = newState;
            };
            _gui.Add(readOnlyBox, Alignment.TopRight, new Padding(0, 125, 50, 0));
            // Adds one radio box per `Alignment` value to the "align" group, in a column 250 px
            // from the right edge. Each row sits 25 px below the previous one, so index 3 is 125
            // px from the top. The box that starts checked is the one matching `newBox1`'s current
            // `TextAlign`.
            var alignments = Enum.GetValues(typeof(Alignment)).Cast<Alignment>().ToList();
            for (var i = 0; i < alignments.Count; i++)
            {
                // A C# `for` variable is shared across iterations. Copying the value into this
                // loop-scoped local gives each handler its own alignment; capturing `i` would make
                // every handler see the final count.
                var alignment = alignments[i];
                var alignBox = new RadioBox(DefaultAppearances.RadioBox)
                {
                    Text = alignment.ToString(),
                    Size = new Size(150, 25),
                    Group = "align",
                    Checked = alignment == newBox1.TextAlign
                };
                alignBox.CheckedChanged += sender =>
                {
                    if ((sender as RadioBox).Checked)
                    {
                        oldBox.TextAlign = newBox1.TextAlign = newBox2.TextAlign = alignment;
                    }
                };
                _gui.Add(alignBox, Alignment.TopRight, new Padding(0, 50 + 25 * i, 250, 0));
            }
            // The range 25–100 spans the single-line height of 25 and the multiline height of 100
            // used by the radio boxes. With `Snap` and both change steps set to 1, heights move in
            // whole units.
            var heightSlider = new Slider(DefaultAppearances.Slider)
            {
                Minimum = 25,
                Maximum = 100,
                Value = 25,
                SmallChange = 1,
                LargeChange = 1,
                Snap = 1,
                Size = new Size(200, 30)
            };
            heightSlider.ValueChanged += sender =>
            {
                // Keeps the current width and replaces only the height. Reading `oldBox` is enough
                // because every handler assigns all three boxes together.
                oldBox.Size = newBox1.Size = newBox2.Size = new Size(oldBox.Size.Width, (sender as Slider).Value);
            };
            _gui.Add(heightSlider, Alignment.BottomRight, new Padding(0, 0, 250, 50));
            // The width range 100–250 ends at the 250 width that both sizing radio boxes use.
            var widthSlider = new Slider(DefaultAppearances.Slider)
            {
                Minimum = 100,
                Maximum = 250,
                Value = 250,
                SmallChange = 1,
                LargeChange = 1,
                Snap = 1,
                Size = new Size(200, 30)
            };
            widthSlider.ValueChanged += sender =>
            {
                oldBox.Size = newBox1.Size = newBox2.Size = new Size((sender as Slider).Value, oldBox.Size.Height);
            };
            // The three sliders sit 250 px from the right edge, with their bottom paddings 35 px
            // apart (50, 85, 120).
            _gui.Add(widthSlider, Alignment.BottomRight, new Padding(0, 0, 250, 85));
            var paddingSlider = new Slider(DefaultAppearances.Slider)
            {
                Minimum = 0,
                Maximum = 10,
                Value = 0,
                SmallChange = 1,
                LargeChange = 1,
                Snap = 1,
                Size = new Size(200, 30)
            };
            paddingSlider.ValueChanged += sender =>
            {
                // The single-value `Padding` constructor applies the slider value, from 0 to 10,
                // as the padding of all three boxes.
                oldBox.Padding = newBox1.Padding = newBox2.Padding = new Padding((sender as Slider).Value);
            };
            _gui.Add(paddingSlider, Alignment.BottomRight, new Padding(0, 0, 250, 120));
        }

        /// <summary>
        /// Shows the stage status message near the bottom centre. Two buttons call `Show` with
        /// different header and subtitle texts but the same third argument, to compare how the
        /// control displays each pair.
        /// </summary>
        private void ShowSeqBattleStageStatusMessage()
        {
            _gui.Children.Clear();
            _showingSelection = false;
            var stageStatus = new StageStatusMessage();
            _gui.Add(stageStatus, Alignment.BottomCenter, new Padding(0, 0, 0, 30));
            var button = new Button(DefaultAppearances.Button)
            {
                Text = "Set #1",
                Size = new Size(120, 30)
            };
            button.Click += sender =>
            {
                stageStatus.Show("STAGE ONE", "CAPTURE THE FLAG", 30);
            };
            _gui.Add(button, Alignment.TopLeft, new Padding(50, 50, 0, 0));
            var button2 = new Button(DefaultAppearances.Button)
            {
                Text = "Set #2",
                Size = new Size(120, 30)
            };
            button2.Click += sender =>
            {
                stageStatus.Show("STAGE TWO", "DEFEND THE FLAG", 30);
            };
            _gui.Add(button2, Alignment.TopLeft, new Padding(50, 80, 0, 0));
        }

        /// <summary>
        /// Adds the spawn hint at the centre and shows it right away, with no extra controls.
        /// </summary>
        private void ShowSeqBattleSpawnHint()
        {
            _gui.Children.Clear();
            _showingSelection = false;
            var hint = new SpawnHint();
            _gui.Add(hint, Alignment.MiddleCenter);
            hint.Show(-1);
        }

        private void ShowDebugEquip()
        {
            _gui.Children.Clear();
            _showingSelection = false;
            var panel = new SelectDebugEquipNew();
            _gui.Add(panel, Alignment.MiddleCenter);
        }

        /// <summary>
        /// Unlike most screens, this one does not reset `_showingSelection`. It previews the squad
        /// screen filled from a fixed three-member squad in which the local player is leader.
        /// </summary>
        private void ShowSquadScreen()
        {
            _gui.Children.Clear();

            var model = new SquadModel();
            // The DTO has one leader and two non-leader members, all accepted, with distinct
            // `SteamId` values.
            var squad = new SquadDto
            {
                PlayerIsLeader = true,
                Players = new List<SquadPlayerDto>
                {
                    new SquadPlayerDto { IsLeader = true, IsAccepted = true, Name = "Leader", SteamId = 0},
                    new SquadPlayerDto { IsAccepted = true, IsLeader = false, Name = "Player1", SteamId = 2},
                    new SquadPlayerDto { IsAccepted = true, IsLeader = false, Name = "Player2", SteamId = 3},
                },
            };

            var screen = new SquadScreen();
            // Docked to the centre, inset by the margin on all four sides.
            screen.Dock = DockStyle.Center;
            screen.Margin = new Padding(50, 25, 50, 50);
            // The model is assigned as `DataSource` first, and only then is `UpdateWithSquadDto`
            // called to fill it.
            screen.DataSource = model;
            model.UpdateWithSquadDto(squad);
            _gui.Add(screen);
        }

        private void TutorialMenu()
        {
            _gui.Children.Clear();
            _showingSelection = false;
            // Each setter fills one text area of the hint with sample tutorial text, including a
            // counter string.
            var hint = new MainTutorialHint();
            hint.SetHeader("Blocking practice");
            hint.SetContent("Hold the left mouse button and move your mouse towards incoming attacks. ");
            hint.SetObjectives("Block 5 attacks. ");
            hint.SetCounter("8/10");
            _gui.Add(hint);
        }

        private void ReportingPanel()
        {
            _gui.Children.Clear();
            _showingSelection = false;
            var panel = new ReportingPanel();
            _gui.Add(panel);
        }

        /// <summary>
        /// Places the proposals panel 20 px from the top-left corner. The same `Item` object is
        /// passed to `Add` four times to fill it with identical mute proposals, 4 of 7 needed.
        /// </summary>
        private void ProposalsPanel()
        {
            _gui.Children.Clear();
            _showingSelection = false;
            var panel = new VotingProposalsPanel();
            _gui.Add(panel, Alignment.TopLeft, new Padding(20, 20, 0, 0));
            var item = new VotingProposalsPanel.Item();
            item.Type = VotingProposalsPanel.Type.Mute;
            item.Offender = new VotingProposalsPanel.Person { IsPlayer = false };
            item.Offender.Name = "Rowan";
            item.Offender.Color = Sdk.Color.White;
            item.Victim = new VotingProposalsPanel.Person { IsPlayer = false };
            item.Victim.Name = "player_example1";
            item.Victim.Color = Sdk.Color.White;
            item.ProposalCount = 4;
            item.CountToInitiate = 7;
            panel.Add(item);
            panel.Add(item);
            panel.Add(item);
            panel.Add(item);
        }

        /// <summary>
        /// `VotingPanel` adds its panel without clearing `_gui`. Its panel is therefore layered
        /// over whatever `ShowHudKillMessages` left in the container.
        /// </summary>
        private void KillMessagesPlusVoting()
        {
            ShowHudKillMessages();
            VotingPanel();
        }

        /// <summary>
        /// Adds a voting panel without clearing `_gui`. The calls set the question text and the
        /// vote numbers, then switch the panel to its results view.
        /// </summary>
        private void VotingPanel()
        {
            var panel = new VotingPanel();
            panel.SetResults("Kick rowan?");
            panel.SetVoteNumbers(0, 10);
            panel.SwitchToResults(5);
            _gui.Add(panel);
        }

        private void ClientMessages()
        {
            _gui.Children.Clear();
            _showingSelection = false;
            var panel = new ClientMessages();
            _gui.Add(panel);
        }

        private void TutorialMenu2()
        {
            _gui.Children.Clear();
            _showingSelection = false;
            var tutorial = new TutorialWelcomeScreen();
            tutorial.Anchor = AnchorStyle.None;
            // Centres by hand using integer division. For a 1920x1080 UI and an 800x600 screen,
            // this gives the position (560, 240).
            tutorial.Position = new Point((UI.Size.X - tutorial.Size.Width) / 2, (UI.Size.Y - tutorial.Size.Height) / 2);
            _gui.Add(tutorial);
        }

        private void ShowWeaponEquip()
        {
            _gui.Children.Clear();
            _showingSelection = false;
            var panel = new SelectWeaponPanelNew();
            _gui.Add(panel, Alignment.MiddleCenter);
        }

        private void ShowRaidTopBar()
        {
            _gui.Children.Clear();
            _showingSelection = false;
            // The bar receives `_gui` at construction, before it is added to `_gui` at the top
            // centre with 10 px of top padding. All six labels are forced visible so the full
            // layout can be checked at once.
            var raidBar = new RaidHUDBar(_gui);
            raidBar.AttackersTroopsLabel.Visible = true;
            raidBar.DefendersTroopsLabel.Visible = true;
            raidBar.AttackersTroopsValueLabel.Visible = true;
            raidBar.DefendersTroopsValueLabel.Visible = true;
            raidBar.TimeLabel.Visible = true;
            raidBar.CenterLabel.Visible = true;
            _gui.Add(raidBar, Alignment.TopCenter, new Padding(0, 10, 0, 0));
        }
    }
}
