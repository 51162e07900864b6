/*
 * Builds the sound options page: ten sliders bound to ManualConfig getters and setters, then a
 * column of voice preset radio boxes that play a sample yell when clicked. Back and Apply both
 * save the config. They rebuild sound rules and triggers only if the voice preset changed, and
 * always reapply channel levels; Back then returns to the options screen.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Sdk.Gui;
using static BelroTo.Sdk.Gui.DefaultAppearances;
using BelroTo.Sdk.Internals;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod.Systems.MainMenu
{
	class SoundOptionsScreen : BaseOptionsScreen
	{
		FlowLayoutPanel _voiceSelection;
		List<RadioBox> _voiceBoxes = new List<RadioBox>();

		public SoundOptionsScreen(MainMenuSystem system)
			: base(system, "Sound")
		{
		}

		protected override void AddOptions()
		{
			// The (int) cast stores sound quality as a whole number from 0 to 3, e.g. 2.0 becomes
			// 2. The volume sliders below run from 0 to 1 and pass 0.05 as their last argument.
			Panel.Children.Add(CreateFloatSliderPanel("Sound quality", 0, 3, 2, (val) => { ManualConfig.MyConfig.SetSoundQuality((int)val); }, () => ManualConfig.MyConfig.SoundQuality, 1f));
			Panel.Children.Add(CreateFloatSliderPanel("Master level", 0, 1, 1f, ManualConfig.MyConfig.SetMasterChannelVolume, () => ManualConfig.MyConfig.MasterChannelVolume, 0.05f));
			Panel.Children.Add(CreateFloatSliderPanel("Background", 0, 1, 1f, ManualConfig.MyConfig.SetBackgroundChannelVolume, () => ManualConfig.MyConfig.BackgroundChannelVolume, 0.05f));
			Panel.Children.Add(CreateFloatSliderPanel("Footsteps", 0, 1, 1f, ManualConfig.MyConfig.SetFootstepChannelVolume, () => ManualConfig.MyConfig.FootstepChannelVolume, 0.05f));
			Panel.Children.Add(CreateFloatSliderPanel("Voice", 0, 1, 1f, ManualConfig.MyConfig.SetVoiceChannelVolume, () => ManualConfig.MyConfig.VoiceChannelVolume, 0.05f));
			Panel.Children.Add(CreateFloatSliderPanel("Music", 0, 1, 1f, ManualConfig.MyConfig.SetMusicChannelVolume, () => ManualConfig.MyConfig.MusicChannelVolume, 0.05f));
			Panel.Children.Add(CreateFloatSliderPanel("Foley", 0, 1, 1f, ManualConfig.MyConfig.SetFoleyChannelVolume, () => ManualConfig.MyConfig.FoleyChannelVolume, 0.05f));
			Panel.Children.Add(CreateFloatSliderPanel("Dialog", 0, 1, 1f, ManualConfig.MyConfig.SetDialogChannelVolume, () => ManualConfig.MyConfig.DialogChannelVolume, 0.05f));
			Panel.Children.Add(CreateFloatSliderPanel("SFX", 0, 1, 1f, ManualConfig.MyConfig.SetSFXChannelVolume, () => ManualConfig.MyConfig.SFXChannelVolume, 0.05f));
			Panel.Children.Add(CreateFloatSliderPanel("UI", 0, 1, 1f, ManualConfig.MyConfig.SetUiChannelVolume, () => ManualConfig.MyConfig.UiChannelVolume, 0.05f));

			_voiceSelection = new FlowLayoutPanel
			{
				Anchor = AnchorStyle.Left,
				Dock = DockStyle.None,
				Size = new Size(120, 280),
				Position = new Point(200, 0),
				FlowDirection = FlowDirection.UserDefinedCenter
			};

			_voiceSelection.Children.Add(new Label(Appearances.WindowHeader)
			{
				Text = "Voice preset:",
				Size = new Size(50, 30),
				ForeColor = Colors.White,
				Dock = DockStyle.None,
				Font = DefaultAppearances.FontType.Regular(20),
				TextAlign = Alignment.BottomLeft
			});

			var voices = new List<string>
			{
				"male1_",
				"male2_",
				"male3_"
			};

			// A box starts checked only if its text equals the saved VoicePreset, so an unknown
			// preset leaves all three boxes unchecked.
			foreach (var voice in voices)
			{
				var radioBox = new RadioBox(Appearances.CheckBox)
				{
					Size = new Size(200, 25),
					Text = voice,
					Font = DefaultAppearances.FontType.Regular(20),
					Group = "regions",
					Checked = (voice == ManualConfig.MyConfig.VoicePreset)
				};

				// A click shows the preset name as a message and plays the sound keyed by that
				// name plus "trigger_yell", e.g. "male1_trigger_yell"; a missing key makes the
				// dictionary lookup throw.
				radioBox.Click += (sender) => { Game.Message(sender.Text, uint.MaxValue); SoundSystem.PlaySoundEvent(new List<SoundEvent> { SoundSystem._soundsDictionary[sender.Text + "trigger_yell"] }); };

				_voiceSelection.Children.Add(radioBox);
				// _voiceBoxes keeps the boxes so BackClick can find the checked one.
				_voiceBoxes.Add(radioBox);
			}
		}		

		protected override void BackClick(Control sender)
		{
			var previewsValue = ManualConfig.MyConfig.VoicePreset;
			// First throws if no box is checked.
			var newValue = _voiceBoxes.First(a => a.Checked).Text;
			ManualConfig.SaveConfig();

			// previewsValue is read before SaveConfig. A differing checked preset rebuilds rules
			// and triggers, while levels are reinitialised on every Back.
			if (previewsValue != newValue)
			{
				SoundSystem.InitializeSoundRulesAndTriggers();
			}

			SoundSystem.InitializeSoundLevels();
			System.OptionsAction();
		}

		protected override void ApplyClick(Control sender)
		{
			var previewsValue = ManualConfig.MyConfig.VoicePreset;
			var newValue = _voiceSelection.Text;
			ManualConfig.SaveConfig();

			if (previewsValue != newValue)
			{
				SoundSystem.InitializeSoundRulesAndTriggers();
			}

			// Apply keeps this screen open, unlike Back.
			SoundSystem.InitializeSoundLevels();
		}
	}
}
