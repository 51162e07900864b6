/*
 * Builds test panels for HUD controls. Each Show method clears the shared _gui children and resets
 * _showingSelection. It then places one HUD control and wires sliders, check boxes or buttons
 * whose event handlers write straight into that control's properties or call its methods. Inputs
 * placed at Sdk.Internals.UI.Size.Y minus an offset keep a fixed distance above the bottom edge of
 * the UI.
 */
using System;

using BelroTo.Mod.Gui1.Controls.Hud;

using BelroTo.Sdk;
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod.Gui1
{
	partial class GuiControlsTest
	{
		#region Panel: StatusBar
		/// <summary>
		/// Shows a StatusBar at value 0.5, two check boxes that choose its type, and a slider that
		/// drives its value.
		/// </summary>
		private void ShowHudStatusBar()
		{
			_gui.Children.Clear();
			_showingSelection = false;

			// The control being tested.
			StatusBar widget = new StatusBar();

			CheckBox typeHealth = new CheckBox(DefaultAppearances.CheckBox);
			CheckBox typeStamina = new CheckBox(DefaultAppearances.CheckBox);
			// Guards setType against re-entry: if assigning Checked inside setType raises
			// CheckedChanged, the nested call returns at once instead of looping.
			bool settingType = false;
			Action<StatusBar.StatusBarType> setType = type =>
			{
				if (settingType)
				{
					return;
				}

				settingType = true;
				// Each handler passes a fixed type whatever the box's new state, and both boxes
				// are reassigned here, so at most one box stays checked.
				typeHealth.Checked = type == StatusBar.StatusBarType.Health;
				typeStamina.Checked = type == StatusBar.StatusBarType.Stamina;
				widget.Type = type;
				settingType = false;
			};

			widget.Value = 0.5F;
			widget.Position = new Point(100, 100);
			_gui.Add(widget);

			typeHealth.Text = "Health";
			// Checked is set before any handler is attached, so this first check does not go
			// through setType.
			typeHealth.Checked = true;
			// With a UI height of 600 this gives Y = 550, so Health sits 50 pixels above the
			// bottom and Stamina 25 pixels higher.
			typeHealth.Position = new Point(350, Sdk.Internals.UI.Size.Y - 50);
			typeHealth.Size = new Size(150, 25);
			typeHealth.CheckedChanged += (sender) => setType(StatusBar.StatusBarType.Health);

			typeStamina.Text = "Stamina";
			typeStamina.Position = new Point(350, Sdk.Internals.UI.Size.Y - 75);
			typeStamina.Size = new Size(150, 25);
			typeStamina.CheckedChanged += (sender) => setType(StatusBar.StatusBarType.Stamina);

			_gui.Add(typeHealth, typeStamina);

			Slider slider = new Slider(DefaultAppearances.Slider);
			slider.Size = new Size(200, 25);
			slider.Position = new Point(50, Sdk.Internals.UI.Size.Y - 50);
			slider.Value = 0.5F;
			// The sender is cast back to Slider to read its new value. The slider and the bar both
			// start at 0.5, so they agree before the first move.
			slider.ValueChanged += (sender) => widget.Value = ((Slider)sender).Value;
			_gui.Add(slider);
		}
		#endregion

		#region Panel: PlayerStatus
		/// <summary>
		/// Shows a PlayerStatus and stacks five sliders 30 pixels apart, from 50 to 170 pixels
		/// above the bottom, plus a Level-up button.
		/// </summary>
		private void ShowHudPlayerStatus()
		{
			_gui.Children.Clear();
			_showingSelection = false;

			// The control being tested.
			PlayerStatus widget = new PlayerStatus();
			widget.Health = 0.5F;
			widget.Shield = 0.5F;
			widget.Position = new Point(100, 100);
			widget.Anchor = AnchorStyle.Bottom | AnchorStyle.Left;
			_gui.Add(widget);

			Slider health = new Slider(DefaultAppearances.Slider);
			health.Size = new Size(200, 25);
			health.Position = new Point(500, Sdk.Internals.UI.Size.Y - 50);
			health.Value = 0.5F;
			health.ValueChanged += (sender) => widget.Health = ((Slider)sender).Value;
			_gui.Add(health);

			Slider shield = new Slider(DefaultAppearances.Slider);
			shield.Size = new Size(200, 25);
			shield.Position = new Point(500, Sdk.Internals.UI.Size.Y - 80);
			shield.Value = 0.5F;
			shield.ValueChanged += (sender) => widget.Shield = ((Slider)sender).Value;
			_gui.Add(shield);

			Slider progress = new Slider(DefaultAppearances.Slider);
			progress.Size = new Size(200, 25);
			progress.Position = new Point(500, Sdk.Internals.UI.Size.Y - 110);
			progress.Value = 0;
			// LevelProgress is never set directly, so the widget keeps its own value until this
			// slider first moves.
			progress.ValueChanged += (sender) => widget.LevelProgress = ((Slider)sender).Value;
			_gui.Add(progress);

			Slider level = new Slider(DefaultAppearances.Slider);
			level.Size = new Size(200, 25);
			level.Position = new Point(500, Sdk.Internals.UI.Size.Y - 140);
			// The int cast in the handler truncates any fraction toward zero. Snap 1 makes the
			// slider move in whole steps from -1 to 50.
			level.Minimum = -1;
			level.Maximum = 50;
			level.Snap = 1;
			level.Value = -1;
			level.ValueChanged += (sender) => widget.Level = (int)((Slider)sender).Value;
			_gui.Add(level);

			Slider currency = new Slider(DefaultAppearances.Slider);
			currency.Size = new Size(200, 25);
			currency.Position = new Point(500, Sdk.Internals.UI.Size.Y - 170);
			currency.Minimum = -1;
			currency.Maximum = 9999;
			currency.Snap = 1;
			currency.Value = -1;
			currency.ValueChanged += (sender) => widget.Currency = (int)((Slider)sender).Value;
			_gui.Add(currency);

			Button button = new Button(DefaultAppearances.Button);
			button.Size = new Size(150, 30);
			button.Position = new Point(300, Sdk.Internals.UI.Size.Y - 50);
			button.Text = "Level-up";
			// This only calls NotifyLevelUp and leaves Level untouched, so the notification and
			// the level slider can be tested separately.
			button.Click += (sender) => widget.NotifyLevelUp();
			_gui.Add(button);
		}
		#endregion

		#region Panel: XpStatus
		/// <summary>
		/// Shows an XpStatus; each click adds the BattlePlayed reward with an amount of 500.
		/// </summary>
		private void ShowHudXpStatus()
		{
			_gui.Children.Clear();
			_showingSelection = false;

			XpStatus widget = new XpStatus();
			widget.Position = new Point(100, 100);
			widget.Anchor = AnchorStyle.Bottom | AnchorStyle.Left;
			_gui.Add(widget);

			Button button = new Button(DefaultAppearances.Button);
			button.Text = "Add random";

			button.Size = new Size(150, 30);
			button.Position = new Point(400, 500);
			button.Click += (sender) =>
			{
				widget.Add(Battlegrounds.Logic.Battlegrounds.XpRewards.BattlePlayed, 500);
			};

			_gui.Add(button);
		}
		#endregion

		#region Panel: KillMessages
		private void ShowHudKillMessages()
		{
			_gui.Children.Clear();
			_showingSelection = false;

			// Unlike the other panels, this widget is added with an alignment and padding as well
			// as its own Position.
			KillMessages widget = new KillMessages(false);
			widget.Position = new Point(100, 100);
			widget.Anchor = AnchorStyle.Bottom | AnchorStyle.Left;
			_gui.Add(widget, Alignment.BottomLeft, new Padding(50, 0, 0, 400));

			Button button = new Button(DefaultAppearances.Button);
			button.Text = "random";

			button.Size = new Size(150, 30);
			button.Position = new Point(400, 500);
			button.Click += (sender) =>
			{
				// A new Random is created on each click and draws the type, names, colors and
				// player flags for one message.
				Random random = new Random();
				string[] names = {
					"Clint Eastbot", "Bot Marley", "Bot Dylan", "The Botfather", "Bot Bernanke", "Vladimir Botin",
					"Johann Sebastian Bot", "Napoleon Botaparte", "Barack Botama", "Botney Spears", "George W. Bot", "Humphrey Botgart",
					"Pol Bot", "Harry Botter", "Bot Springsteen", "Bot Dog", "Botweiser", "Bothole Surfer", "Ludwig van Bothoven",
					"Jon Bot Jovi", "Albot Einstein", "Steven Spielbot", "Greta Garbot", "Ozzy Osbot", "Robot De Niro", "Botthead",
					"David Botie"
				};

				KillMessages.Type[] types = new[]
				{
					KillMessages.Type.Kill,
					KillMessages.Type.TeamKill,
					KillMessages.Type.Suicide,
				};

				// Both persons are created up front, so the switch can assign their fields
				// directly; for Suicide the Offender keeps its default values.
				KillMessages.Item item = new KillMessages.Item {
					Offender = new KillMessages.Person(),
					Victim = new KillMessages.Person()
				};
				item.Type = types[random.Next(types.Length)];

				switch (item.Type)
				{
					case KillMessages.Type.Kill:
						item.Offender.Name = names[random.Next(names.Length)];
						item.Offender.Color = Color.Random();
						item.Offender.IsPlayer = random.Next(2) == 1;

						item.Victim.Name = names[random.Next(names.Length)];
						item.Victim.Color = Color.Random();
						// The victim can be the player only when the offender is not, so at most
						// one side of a message is flagged as the player.
						item.Victim.IsPlayer = !item.Offender.IsPlayer && random.Next(2) == 1;
						break;
					case KillMessages.Type.TeamKill:
						item.Offender.Name = names[random.Next(names.Length)];
						item.Offender.Color = Color.Random();
						item.Offender.IsPlayer = random.Next(2) == 1;

						item.Victim.Name = names[random.Next(names.Length)];
						// A team kill gives the victim the offender's color instead of a random
						// one.
						item.Victim.Color = item.Offender.Color;
						item.Victim.IsPlayer = !item.Offender.IsPlayer && random.Next(2) == 1;
						break;
					case KillMessages.Type.Suicide:
						item.Victim.Name = names[random.Next(names.Length)];
						item.Victim.Color = Color.Random();
						item.Victim.IsPlayer = random.Next(2) == 1;
						break;
				}

				widget.Add(item, 10);
			};

			_gui.Add(button);
		}
		#endregion

		#region Panel: Projectiles Left
		/// <summary>
		/// Shows a ProjectilesWidget with fixed counts of 15 left out of 99 and no controls to
		/// change them.
		/// </summary>
		private void ShowHudProjectiles()
		{
			_gui.Children.Clear();
			_showingSelection = false;

			ProjectilesWidget widget = new ProjectilesWidget();
			widget.Left = 15;
			widget.Total = 99;
			widget.Position = new Point(100, 100);
			widget.Anchor = AnchorStyle.Bottom | AnchorStyle.Left;
			_gui.Add(widget);
		}
		#endregion

	}
}
