/*
 * Builds a control test harness on a GuiManager bound to the given window. The constructor creates
 * the manager, hooks its handlers and shows a menu with one button per test scene. Each scene
 * builder clears the screen and lays out its own controls. Escape is the only key handled: in a
 * scene it rebuilds the menu, and on the menu it destroys the manager and raises Closed. The
 * _showingSelection flag is the shared state that tells these two cases apart, so each builder
 * must keep it in step.
 */
using System;
using System.Collections.Generic;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Common;


namespace BelroTo.Mod.Gui1
{
	partial class GuiControlsTest
	{
		private Window _window;
		private GuiManager _gui;

		/// <summary>
		/// True while the selection menu is on screen; GuiKeyDown reads it to choose between
		/// closing and going back to the menu.
		/// </summary>
		bool _showingSelection = true;
		Random _random = new Random();
		string[] _names = new[] { "Clint Eastbot", "Bot Marley", "Bot Dylan", "The Botfather", "Bot Bernanke", "Vladimir Botin", "Johann Sebastian Bot", "Napoleon Botaparte", "Barack Botama", "Usain Bot", "Botney Spears", "George W. Bot", "Humphrey Botgart", "Pol Bot", "Harry Botter", "Bot Springsteen", "Bot Dog", "Botweiser", "Bothole Surfer", "Ludwig van Bothoven", "Jon Bot Jovi", "Albot Einstein", "Steven Spielbot", "Greta Garbot", "Ozzy Osbot", "Robot De Niro", "Botthead", "David Botie" };

		/// <summary>
		/// Raised when Escape is pressed on the menu, after the GuiManager has already been
		/// destroyed.
		/// </summary>
		public event EventHandler Closed;

		/// <summary>
		/// Creates the manager over the window with a magenta background and mouse input on, then
		/// subscribes the key and click handlers before the first screen is built.
		/// </summary>
		public GuiControlsTest(Window window)
		{
			_window = window;

			_gui = new GuiManager(_window);
			_gui.BackColor = Color.Magenta;
			_gui.MouseEnabled = true;

			_gui.KeyDown += GuiKeyDown;
			// Every button click the manager reports is forwarded to SoundSystem.PlaySoundEvent.
			_gui.OnButtonClickedHACK += SoundSystem.PlaySoundEvent;

			ShowSelection();
		}

		/// <summary>
		/// Returns early for any key but Escape. On the menu, Escape tears the GUI down and
		/// notifies listeners; in any scene it goes back to the menu.
		/// </summary>
		private void GuiKeyDown(Control sender, ControlKeyEventArgs e)
		{
			if (e.Key != KeyCode.Escape)
				return;

			if (_showingSelection)
			{
				_gui.Destroy();

				// Closed is null when nobody has subscribed, so the check keeps the raise from
				// throwing.
				if (Closed != null)
					Closed(this, EventArgs.Empty);

				return;
			}

			ShowSelection();
		}

		/// <summary>
		/// Swaps the current controls for a label docked to the top and a flow panel filling the
		/// rest, then fills the panel with the scene buttons.
		/// </summary>
		private void ShowSelection()
		{
			// Clearing first removes the previous scene, so going back to the menu never stacks a
			// second copy on top of it.
			_gui.Children.Clear();

			_showingSelection = true;

			var text = new Label
			{
				Text = "Select test from below. Press ESC to return to this screen or the main menu.",
				Size = new Size(100, 100),
				Dock = DockStyle.Top,
				BackColor = Color.Transparent,
			};

			_gui.Add(text);

			var panel = new FlowLayoutPanel
			{
				Dock = DockStyle.Fill,
				BackColor = Color.Transparent,
			};

			_gui.Add(panel);

			// Local helper that makes a white 150x50 button with auto-fitting text and a margin of
			// 10 on the left and bottom. It wires the button's Click to the given action and
			// appends it to the flow panel. The lambda drops the sender, so each action is a
			// parameterless scene builder, and the panel shows the buttons in the order of these
			// calls.
			Action<string, Action> addButton = (name, click) =>
			{
				var button = new Button
				{
					Text = name,
					Size = new Size(150, 50),
					Margin = new Padding(10, 0, 0, 10),
					BackColor = Color.White,
					TextSizing = TextSizing.AutoFit
				};

				button.Click += sender => click();

				panel.Children.Add(button);
			};
			
			addButton("Random", ShowRandom);
			addButton("Dock and Anchor", ShowDockAndAnchor);
			addButton("Flow Layout", ShowFlowLayout);
			addButton("Parent-Child Enable/Visible", ShowParentChildEnableVisible);
			addButton("Binding", ShowBinding);
			addButton("Scrolling", ShowScrolling);
			addButton("Epic battles", ShowScrollingEpicBattles);
			addButton("Epic battles details", ShowEpicBattleDetail);
			addButton("Scrolling Issue", ShowScrollingIssue);
			addButton("Nested Margin/Padding", ShowNestedMarginPadding);
			addButton("ListBox", ShowListBox);
			
			addButton("Hud FlagIndicator", ShowHudFlagIndicator);
			addButton("Hud PlayerIndicator", ShowHudPlayerIndicator);
			addButton("Hud LocationIndicator", ShowHudLocationIndicator);
			addButton("Hud PointScoreBar", ShowHudPointScoreBar);
			addButton("Hud ProgressPointScoreBar", ShowHudProgressPointScoreBar);
			addButton("Hud Chat", ShowHudChat);
			addButton("Hud Scoreboard", ShowHudScoreboard);
			addButton("Hud StatusBar", ShowHudStatusBar);
			addButton("Hud PlayerStatus", ShowHudPlayerStatus);
			addButton("Hud XpStatus", ShowHudXpStatus);
			addButton("Hud KillMessages", ShowHudKillMessages);
			addButton("Hud Projectiles", ShowHudProjectiles);
			
			addButton("Fonts", ShowFonts);
			
			addButton("ModelBox", ShowModelBox);
			addButton("Check/RadioBox", ShowCheckRadioBox);
			addButton("ComboBox", ShowComboBox);
			addButton("LegendPanel", ShowLegendPanel);
			
			addButton("TopMenuBar", ShowTopMenuBar);
			
			addButton("Barracks.EquipmentPanel", ShowBarracksEquipmentPanel);
			
			addButton("FlowChart", ShowFlowChart);
			addButton("TabControl", ShowTabControl);
			addButton("Skin Tiling", ShowSkinTiling);

			addButton("TextBox", ShowTextBox);

			addButton("SeqBattle StageStatusMessage", ShowSeqBattleStageStatusMessage);
			addButton("SeqBattle SpawnHint", ShowSeqBattleSpawnHint);

			addButton("Debug Equip", ShowDebugEquip);
			addButton("Weapon Equip", ShowWeaponEquip);

			addButton("Menu Tutorial", TutorialMenu);
			addButton("Menu Tutorial2", TutorialMenu2);

			addButton("Main Menu News", ClientMessages);
			addButton("Voting Panel", this.VotingPanel);
			addButton("Reporting Panel", this.ReportingPanel);
			addButton("Proposals", ProposalsPanel);

			addButton(" KillMessages + votingpanel layouting", KillMessagesPlusVoting);
			addButton("Squad screen", ShowSquadScreen);
			addButton("CurrencyLabel", ShowCurrencyLabel);
			addButton("Battle", ShowBattleSchedule);

			addButton("Raid Top Bar", ShowRaidTopBar);
		}

		/// <summary>
		/// Test scene with controls placed at fixed positions: a label, checkboxes, a button, a
		/// multiline text box, a combo box, a progress bar, a slider, a plain panel and a flow
		/// panel.
		/// </summary>
		private void ShowRandom()
		{
			_gui.Children.Clear();
			// Clearing the flag here is what makes Escape return to the menu instead of closing.
			_showingSelection = false;


			var text = new Label(DefaultAppearances.Label)
			{
				Text = @"test",
				Size = new Size(250, 100),
				Position = new Point(50, 50)
			};
			_gui.Add(text);

			var checkbox2 = new CheckBox(DefaultAppearances.CheckBox)
			{
				Text = "checkbox2",
				Position = new Point(300, 325),
				Size = new Size(100, 100),
			};
			_gui.Add(checkbox2);

			var checkbox = new CheckBox(DefaultAppearances.CheckBox)
			{
				Text = "Enable checkbox2",
				Position = new Point(100, 300),
				Size = new Size(200, 25),
				Checked = true,
			};
			// Checking or unchecking the first checkbox enables or disables checkbox2. The handler
			// runs only on later changes, so it does not set checkbox2's starting state.
			checkbox.CheckedChanged += sender =>
			{
				checkbox2.Enabled = ((CheckBox)sender).Checked;
			};
			_gui.Add(checkbox);

			var button1 = new Button(DefaultAppearances.Button)
			{
				Text = "Button",
				Position = new Point(100, 400),
				Size = new Size(150, 70),
				TextAlign = Alignment.MiddleCenter,
			};
			_gui.Add(button1);

			var textBox1 = new TextBox(DefaultAppearances.TextBox)
			{
				Text = "test",
				Position = new Point(100, 500),
				Size = new Size(150, 55),
				TextAlign = Alignment.TopCenter,
				Multiline = true,
			};
			_gui.Add(textBox1);

			var combobox = new ComboBox(DefaultAppearances.ComboBox)
			{
				Position = new Point(200, 600),
				Size = new Size(150, 25),
				Items = new List<string> { "item1", "item2", "item3", "item4", "item5", "item6", "item7", "item8", "item9" }
			};
			_gui.Add(combobox);

			var progressbar = new ProgressBar(DefaultAppearances.ProgressBar)
			{
				Position = new Point(350, 100),
				Size = new Size(200, 30),
				Direction = ProgressBarDirection.RightToLeft,
				Minimum = 0,
				Maximum = 100,
				Step = 3,
				Value = 30
			};
			// A click steps the bar up. On the wheel, only a positive Delta steps it up; zero and
			// negative deltas both step it down.
			progressbar.Click += sender => progressbar.Increment();
			progressbar.MouseWheel += (sender, e) =>
			{
				if (e.Delta > 0)
					progressbar.Increment();
				else
					progressbar.Decrement();
			};
			_gui.Add(progressbar);

			var slider = new Slider(Appearances.Slider)
			{
				Position = new Point(350, 200),
				Size = new Size(204, Appearances.Slider.Control.Default.Height),
				Minimum = 0,
				Maximum = 100,
				Snap = 5,
				TickFrequency = 20,
				SmallChange = 10,
				Value = 100
			};
			_gui.Add(slider);

			// Panel holding one undocked 100x100 red label, for comparison with the flow panel
			// below.
			var wrapperPanel0 = new Panel
			{
				Position = new Point(600, 20),
				Size = new Size(300, 300),
			};
			_gui.Add(wrapperPanel0);

			var label100 = new Label
			{
				Size = new Size(100, 100),
				Text = "1",
				BackColor = Color.Red,
				Dock = DockStyle.None,
			};
			wrapperPanel0.Children.Add(label100);

			var flow = new FlowLayoutPanel
			{
				Position = new Point(600, 400),
				Size = new Size(300, 300),
			};
			_gui.Add(flow);

			// Adds thirty buttons that grow by one pixel per index, from 20x20 at i = 0 up to
			// 49x49 at i = 29, so the flow panel has to wrap items of uneven size.
			for (int i = 0; i < 30; ++i)
			{
				var button = new Button(DefaultAppearances.Button)
				{
					Size = new Size(20 + i, 20 + i),
					Text = i.ToString()
				};
				flow.Children.Add(button);
			}

			// The first two labels are 320 wide, wider than the 300-wide flow panel they are added
			// to.
			var item1 = new Label
			{
				Size = new Size(320, 30),
				Text = "1",
				BackColor = Color.Red
			};
			var item2 = new Label
			{
				Size = new Size(320, 40),
				Text = "2",
				BackColor = Color.Blue
			};
			var item3 = new Label
			{
				Size = new Size(120, 20),
				Text = "3",
				BackColor = Color.Green
			};
			Label item4 = new Label
			{
				Size = new Size(120, 20),
				Text = "4",
				BackColor = Color.Green
			};

			flow.Children.Add(item1);
			flow.Children.Add(item2);
			flow.Children.Add(item3);
			flow.Children.Add(item4);
		}
	}
}
