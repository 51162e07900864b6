/*
 * Groups radio boxes by name and treats a null Group as the empty-string group. It also remembers
 * the group each control was registered under, so Update can move a control after its Group
 * changes.
 */
using System;
using System.Collections.Generic;

namespace BelroTo.Sdk.Gui
{
    internal class RadioBoxGroupCollection
    {
        private Dictionary<string, List<RadioBox>> _groups = new Dictionary<string, List<RadioBox>>();
        private Dictionary<RadioBox, string> _controlGroup = new Dictionary<RadioBox, string>();

        public void Add(RadioBox control)
        {
            string group = control.Group ?? string.Empty;
            if (!_groups.TryGetValue(group, out List<RadioBox> controls))
            {
                _groups.Add(group, new List<RadioBox>() { control });
                // Dictionary.Add throws if the same control is added a second time.
                _controlGroup.Add(control, group);
                return;
            }
            _groups[group].Add(control);
            _controlGroup.Add(control, group);
        }

        public void Remove(RadioBox control)
        {
            // The lookup uses the control's current Group, so a control whose Group has changed
            // must go through Update first.
            Remove(control.Group ?? string.Empty, control);
        }

        private void Remove(string group, RadioBox control)
        {
            List<RadioBox> controls = _groups[group];
            controls.Remove(control);

            // Empty groups are dropped, so Get throws for a group that has lost its last member.
            if (controls.Count == 0)
            {
                _groups.Remove(group);
            }

            _controlGroup.Remove(control);
        }

        public void Update(RadioBox control)
        {
            string group = _controlGroup[control];
            Remove(group, control);
            Add(control);
        }

        public List<RadioBox> Get(RadioBox control)
        {
            if (!_groups.TryGetValue(control.Group ?? string.Empty, out List<RadioBox> controls))
            {
                throw new InvalidOperationException(string.Format("RadioBox group {0} not found.", control.Group));
            }
            // The live list is returned, so later Add and Remove calls change what the caller
            // holds.
            return controls;
        }
    }
}
