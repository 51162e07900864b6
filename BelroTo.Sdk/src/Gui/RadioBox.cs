using BelroTo.Sdk.Data;
using System.Collections.Generic;

namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// Represents a checkable radio box with an adjustable position, size,
    /// style and checked style.
    /// </summary>
    public class RadioBox : CheckBox
    {
        TypedBindingCollection<RadioBox> _typedDataBinding;
        private string _group;

        /// <summary>
        /// Initializes a new instance of the <see cref="RadioBox"/> class.
        /// </summary>
        public RadioBox()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadioBox"/> class.
        /// </summary>
        /// <param name="appearance">The appearance.</param>
        public RadioBox(Appearance appearance)
            : base(appearance)
        { }

        /// <summary>
        /// Gets the <see cref="TypedBindingCollection{RadioBox}"/>
        /// that contains data bindings for the control.
        /// </summary>
        public new TypedBindingCollection<RadioBox> DataBinding
        {
            // Wraps the collection behind the base class's binding wrapper rather than the wrapper
            // itself.
            get { return _typedDataBinding ?? (_typedDataBinding = new TypedBindingCollection<RadioBox>(base.DataBinding.Collection)); }
        }

        /// <summary>
        /// Can be used to group <see cref="RadioBox"/> instances in the same <see cref="GuiManager"/>.
        /// </summary>
        public string Group
        {
            get { return _group; }
            set
            {
                if (_group == value)
                    return;
                _group = value;
                this.OnGroupChanged();
            }
        }

        /// <summary>
        /// Called when the control is clicked.
        /// </summary>
        protected override void OnClick()
        {
            // A click never unchecks a radio box; only checking another member of the group does.
            if (Checked == false)
                Checked = true;

            this.RaiseClick();
        }

        /// <summary>
        /// Called when the Checked property changed.
        /// </summary>
        protected override void OnCheckedChanged()
        {
            base.OnCheckedChanged();

            // Only the box that becomes checked clears its peers. Each peer's unchecking re-enters
            // this method but returns at once because it is not checked.
            if (Checked == false || Manager == null)
                return;

            var list = Manager.RadioBoxGroups.Get(this);

            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] != this)
                    list[i].Checked = false;
            }
        }

        /// <summary>
        /// Called when the <see cref="GuiManager"/> was changed.
        /// </summary>
        /// <param name="before">The manager before the change.</param>
        protected override void OnManagerChanged(GuiManager before)
        {
            base.OnManagerChanged(before);

            // Moves the registration from the old manager's groups to the new one, so group
            // lookups always reflect the current manager.
            if (before != null)
                before.RadioBoxGroups.Remove(this);

            if (Manager != null)
                Manager.RadioBoxGroups.Add(this);
        }

        /// <summary>
        /// Called when the <see cref="Group"/> property changed.
        /// </summary>
        protected virtual void OnGroupChanged()
        {
            if (Manager == null)
                return;

            // The group registry is updated before peers are checked, so the lookup below sees the
            // new group.
            Manager.RadioBoxGroups.Update(this);

            if (Checked == false)
                return;

            var list = Manager.RadioBoxGroups.Get(this);
            var isChanged = false;

            for (int i = 0; i < list.Count; i++)
            {
                var item = list[i];
                // Stops at the first other checked member. If the new group already has a checked
                // box, this one gives way and is unchecked.
                isChanged = item != this && item.Checked;

                if (isChanged)
                    break;
            }

            if (isChanged)
                Checked = false;
        }
    }
}
