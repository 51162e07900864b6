using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Systems.MainMenu
{
    internal class KeyBindingsScreen : BaseOptionsScreen
    {
        private Dictionary<MappedInputKey, Label> _keyBindingLabels = new Dictionary<MappedInputKey, Label>();
        private bool _keyBindingInProcess;
        private MappedInputKey _keyBinding;

        public KeyBindingsScreen(MainMenuSystem system)
            : base(system, "Key bindings")
        {
        }

        protected override void AddOptions()
        {
            _keyBindingLabels.Clear();
            foreach (var key in Enum.GetValues(typeof(MappedInputKey)).Cast<MappedInputKey>())
            {
                Panel.Children.Add(CreateBindingKeyPanel(key));
            }

            var reset_lable = new Label(Appearances.MediumCornerIndicatorSelection);
            reset_lable.ForeColor = Color.White;
            reset_lable.Text = "Reset Defaults";
            reset_lable.Visible = ApplyVisible();
            reset_lable.Font = Appearances.SongStd.Regular(30);
            reset_lable.Margin = new Padding(30);
            reset_lable.Size = new Size(200, 30);
            reset_lable.TextSizing = TextSizing.None;
            reset_lable.TextAlign = Alignment.Center;
            reset_lable.Click += sender =>
            {
                if (_keyBindingInProcess)
                {
                    return;
                }
                MappedInputConfig.ResetDefault();
                foreach (var label in _keyBindingLabels)
                {
                    label.Value.Text = GetKeyCodeString(label.Key);
                }

            };

            Panel.Children.Add(reset_lable);
        }

        protected override void BackClick(Control sender)
        {
            MappedInputConfig.SaveConfig();
            System.OptionsAction();
            _keyBindingInProcess = false;
        }

        protected override void ApplyClick(Control sender)
        {
            MappedInputConfig.SaveConfig();
        }

        protected Panel CreateBindingKeyPanel(MappedInputKey key)
        {
            Panel panel = CreateOptionPanel(key.PrettyName());
            Label keyButton = new Label();
            keyButton.Font = DefaultAppearances.FontType.Regular(20);
            keyButton.BackColor = Color.Gray;
            keyButton.ForeColor = Color.Black;
            keyButton.Size = new Size(200, 30);
            keyButton.Position = new Point(500, 0);
            keyButton.Text = GetKeyCodeString(key);

            keyButton.Click += sender =>
            {
                if (_keyBindingInProcess)
                {
                    return;
                }
                _keyBindingInProcess = true;
                _keyBinding = key;
                keyButton.Text = "PRESS BUTTON";
                Game.FrameStarted += GameOnFrameStarted;
            };
            _keyBindingLabels.Add(key, keyButton);
            panel.Children.Add(keyButton);
            return panel;
        }

        private void GameOnFrameStarted(float time)
        {
            foreach (var keyCode in Enum.GetValues(typeof(KeyCode)).Cast<KeyCode>())
            {
                if (Input.KeyClicked(keyCode))
                {
                    _keyBindingInProcess = false;
                    Game.FrameStarted -= GameOnFrameStarted;
                    if (keyCode == KeyCode.ESCAPE)
                    {
                        _keyBindingLabels[_keyBinding].Text = GetKeyCodeString(_keyBinding);
                    }
                    else
                    {
                        _keyBindingLabels[_keyBinding].Text = keyCode.PrettyName();
                        MappedInputConfig.Bindings[_keyBinding] = keyCode;
                    }
                    break;
                }
            }
        }

        public static string GetKeyCodeString(MappedInputKey key)
        {
            return !MappedInputConfig.Bindings.TryGetValue(key, out var keyCode) ? "" : keyCode.PrettyName();
        }
    }
}
