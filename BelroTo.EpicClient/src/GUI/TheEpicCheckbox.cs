/*
 * A checkbox that can carry one element of type TType, plus static helpers that set the Checked
 * state across a dictionary mapping elements to their checkboxes.
 */
using BelroTo.Sdk.Gui;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui
{
    class TheEpicCheckbox<TType> : CheckBox, ITheEpicElement
    {
        private TType _element;

        public TType Element => _element;

        public TheEpicCheckbox(Dictionary<TType, TheEpicCheckbox<TType>> selected, TType element) : base(global::BelroTo.Sdk.Gui.DefaultAppearances.CheckBox)
        {
            _element = element;
            // Width is the element height, and height is the element height reduced by half the
            // padding width, e.g. 30 and 10 give 30 by 25.
            Size = new Size(TheEpicGui.ElementsSize.Height, TheEpicGui.ElementsSize.Height - TheEpicGui.ElementsPadding.Width / 2f);
            Appearance = global::BelroTo.Mod.Gui1.Appearances.CheckBox;
        }

        /// <summary>
        /// Leaves Element at its default and keeps the base appearance, sized as a square at the
        /// element height.
        /// </summary>
        public TheEpicCheckbox(Dictionary<TType, TheEpicCheckbox<TType>> selected) : base(global::BelroTo.Sdk.Gui.DefaultAppearances.CheckBox)
        {
            Size = new Size(TheEpicGui.ElementsSize.Height, TheEpicGui.ElementsSize.Height);
        }

        public static void CheckNone(Dictionary<TType, TheEpicCheckbox<TType>> selected)
        {
            // ToList snapshots the matches before they are changed and supplies List.ForEach.
            selected.Values.Where(x => x.Checked).ToList().ForEach(x => x.Checked = false);
        }

        public static void CheckAll(Dictionary<TType, TheEpicCheckbox<TType>> selected)
        {
            selected.Values.Where(x => !x.Checked).ToList().ForEach(x => x.Checked = true);
        }

        public static void CheckOne(Dictionary<TType, TheEpicCheckbox<TType>> selected, TType toCheck)
        {
            // Other checked entries are collected first and cleared only after toCheck is set, so
            // from that assignment on at least one entry stays checked. A key missing from the
            // dictionary throws KeyNotFoundException.
            var alreadyChecked = selected.Where(x => x.Value.Checked && !x.Key.Equals(toCheck)).ToList();

            selected[toCheck].Checked = true;
            alreadyChecked.ForEach(x => x.Value.Checked = false);
        }

        public void Recreate()
        {
            // Intended Functions
        }

        public void Destroy()
        {
            // Intended Functions
        }

        internal delegate void CheckboxElementChanged(object sender, TType unit, bool selected);
    }
}
