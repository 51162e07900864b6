/*
 * Fills the shared options screen layout with seven clickable labels, from Graphics to Emote
 * commands, all styled alike. Each label forwards its click to the matching action on the
 * MainMenuSystem exposed as System. Back returns to the main menu through MenuAction, and the
 * screen reports no apply step. Each time the screen becomes visible, the Graphics entry is shown
 * or hidden depending on whether a battle is in progress and which game mode is running.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using UI = BelroTo.Sdk.Internals.UI;

namespace BelroTo.Mod.Systems.MainMenu
{
	class OptionsScreen : BaseOptionsScreen
	{
		/// <summary>
		/// These are kept as fields so OnVisibleChanged can toggle _graphics after AddOptions has
		/// built it; that method assumes AddOptions has already run.
		/// </summary>
		Label _graphics;
		Label _sound;
		Label _controls;
		Label _gameSettings;
		Label _keyBindings;
		Label _voiceKeyBindings;
		Label _emoteKeyBindings;

		public OptionsScreen(MainMenuSystem system)
			: base(system, "Options")
		{
		}

		/// <summary>
		/// Called by the base screen to populate Panel. Every label shares the corner indicator
		/// appearance, white 30-point text, a 200x50 size and a top anchor, and plays the confirm
		/// sound when clicked.
		/// </summary>
		protected override void AddOptions()
		{
			_graphics = new Label(Appearances.MediumCornerIndicatorSelection);
			_graphics.ForeColor = Color.White;
			_graphics.Text = "Graphics";
			_graphics.Font = Appearances.SongStd.Regular(30);
			_graphics.Size = new Size(200, 50);
			// x is half of (UI width minus 100), e.g. a 1920-wide UI gives 910; y is 50.
			_graphics.Position = new Point((UI.Size.X - 100) / 2, 50);
			_graphics.Anchor = AnchorStyle.Top;

			_graphics.Click += GraphicsClick;
			_graphics.ClickSound = "_confirm_button";

			Panel.Children.Add(_graphics);

			_sound = new Label(Appearances.MediumCornerIndicatorSelection);
			_sound.ForeColor = Color.White;
			_sound.Text = "Sound";
			_sound.Font = Appearances.SongStd.Regular(30);
			_sound.Size = new Size(200, 50);
			_sound.Position = new Point((UI.Size.X - 100) / 2, 50);
			_sound.Anchor = AnchorStyle.Top;

			_sound.Click += SoundClick;
			_sound.ClickSound = "_confirm_button";

			Panel.Children.Add(_sound);

			_controls = new Label(Appearances.MediumCornerIndicatorSelection);
			_controls.ForeColor = Color.White;
			_controls.Text = "Controls";
			_controls.Font = Appearances.SongStd.Regular(30);
			_controls.Size = new Size(200, 50);
			_controls.Position = new Point((UI.Size.X - 100) / 2, 50);
			_controls.Anchor = AnchorStyle.Top;

			_controls.Click += ControlsClick;
			_controls.ClickSound = "_confirm_button";

			Panel.Children.Add(_controls);

			_gameSettings = new Label(Appearances.MediumCornerIndicatorSelection);
			_gameSettings.ForeColor = Color.White;
			_gameSettings.Text = "Game";
			_gameSettings.Font = Appearances.SongStd.Regular(30);
			_gameSettings.Size = new Size(200, 50);
			_gameSettings.Position = new Point((UI.Size.X - 100) / 2, 50);
			_gameSettings.Anchor = AnchorStyle.Top;

			_gameSettings.Click += GameClick;
			_gameSettings.ClickSound = "_confirm_button";

			Panel.Children.Add(_gameSettings);

			_keyBindings = new Label(Appearances.MediumCornerIndicatorSelection);
			_keyBindings.ForeColor = Color.White;
			_keyBindings.Text = "Key bindings";
			_keyBindings.Font = Appearances.SongStd.Regular(30);
			_keyBindings.Size = new Size(200, 50);
			_keyBindings.Position = new Point((UI.Size.X - 100) / 2, 50);
			_keyBindings.Anchor = AnchorStyle.Top;

			_keyBindings.Click += KeyBindingsClick;
			_keyBindings.ClickSound = "_confirm_button";

			Panel.Children.Add(_keyBindings);

			_voiceKeyBindings = new Label(Appearances.MediumCornerIndicatorSelection);
			_voiceKeyBindings.ForeColor = Color.White;
			_voiceKeyBindings.Text = "Voice commands";
			_voiceKeyBindings.Font = Appearances.SongStd.Regular(30);
			_voiceKeyBindings.Size = new Size(200, 50);
			_voiceKeyBindings.Position = new Point((UI.Size.X - 100) / 2, 50);
			_voiceKeyBindings.Anchor = AnchorStyle.Top;

			_voiceKeyBindings.Click += VoiceKeyBindingsClick;
			_voiceKeyBindings.ClickSound = "_confirm_button";

			Panel.Children.Add(_voiceKeyBindings);

			_emoteKeyBindings = new Label(Appearances.MediumCornerIndicatorSelection);
			_emoteKeyBindings.ForeColor = Color.White;
			_emoteKeyBindings.Text = "Emote commands";
			_emoteKeyBindings.Font = Appearances.SongStd.Regular(30);
			_emoteKeyBindings.Size = new Size(200, 50);
			_emoteKeyBindings.Position = new Point((UI.Size.X - 100) / 2, 50);
			_emoteKeyBindings.Anchor = AnchorStyle.Top;

			_emoteKeyBindings.Click += EmoteKeyBindingsClick;
			_emoteKeyBindings.ClickSound = "_confirm_button";

			Panel.Children.Add(_emoteKeyBindings);
		}

		/// <summary>
		/// Only a change to visible re-evaluates the Graphics entry; hiding the screen leaves it as
		/// it was.
		/// </summary>
		protected override void OnVisibleChanged(bool causedByParent)
		{
			base.OnVisibleChanged(causedByParent);

			if (Visible)
			{
				// Graphics is shown outside battle, and during a battle only in the main menu or
				// barracks mode; e.g. an active battle in any other mode hides it.
				_graphics.Visible = !BattleEvent.IsBattleActive || BelroTo.Game is MainMenuGameMode || BelroTo.Game is GameModes.Barracks.BarracksGameMode;
			}
		}

		/// <summary>
		/// Each click handler ignores sender and only calls one MainMenuSystem action.
		/// </summary>
		void GraphicsClick(Control sender)
		{
			System.GraphicsAction();
		}

		void SoundClick(Control sender)
		{
			System.SoundAction();
		}

		void ControlsClick(Control sender)
		{
			System.ControlsAction();
		}

		void GameClick(Control sender)
		{
			System.GameSettingsAction();
		}

		void KeyBindingsClick(Control sender)
		{
			System.KeyBindingsAction();
		}	

		void VoiceKeyBindingsClick(Control sender)
		{
			System.VoiceKeyBindingsAction();
		}

		void EmoteKeyBindingsClick(Control sender)
		{
			System.EmoteKeyBindingsAction();
		}

		/// <summary>
		/// Back goes straight to the main menu via MenuAction.
		/// </summary>
		protected override void BackClick(Control sender)
		{
			System.MenuAction();
		}

		protected override void ApplyClick(Control sender)
		{
			
		}

		/// <summary>
		/// Reports that this screen has no apply step; ApplyClick leaves settings untouched.
		/// </summary>
		protected override bool ApplyVisible()
		{
			return false;
		}
	}
}
