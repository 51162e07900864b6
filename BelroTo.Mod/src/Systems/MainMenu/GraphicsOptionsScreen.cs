/*
 * Builds a graphics options page with one row per entry in Sdk.Internals.Options, then adds four
 * fixed sliders. Each row has a name label and an editor chosen by the option's type. Changing a
 * row's editor stores the new value in Sdk.Internals.Options, disables the screen's Panel, and
 * calls InitOptions. The four fixed sliders read and write ManualConfig.MyConfig through a getter
 * and setter lambda pair instead. Back and Apply both save ManualConfig, and Back also hands
 * control to System.OptionsAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod.Systems.MainMenu
{
    class GraphicsOptionsScreen : BaseOptionsScreen
    {
        public bool _hasChanged = false;

        public GraphicsOptionsScreen(MainMenuSystem system) : base(system, "Graphics")
        {            
        }

        void OptionsChanged()
        {
        }

        /// <summary>
        /// Fills the page in two passes: first the rows driven by option descriptors, in index
        /// order, and then the four hard-coded sliders below them.
        /// </summary>
        protected override void AddOptions()
        {
            // Each index gets one descriptor lookup, and that index is passed on to the
            // type-specific builder, which reads and writes the same option slot.
            for (int i = 0; i < Sdk.Internals.Options.Count; ++i)
            {
				var desc = Sdk.Internals.Options.GetDesc(i);

                Panel optionContainer = new Panel();
                optionContainer.Size = new Size(OPTIONS_CONTAINER_WIDTH, 30);
                optionContainer.Margin = new Padding(0, 0, 0, 5);
                // A disabled option greys out its whole row, label included, not just the editor.
                optionContainer.Enabled = desc.Enabled;

                Label label = new Label();
                label.Text = desc.Name;
                label.Size = new Size(200, 30);
                label.ForeColor = Sdk.Color.White;
                label.Position = new Point(0, 0);
				label.TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Distorted;
				label.TextAlign = Alignment.MiddleLeft;
                optionContainer.Children.Add(label);

                // A type outside these four cases gets a row with only its label and no editor.
                switch (desc.Type)
                {
                    case Sdk.Internals.OptionType.Bool:
                        InitOptions_Bool(i, optionContainer);
                        break;

                    case Sdk.Internals.OptionType.Float:
                        InitOptions_Float(i, optionContainer);
                        break;

                    case Sdk.Internals.OptionType.Int:
                        InitOptions_Int(i, optionContainer);
                        break;

                    case Sdk.Internals.OptionType.List:
                        InitOptions_List(i, optionContainer);
                        break;
                }

                Panel.Children.Add(optionContainer);
            }


            // These sliders bypass Sdk.Internals.Options, so their values go through ManualConfig,
            // which is written out by the SaveConfig calls in BackClick and ApplyClick.
            Panel.Children.Add(CreateFloatSliderPanel("Shadow quality", 0, 2, 1, val => {
                OptionsChanged();
                // The float slider value is truncated to int, so 1.6 becomes shadow quality 1.
                ManualConfig.MyConfig.SetShadowQuality((int)val);
            }, () => {
                return ManualConfig.MyConfig.ShadowQuality;
            }, 1f));


            Panel.Children.Add(CreateFloatSliderPanel("Object quality", 0, 1, 1, val => {
                OptionsChanged();
                ManualConfig.MyConfig.SetLodDistance(val);
            }, () => {
                return ManualConfig.MyConfig.LodDistance;
            }, 0.1f));


            Panel.Children.Add(CreateFloatSliderPanel("Grass view distance", 0.5f, 1, 1, val => {
                OptionsChanged();
                ManualConfig.MyConfig.SetGrassDistance(val);
            }, () => {
                return ManualConfig.MyConfig.GrassDistance;
            }, 0.1f));


            Panel.Children.Add(CreateFloatSliderPanel("Grass density", 0.5f, 1, 1, val => {
                OptionsChanged();
                ManualConfig.MyConfig.SetGrassDensity(val);
            }, () => {
                return ManualConfig.MyConfig.GrassDensity;
            }, 0.1f));
        }

        /// <summary>
        /// Adds a single checkbox whose checked state mirrors the boolean option.
        /// </summary>
        private void InitOptions_Bool(int optionIndex, Panel optionPanel)
        {			
			var checkbox = new CheckBox(DefaultAppearances.CheckBox);
            checkbox.Text = "Enabled";
            checkbox.Size = new Size(120, 30);
            checkbox.Position = new Point(250, 0);
            checkbox.Checked = Sdk.Internals.Options.GetBoolValue(optionIndex);
            checkbox.Enabled = Sdk.Internals.Options.GetDesc(optionIndex).Enabled;
            checkbox.CheckedChanged += (sender) =>
            {
                OptionsChanged();
                // The Panel is disabled before the value is stored and InitOptions is called,
                // which blocks further input on the screen during that work.
                Panel.Enabled = false;
                var newValue = ((CheckBox)sender).Checked;
                Sdk.Internals.Options.SetBoolValue(optionIndex, newValue);
                InitOptions();
            };
            optionPanel.Children.Add(checkbox);
        }

        private void InitOptions_Float(int optionIndex, Panel optionPanel)
        {
            var floatDesc = Sdk.Internals.Options.GetFloatDesc(optionIndex);
            var currentValue = Sdk.Internals.Options.GetFloatValue(optionIndex);

            var track = new Slider(DefaultAppearances.Slider);
            track.Size = new Size(200, 30);
            track.Position = new Point(250, 0);
            track.Minimum = floatDesc.Min;
            track.Maximum = floatDesc.Max;
            track.Value = currentValue;
            // The step is a fifth of the range, so Min 0 and Max 1 give a step of 0.2.
            track.SmallChange = (floatDesc.Max - floatDesc.Min) / 5;
            track.ValueChanged += (sender) =>
            {
                OptionsChanged();
                Panel.Enabled = false;
                var newValue = ((Slider)sender).Value;
                Sdk.Internals.Options.SetFloatValue(optionIndex, newValue);
                InitOptions();
            };
            optionPanel.Children.Add(track);
        }

        private void InitOptions_Int(int optionIndex, Panel optionPanel)
        {
            var intDesc = Sdk.Internals.Options.GetIntDesc(optionIndex);
            var currentValue = Sdk.Internals.Options.GetIntValue(optionIndex);

            // The bounds are inclusive, so Min 0 and Max 2 produce three checkboxes labelled 0, 1
            // and 2, and only the one equal to the current value starts checked.
            for (int j = intDesc.Min; j <= intDesc.Max; ++j)
            {
                // Copies j because a C# for-loop variable is shared across iterations, so a lambda
                // capturing j directly would see its final value.
                var optionValue = j;
				var checkbox = new CheckBox(DefaultAppearances.CheckBox);
                checkbox.Text = j.ToString();
                checkbox.Checked = (j == currentValue);
                checkbox.Size = new Size(100, 30);
                // The x position uses the value j itself, not j minus Min: with Min 0 the boxes
                // sit at 250, 370 and 490, while with Min 1 the first box starts at 370.
                checkbox.Position = new Point(250 + j * 120, 0);
                checkbox.CheckedChanged += (sender) =>
                {
                    OptionsChanged();
                    Panel.Enabled = false;
                    Sdk.Internals.Options.SetIntValue(optionIndex, optionValue);
                    InitOptions();
                };
                optionPanel.Children.Add(checkbox);
            }
        }

        private void InitOptions_List(int optionIndex, Panel optionPanel)
        {
            var listDesc = Sdk.Internals.Options.GetListDesc(optionIndex);
            var currentValue = Sdk.Internals.Options.GetListValue(optionIndex);

            // Builds one checkbox per list item, and each item can be disabled on its own.
            for (int j = 0; j < listDesc.Items.Count(); ++j)
            {
                var optionItem = listDesc.Items[j];
                // Gives each handler its own index, for the same loop-capture reason as in
                // InitOptions_Int.
                var optionItemIndex = j;

				var checkbox = new CheckBox(DefaultAppearances.CheckBox);
                checkbox.Text = optionItem.Name;
                checkbox.Enabled = optionItem.Enabled;
                // GetListValue is compared against the item position, so the stored list value is
                // an item index.
                checkbox.Checked = (j == currentValue);
                checkbox.Size = new Size(100, 30);
                checkbox.Position = new Point(250 + j * 120, 0);
                checkbox.CheckedChanged += (sender) =>
                {
                    OptionsChanged();
                    Panel.Enabled = false;
                    Sdk.Internals.Options.SetListValue(optionIndex, optionItemIndex);
                    InitOptions();
                };
                optionPanel.Children.Add(checkbox);
            }
        }

        /// <summary>
        /// Saves before leaving, so changes made to the sliders persist when control passes to
        /// System.OptionsAction.
        /// </summary>
        protected override void BackClick(Control sender)
        {
            ManualConfig.SaveConfig();
            System.OptionsAction();
        }

        /// <summary>
        /// Saves without leaving the screen.
        /// </summary>
        protected override void ApplyClick(Control sender)
        {
            ManualConfig.SaveConfig();
        }
    }
}
