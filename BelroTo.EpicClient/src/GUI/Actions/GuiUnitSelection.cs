/*
 * Builds a list of up to six shown units, with a selection checkbox for each unit that is mine,
 * and keeps it in step with the shared unit selection. The content is a snapshot: Recreate tears
 * it down and rebuilds it from UnitSelection's current state. Ticking a checkbox calls
 * UnitSelection.Toggle directly, and Tab cycles the selection through the same shared actions
 * object.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GameEntities;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GUI.Actions
{
    internal class GuiUnitSelection : Panel, ITheEpicElement
    {
        /// <summary>
        /// Expression-bodied, so TheEpic.Self.Actions is read on every access rather than cached.
        /// </summary>
        private EpicActions _actions => TheEpic.Self.Actions;

        public GuiUnitSelection()
        {
            Dock = DockStyle.Top;
            Anchor = AnchorStyle.Left;

            Recreate();
        }

        private Control CreateContent()
        {
            var panel = new TheEpicLines();

            var selUnits = _actions.UnitSelection.SelectedUnits.ToList();
            List<IUnitEntity> unitsShown = _actions.UnitSelection.ShowUnitsOrdered.ToList();

            // Caps the list at six rows: with 9 shown units, rows for the first 6 are built and
            // more becomes 3, which adds a trailing "and 3 more" line.
            int more = 0;
            if (unitsShown.Count > 6)
            {
                more = unitsShown.Count - 6;
                unitsShown = unitsShown.Take(6).ToList();
            }

            foreach (var unit in unitsShown)
            {
                var unitLabel = new TheEpicLabel(unit, true);

                TheEpicCheckbox<IUnitEntity> checkbox = null;
                if (EpicMapHelper.IsMine(unit))
                {
                    checkbox = new TheEpicCheckbox<IUnitEntity>(null, unit) { Size = new Size(TheEpicGui.ElementsSize.Height / 2f) };
                    // Checked is set before the handler is attached, so restoring the current
                    // selection does not call Toggle.
                    if (selUnits.Contains(unit)) checkbox.Checked = true;
                    checkbox.CheckedChanged += _actions.UnitSelection.Toggle;
                }

                var panelUnit = TheEpicGuiLine.GetLine2Elements(0.1f, 0.9f, checkbox, unitLabel);

                // Makes each row 30% taller, e.g. a height of 20 becomes 26.
                panelUnit.Size = new Size(panelUnit.Size.Width, panelUnit.Size.Height * 1.3f);
                panel.Children.Add(panelUnit);
            }


            if (more > 0)
            {
                // Uses the same 0.1/0.9 arguments and a null first element, like the rows for
                // units that are not mine.
                var panelMore = TheEpicGuiLine.GetLine2Elements(0.1f, 0.9f, null, new TheEpicLabel($"and {more} more", true));
                panel.Children.Add(panelMore);
            }

            panel.AutoSize();

            return panel;
        }

        protected override void OnKeyDown(KeyCode key)
        {
            if (key == KeyCode.Tab)
            {
                _actions.UnitSelection.Cycle();
            }
        }

        public void Recreate()
        {
            Destroy();
            Children.Clear();

            Control panel = CreateContent();

            Children.Add(panel);
            AutoSize();
        }

        public void Destroy()
        {
            // Visits the children of each child panel and detaches Toggle from any that is a
            // TheEpicCheckbox<Unit>.
            foreach (var panel in Children)
                foreach (var line in panel.Children)
                    if (line is TheEpicCheckbox<Unit> ctrl)
                        ctrl.CheckedChanged -= _actions.UnitSelection.Toggle;
        }
    }
}
