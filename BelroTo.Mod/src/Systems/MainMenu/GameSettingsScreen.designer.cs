using System;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod.Systems.MainMenu
{
    internal class GameSettingsScreen : BaseOptionsScreen
    {
        public GameSettingsScreen(MainMenuSystem system) : base(system, "GameOptions")
        {

        }

        protected override void AddOptions()
        {
            Panel.Children.Add(CreateFloatSliderPanel("Corpses limit", 1,200,20, f => { ManualConfig.MyConfig.CoprsesNumber = (int)f; }, () => ManualConfig.MyConfig.CoprsesNumber,5));
            Panel.Children.Add(CreateFloatSliderPanel("Arrows limit", 1, 200, 20, f => { ManualConfig.MyConfig.ArrowsNumber = (int)f; }, () => ManualConfig.MyConfig.ArrowsNumber, 5));
            Panel.Children.Add(CreateBoolOptionPanel("Disable in-game chat", b => { ManualConfig.MyConfig.DisableChat = b; }, () => ManualConfig.MyConfig.DisableChat));
            Panel.Children.Add(CreateBoolOptionPanel("Disable chat voice commands", b => { ManualConfig.MyConfig.DisableChatVoiceCommands = b; }, () => ManualConfig.MyConfig.DisableChatVoiceCommands));
        }

        protected override void BackClick(Control sender)
        {
            ManualConfig.SaveConfig();
            System.OptionsAction();
        }

        protected override void ApplyClick(Control sender)
        {
            ManualConfig.SaveConfig();
        }

        protected Panel CreateTextInputPanel(string name, int max_string, Action<string> setter, Func<string> getter)
        {
            Panel panel = CreateOptionPanel(name);
            TextBox text_input_panel = new TextBox();
            text_input_panel.Font = DefaultAppearances.FontType.Regular(20);
            text_input_panel.BackColor = Color.Gray;
            text_input_panel.ForeColor = Color.Black;
            text_input_panel.Size = new Size(200, 30);
            text_input_panel.Position = new Point(500, 0);

            text_input_panel.Text = getter();
            text_input_panel.TextChanged += sender =>
            {
                if (text_input_panel.Text.Length > max_string)
                {
                    text_input_panel.Text = text_input_panel.Text.Substring(0, max_string);
                }
                setter(text_input_panel.Text);
            };

            panel.Children.Add(text_input_panel);
            return panel;
        }

    }
}
