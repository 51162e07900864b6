/*
 * An options screen for binding each VoiceCommandsAction to a key. AddOptions creates one row per
 * action with a clickable label, recording each label by action. A label click starts capture by
 * setting the flag, remembering the action and hooking GameOnFrameStarted to every frame; that
 * handler polls all key codes until one is clicked, then unhooks itself, and Escape cancels.
 * Bindings change in VoiceCommandsInputConfig.Bindings in memory, and Apply or Back save them and
 * reinitialize the voice command sound events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using KeyCode = BelroTo.Sdk.Internals.KeyCode;
using BelroTo.Sdk;

namespace BelroTo.Mod.Systems.MainMenu
{
    internal class VoiceCommandsBindings : BaseOptionsScreen
    {
        /// <summary>
        /// Set from a label click until a key is pressed; during that time other labels and the
        /// reset button do nothing.
        /// </summary>
        private bool _keyBindingInProcess;
        /// <summary>
        /// Action awaiting a new key; read only while capture is active.
        /// </summary>
        private VoiceCommandsAction _keyBinding;
        /// <summary>
        /// Label for each action, used to update its text after capture or reset; AddOptions clears
        /// it first so a rebuild does not fail on duplicate keys in Add.
        /// </summary>
        private Dictionary<VoiceCommandsAction, Label> _keyBindingLabels = new Dictionary<VoiceCommandsAction, Label>();

        public VoiceCommandsBindings(MainMenuSystem system) : base(system, "Voice commands key bindings")
        {
        }

        protected override void AddOptions()
        {
            _keyBindingLabels.Clear();
            // Builds a row for every enum value, in declaration order.
            foreach (VoiceCommandsAction key in Enum.GetValues(typeof(VoiceCommandsAction)).Cast<VoiceCommandsAction>())
            {
                Panel.Children.Add(CreateBindingKeyPanel(key));
            }
            Label resetBtn = new Label(Gui1.Appearances.MediumCornerIndicatorSelection);
            resetBtn.ForeColor = Color.White;
            resetBtn.Text = "Reset Defaults";
            // Shown under the same condition that governs the Apply button.
            resetBtn.Visible = ApplyVisible();
            resetBtn.Font = Gui1.Appearances.SongStd.Regular(30);
            resetBtn.Margin = new Padding(30);
            resetBtn.Size = new Size(200, 30);
            resetBtn.TextSizing = TextSizing.ByWidth;
            resetBtn.TextAlign = Alignment.Center;
            resetBtn.Click += sender =>
            {
                if (_keyBindingInProcess)
                {
                    return;
                }
                // Resets bindings in memory to their defaults and refreshes every label; saving
                // waits for Apply or Back.
                VoiceCommandsInputConfig.ResetDefault();
                foreach (var pair in _keyBindingLabels)
                {
                    pair.Value.Text = GetKeyCodeString(pair.Key);
                }
            };
            Panel.Children.Add(resetBtn);
        }

        protected override void BackClick(Control sender)
        {
            VoiceCommandsInputConfig.SaveConfig();
            System.OptionsAction();
            // Leaving the screen clears the capture flag.
            _keyBindingInProcess = false;
            BelroTo.Game?.VoiceCommands?.InitializeSoundEvents();
        }

        protected override void ApplyClick(Control sender)
        {
            VoiceCommandsInputConfig.SaveConfig();
            BelroTo.Game?.VoiceCommands?.InitializeSoundEvents();
        }
        
        /// <summary>
        /// The closure captures key, so clicking a row rebinds that row's action.
        /// </summary>
        protected Panel CreateBindingKeyPanel(VoiceCommandsAction key)
        {
            var pnl = CreateOptionPanel(key.PrettyName());
            var keyButton = new Label();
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
                // Hooked once per capture; the handler unhooks itself after the first clicked key.
                Sdk.Internals.Game.FrameStarted += GameOnFrameStarted;
            };
            _keyBindingLabels.Add(key, keyButton);
            pnl.Children.Add(keyButton);
            return pnl;
        }
        
        private void GameOnFrameStarted(float time)
        {
            // Every KeyCode is tested each frame in enum order, and the first clicked one is
            // taken; with none clicked, capture carries on next frame.
            foreach (KeyCode keyCode in Enum.GetValues(typeof(KeyCode)).Cast<KeyCode>())
            {
                if (!Sdk.Internals.Input.KeyClicked(keyCode))
                {
                    continue;
                }
                _keyBindingInProcess = false;
                Sdk.Internals.Game.FrameStarted -= GameOnFrameStarted;
                // Escape cancels and shows the existing binding again without changing it.
                if (keyCode == KeyCode.Escape)
                {
                    _keyBindingLabels[_keyBinding].Text = GetKeyCodeString(_keyBinding);
                    return;
                }
                _keyBindingLabels[_keyBinding].Text = keyCode.PrettyName();
                // The indexer inserts or overwrites, so an unbound action gains a binding.
                VoiceCommandsInputConfig.Bindings[_keyBinding] = keyCode;
                return;
            }
        }

        private string GetKeyCodeString(VoiceCommandsAction key)
        {
            // Shows empty text for an action with no binding.
            if (!VoiceCommandsInputConfig.Bindings.TryGetValue(key, out var keyCode))
            {
                return "";
            }
            return keyCode.PrettyName();
        }
    }
}
