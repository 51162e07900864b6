/*
 * Builds three interactive test screens for HUD controls: a point-capture score bar, a chat panel
 * and a scoreboard. Each Show method clears the GUI's children, resets `_showingSelection`, then
 * adds the control under test plus sliders, combo boxes and buttons. Their anonymous handlers
 * write straight into the control or its data model. State shared with the rest of the partial
 * class (`_gui`, `_random`, `_names`, `GetRandomName`, `SetupResizableControl`) is used but not
 * defined here.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using static BelroTo.Sdk.Internals.UI;
using BelroTo.Mod.Gui1.Controls.Hud;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Gui1.Controls;

namespace BelroTo.Mod.Gui1
{
    partial class GuiControlsTest
    {
        /// <summary>
        /// Lays out a score-bar test. The tuning sliders are stacked 25 pixels apart upward from
        /// the bottom edge: team 1 at Y-75, team 2 at Y-100, the time slider at Y-125 and the
        /// yellow slider at Y-150. Two button rows sit at Y-200 and Y-250, with buttons 30 pixels
        /// apart on X (50, 80, 110, 140).
        /// </summary>
        private void ShowHudProgressPointScoreBar()
        {
            // Clearing first keeps controls from an earlier test screen off this one. Each Show
            // method in this file starts with the same two steps.
            _gui.Children.Clear();
            _showingSelection = false;

            // The bar takes no anchor, so its placement comes only from the MiddleCenter alignment
            // passed to `Add` below.
            var progressBar = new ProgressPointScoreBar
            {
                Anchor = AnchorStyle.None
            };
            _gui.Add(progressBar, Alignment.MiddleCenter);

            var trackBar = new Slider(DefaultAppearances.Slider)
            {
                Size = new Size(200, 25),
                Position = new Point(50, global::BelroTo.Sdk.Internals.UI.Size.Y - 75),
                BackColor = global::BelroTo.Sdk.Color.Blue,
                Anchor = AnchorStyle.Top | AnchorStyle.Left,
                Value = 0
            };
            // The handler reads the value back from the sender instead of capturing `trackBar`, so
            // it works for whichever slider raised the event.
            trackBar.ValueChanged += delegate(Control sender) { progressBar.Team1Progress = (sender as Slider).Value; };
            _gui.Add(trackBar);

            var trackBar2 = new Slider(DefaultAppearances.Slider)
            {
                Size = new Size(200, 25),
                Position = new Point(50, global::BelroTo.Sdk.Internals.UI.Size.Y - 100),
                BackColor = global::BelroTo.Sdk.Color.Red,
                Anchor = AnchorStyle.Top | AnchorStyle.Left,
                Value = 0
            };
            trackBar2.ValueChanged += delegate(Control sender) { progressBar.Team2Progress = (sender as Slider).Value; };
            _gui.Add(trackBar2);

            // This slider drives `TimeLeft` over 0 to 1800. Small steps are 30 and large steps are
            // 120, so reaching the maximum takes 15 large steps (1800 / 120).
            var trackBar3 = new Slider(DefaultAppearances.Slider)
            {
                Size = new Size(200, 25),
                Position = new Point(50, global::BelroTo.Sdk.Internals.UI.Size.Y - 125),
                Anchor = AnchorStyle.Top | AnchorStyle.Left,
                Value = 0,
                Minimum = 0,
                Maximum = 1800,
                SmallChange = 30,
                LargeChange = 120
            };
            trackBar3.ValueChanged += delegate(Control sender) { progressBar.TimeLeft = (sender as Slider).Value; };
            _gui.Add(trackBar3);

            // This slider has a 0 to 10 range and snaps to whole numbers. It starts at 1.
            var trackBar4 = new Slider(DefaultAppearances.Slider)
            {
                Size = new Size(200, 25),
                Position = new Point(50, global::BelroTo.Sdk.Internals.UI.Size.Y - 150),
                BackColor = global::BelroTo.Sdk.Color.Yellow,
                Anchor = AnchorStyle.Top | AnchorStyle.Left,
                Value = 1,
                Minimum = 0,
                Maximum = 10,
                SmallChange = 1,
                LargeChange = 1,
                Snap = 1
            };
            _gui.Add(trackBar4);

            var button = new Button(DefaultAppearances.Button)
            {
                Text = "1",
                BackColor = global::BelroTo.Sdk.Color.Blue,
                ForeColor = global::BelroTo.Sdk.Color.White,
                Size = new Size(30, 30),
                Position = new Point(50, global::BelroTo.Sdk.Internals.UI.Size.Y - 200),
            };
            _gui.Add(button);

            var button2 = new Button(DefaultAppearances.Button)
            {
                Text = "2",
                BackColor = global::BelroTo.Sdk.Color.Red,
                ForeColor = global::BelroTo.Sdk.Color.White,
                Size = new Size(30, 30),
                Position = new Point(80, global::BelroTo.Sdk.Internals.UI.Size.Y - 200),
            };
            _gui.Add(button2);

            var button3 = new Button(DefaultAppearances.Button)
            {
                Text = "=",
                Size = new Size(30, 30),
                Position = new Point(110, global::BelroTo.Sdk.Internals.UI.Size.Y - 200),
            };
            _gui.Add(button3);

            var button4 = new Button(DefaultAppearances.Button)
            {
                Text = "C",
                Size = new Size(30, 30),
                Position = new Point(140, global::BelroTo.Sdk.Internals.UI.Size.Y - 200),
            };
            _gui.Add(button4);

            // The combo's text is passed to `Enum.Parse`, which matches names case-sensitively and
            // throws on a name it doesn't find. Every string in `Items`, and the initial `Text`,
            // must therefore spell a `TeamStatus` member exactly. `ReadOnly` keeps free typing
            // from producing other text.
            var comboBox1 = new ComboBox(DefaultAppearances.ComboBox)
            {
                Size = new Size(150, 25),
                Position = new Point(300, global::BelroTo.Sdk.Internals.UI.Size.Y - 75),
                BackColor = global::BelroTo.Sdk.Color.Blue,
                ForeColor = global::BelroTo.Sdk.Color.White,
                ReadOnly = true,
                Text = "None",
                Items = new List<string>
                {
                    "None",
                    "Attacking",
                    "Capturing",
                    "Defending"
                }
            };
            // Each text change turns the selected name into a `TeamStatus` and sets the friendly
            // side's status.
            comboBox1.TextChanged += delegate(Control sender) { progressBar.FriendlyStatus = (ProgressPointScoreBar.TeamStatus)System.Enum.Parse(typeof(ProgressPointScoreBar.TeamStatus), sender.Text); };
            _gui.Add(comboBox1);

            var comboBox2 = new ComboBox(DefaultAppearances.ComboBox)
            {
                Size = new Size(150, 25),
                Position = new Point(460, global::BelroTo.Sdk.Internals.UI.Size.Y - 75),
                BackColor = global::BelroTo.Sdk.Color.Red,
                ForeColor = global::BelroTo.Sdk.Color.White,
                ReadOnly = true,
                Text = "None",
                Items = new List<string>
                {
                    "None",
                    "Attacking",
                    "Capturing",
                    "Defending"
                }
            };
            // Same parsing as the blue combo box, but it sets `EnemyStatus`.
            comboBox2.TextChanged += delegate (Control sender) { progressBar.EnemyStatus = (ProgressPointScoreBar.TeamStatus)System.Enum.Parse(typeof(ProgressPointScoreBar.TeamStatus), sender.Text); };
            _gui.Add(comboBox2);

            // This row sets `TeamIndicator` directly to 1, 2 or 0 (the "0" button is at X 110).
            var button5 = new Button(DefaultAppearances.Button)
            {
                Text = "1",
                BackColor = global::BelroTo.Sdk.Color.Blue,
                ForeColor = global::BelroTo.Sdk.Color.White,
                Size = new Size(30, 30),
                Position = new Point(50, global::BelroTo.Sdk.Internals.UI.Size.Y - 250),
            };
            button5.Click += delegate (Control sender) { progressBar.TeamIndicator = 1; };
            _gui.Add(button5);

            var button6 = new Button(DefaultAppearances.Button)
            {
                Text = "2",
                BackColor = global::BelroTo.Sdk.Color.Red,
                ForeColor = global::BelroTo.Sdk.Color.White,
                Size = new Size(30, 30),
                Position = new Point(80, global::BelroTo.Sdk.Internals.UI.Size.Y - 250),
            };
            button6.Click += delegate (Control sender) { progressBar.TeamIndicator = 2; };
            _gui.Add(button6);

            var button7 = new Button(DefaultAppearances.Button)
            {
                Text = "0",
                Size = new Size(30, 30),
                Position = new Point(110, global::BelroTo.Sdk.Internals.UI.Size.Y - 250),
            };
            button7.Click += delegate (Control sender) { progressBar.TeamIndicator = 0; };
            _gui.Add(button7);
        }

        /// <summary>
        /// Sets up a chat test. Typed messages are echoed back as if a local player sent them. A
        /// "Random" button injects fake messages, and two buttons move keyboard focus into and out
        /// of the panel.
        /// </summary>
        private void ShowHudChat()
        {
            _gui.Children.Clear();
            _showingSelection = false;

            // A new `Random` is created on each call, and the "Random" button's handler captures
            // it, so it lives as long as that handler.
            var random = new System.Random();
            // Sample lines include one very long message, so line wrapping or clipping in the
            // panel can be checked.
            var messages = new string[]
            {
                "head to xrds",
                "5 enemies",
                "this team sucks!",
                "dude you suck",
                "send help",
                "gonna die here",
                "this is a really long message to check how it looks like when the message is really long"
            };

            // The left and bottom anchors keep the panel tied to the lower-left corner when the
            // screen changes size.
            var chat = new ChatPanel
            {
                Position = new Point(50, 50),
                Anchor = AnchorStyle.Left | AnchorStyle.Bottom
            };
            // Entered text is not sent anywhere. The handler adds it back to the same panel under
            // the sender name "Player" in the friendly color.
            chat.MessageEntered += delegate (ChatPanel sender, ChatPanelMessageEnteredEventArgs e)
            {
                chat.Add("Player", e.Message, Colors.NEW_Friendly);
            };
            _gui.Add(chat);

            var button = new Button(DefaultAppearances.Button)
            {
                Text = "Random",
                Size = new Size(120, 30),
                Position = new Point(500, global::BelroTo.Sdk.Internals.UI.Size.Y - 100),
            };
            // Each click picks a name index from 0 to `_names.Length - 1` and a message index from
            // 0 to 6. It also picks a random color, so each click can give a different speaker,
            // text and color.
            button.Click += delegate(Control sender) { chat.Add(_names[random.Next(_names.Length)], messages[random.Next(messages.Length)], global::BelroTo.Sdk.Color.Random());  };

            var button1 = new Button(DefaultAppearances.Button)
            {
                Text = "Focus",
                Size = new Size(120, 30),
                Position = new Point(620, global::BelroTo.Sdk.Internals.UI.Size.Y - 100),
            };
            button1.Click += delegate(Control sender) { chat.Focus(); };

            // "Unfocus" sits 30 pixels above "Focus" in the same column at X 620.
            var button2 = new Button(DefaultAppearances.Button)
            {
                Text = "Unfocus",
                Size = new Size(120, 30),
                Position = new Point(620, global::BelroTo.Sdk.Internals.UI.Size.Y - 130),
            };
            button2.Click += delegate(Control sender) { chat.Unfocus(); };
            // All three buttons are added in one call, after their handlers are attached.
            _gui.Add(button, button1, button2);
        }

        /// <summary>
        /// Sets up a scoreboard test bound to a `ScoreboardModel`. Add, Remove and Randomize change
        /// that model in place. Show/Hide either hides the board or swaps in a new one-team model
        /// and shows it. After the first swap, the board no longer shows `model`, but the first
        /// three buttons keep editing `model`.
        /// </summary>
        private void ShowHudScoreboard()
        {
            _gui.Children.Clear();
            _showingSelection = false;

            var board = new Scoreboard();
            // The scoreboard gets `SetupResizableControl` with 500, before any data source is
            // attached.
            SetupResizableControl(board, 500);

            var model = new ScoreboardModel();
            board.DataSource = model;

            System.Action addTeam = delegate()
            {
                // Team size comes from `_random.Next(1, 25)`. The player loop and the `IsPlayer`
                // pick below index into that list.
                var playersInTeam = _random.Next(1, 25);
                var team = new ScoreboardTeamModel();
                // The team's number is the current team count plus one. For example, with two
                // teams the new one is "Team 3". After removing a team, the next added team reuses
                // that number.
                team.Name = "Team " + (model.Teams.Count + 1);
                team.Points = _random.Next(1, 10).ToString();
                for (int i = 0; i < playersInTeam; i++)
                {
                    team.Players.Add(new ScoreboardPlayerModel
                    {
                        Name = GetRandomName(),
                        IsAlive = _random.Next(2) == 1,
                        Kills = _random.Next(100),
                        Deaths = _random.Next(100),
                        Ping = _random.Next(100),
                        Id = _random.Next(1000)
                    });
                }
                // One player, chosen at random, is flagged as the local player.
                team.Players[_random.Next(team.Players.Count)].IsPlayer = true;
                model.Teams.Add(team);
            };

            System.Action removeTeam = delegate()
            {
                // The count check is needed because `Last()` throws on an empty sequence. Clicking
                // Remove with no teams left does nothing.
                if (model.Teams.Count > 0)
                {
                    model.Teams.Remove(model.Teams.Last());
                }
            };

            System.Action randomizeTeam = delegate()
            {
                // `First()` below throws on an empty sequence, so this check returns early when
                // there is no team or the first team has no players.
                if (model.Teams.Count == 0 || model.Teams[0].Players.Count == 0)
                {
                    return;
                }

                // `OrderBy` sorts ascending by kills and keeps list order on ties, so this picks
                // the first-listed player with the fewest kills. For example, if the kills are 40,
                // 3 and 3, the earlier of the two players with 3 gets 9999.
                var player = model.Teams[0].Players.OrderBy(e => e.Kills).First();
                player.Kills = 9999;
            };

            System.Action assignNewModel = delegate()
            {
                // This works as a toggle. If the board is visible, the click only hides it and
                // keeps its current data. If the board is hidden, the click builds a new model
                // below and then shows the board.
                if(board.Visible)
                {
                    board.Visible = false;
                    return;
                }

                // The new model gets exactly one team, built by the same steps as `addTeam`. The
                // team's name is counted from `model.Teams`, not from `newModel`.
                var newModel = new ScoreboardModel();
                var playersInTeam = _random.Next(1, 25);
                var team = new ScoreboardTeamModel();
                team.Name = "Team " + (model.Teams.Count + 1);
                team.Points = _random.Next(1, 10).ToString();
                for (int i = 0; i < playersInTeam; i++)
                {
                    team.Players.Add(new ScoreboardPlayerModel
                    {
                        Name = GetRandomName(),
                        IsAlive = _random.Next(2) == 1,
                        Kills = _random.Next(100),
                        Deaths = _random.Next(100),
                        Ping = _random.Next(100),
                        Id = _random.Next(1000)
                    });
                }
                team.Players[_random.Next(team.Players.Count)].IsPlayer = true;
                newModel.Teams.Add(team);
                // The data source is replaced before `Visible` is set, so the board appears
                // already holding the new model.
                board.DataSource = newModel;
                board.Visible = true;
            };

            // The buttons are stacked 30 pixels apart (Y 50 to 140) in a column anchored to the
            // left and bottom edges.
            var addButton = new Button(DefaultAppearances.Button)
            {
                Text = "Add",
                Size = new Size(120, 30),
                Position = new Point(50, 50),
                Anchor = AnchorStyle.Left | AnchorStyle.Bottom
            };
            addButton.Click += delegate (Control sender) { addTeam(); };

            var removeButton = new Button(DefaultAppearances.Button)
            {
                Text = "Remove",
                Size = new Size(120, 30),
                Position = new Point(50, 80),
                Anchor = AnchorStyle.Left | AnchorStyle.Bottom
            };
            removeButton.Click += delegate (Control sender) { removeTeam(); };

            var randomizeButton = new Button(DefaultAppearances.Button)
            {
                Text = "Randomize",
                Size = new Size(120, 30),
                Position = new Point(50, 110),
                Anchor = AnchorStyle.Left | AnchorStyle.Bottom
            };
            randomizeButton.Click += delegate (Control sender) { randomizeTeam(); };

            var renewButton = new Button(DefaultAppearances.Button)
            {
                Text = "Show/Hide",
                Size = new Size(120, 30),
                Position = new Point(50, 140),
                Anchor = AnchorStyle.Left | AnchorStyle.Bottom
            };
            renewButton.Click += delegate (Control sender) { assignNewModel(); };

            _gui.Add(addButton, removeButton, randomizeButton, renewButton);
        }
    }
}
