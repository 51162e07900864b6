using BelroTo.Sdk.Gui;
using System.Collections.Generic;
using System.Linq;
using System;

namespace BelroTo.Mod
{
    public abstract class AbstractBattleCreateView : Control
    {
        /// <summary>
        /// Time chosen before the time list changes; empty means select the first offered time.
        /// </summary>
        protected string lastSelectedTime = "";

        /// <summary>
        /// Set callbacks for the schedule and cancel buttons
        /// </summary>
        /// <param name="onSchedule"></param>
        /// <param name="onCancel"></param>
        public abstract void SetButtonCallbacks(ControlEventHandler onSchedule, ControlEventHandler onCancel);

        /// <summary>
        /// Set the region to display
        /// </summary>
        /// <param name="region"></param>
        public abstract void SetRegion(string region);

        /// <summary>
        /// Get date combo box
        /// </summary>
        /// <returns></returns>
        public abstract ComboBox GetDateField();

        /// <summary>
        /// Set the timezone to display
        /// </summary>
        /// <param name="zone"></param>
        public abstract void SetTimeZone(string zone);
        
        /// <summary>
        /// Get time combo box
        /// </summary>
        /// <returns></returns>
        public abstract ComboBox GetTimeField();

        /// <summary>
        /// Disable the date and time ComboBoxes
        /// </summary>
        public abstract void DisableDateAndTime();

        /// <summary>
        /// Get the currently selected region
        /// </summary>
        /// <returns></returns>
        public abstract string GetRegion();

        /// <summary>
        /// Set the callback to execute when a date is selected
        /// </summary>
        /// <param name="handler"></param>
        public virtual void SetDateSelected(ControlEventHandler handler)
        {
            // Handlers are added, never replaced, so each call attaches one more callback.
            GetDateField().TextChanged += handler;
        }

        /// <summary>
        /// Set the datelist, and select a date if it exists
        /// </summary>
        /// <param name="dates"></param>
        public virtual void SetDates(List<string> dates)
        {
            ComboBox field = GetDateField();
            string sel = field.Text;

            // An unchanged list with a selection only re-enables the field, so the date handlers
            // are not fired again.
            if (field.Items != null
                && field.Items.Count == dates.Count
                && field.Items.SequenceEqual(dates)
                && !string.IsNullOrEmpty(field.Text))
            {
                field.Enabled = true;
                return;
            }

            field.Items = dates;
            field.Enabled = true;
            if (dates.Count > 0)
            {
                // The previous date is kept if it is still offered; otherwise the first date is
                // selected.
                if (!string.IsNullOrEmpty(sel) && dates.Contains(sel))
                {
                    field.SelectedItem = sel;
                    field.Text = sel;
                }
                else
                {
                    field.SelectedItem = dates[0];
                    field.Text = dates[0];
                }
            }
            else
            {
                field.SelectedItem = null;
            }
        }

        /// <summary>
        /// Remember the last selected time
        /// </summary>
        public virtual void RememberLastSelectedTime()
        {
            lastSelectedTime = GetTimeField().Text;
        }

        /// <summary>
        /// Set the timelist, and select the closest previous selected time if there are any
        /// </summary>
        /// <param name="times"></param>
        public virtual void SetTimes(List<string> times)
        {
            ComboBox field = GetTimeField();
            // With an empty list the current text is saved before being cleared below, so a later
            // non-empty list can restore it or the nearest later slot.
            if (times.Count == 0 && !string.IsNullOrEmpty(field.Text))
            {
                lastSelectedTime = field.Text; // handles the case with no possible times
            }
            // An identical list with a current selection is left alone, which keeps the player's
            // choice and avoids raising TextChanged again.
            if (field.Items != null
                && field.Items.Count == times.Count
                && field.Items.SequenceEqual(times)
                && !string.IsNullOrEmpty(field.Text))
            {
                field.Enabled = true;
                return;
            }

            field.Items = times;
            field.Enabled = true;
            if (times.Count > 0)
            {
                if (!string.IsNullOrEmpty(lastSelectedTime))
                {
                    if (times.Contains(lastSelectedTime))
                    {
                        field.SelectedItem = lastSelectedTime;
                        field.Text = lastSelectedTime;
                    }
                    else
                    {
                        List<string> l = times.ToList();
                        // A stored "Now" is swapped for the current clock time as "HH:mm", so it
                        // can be placed among the offered times by string order.
                        string selTime = lastSelectedTime == "Now" ? DateTime.Now.ToString("HH:mm") : lastSelectedTime;
                        // The remembered time is inserted and the copy sorted; its index is then
                        // the position of the first offered time not earlier than it. With times
                        // 10:00, 12:00 and remembered 11:00, the index is 1, giving 12:00.
                        l.Add(selTime);
                        l.Sort();
                        int idx = l.IndexOf(selTime);
                        // When the remembered time sorts after every offered time, the index
                        // equals times.Count, so it is clamped to the last offered time.
                        string newSel = times[Math.Min(idx, times.Count - 1)];
                        field.SelectedItem = newSel;
                        field.Text = newSel;
                    }
                }
                else
                {
                    field.SelectedItem = times[0];
                    field.Text = times[0];
                }
            }
            else
            {
                field.SelectedItem = null;
                field.Text = "";
            }
        }

        /// <summary>
        /// Get selected date
        /// </summary>
        /// <returns></returns>
        public virtual string GetDate()
        {
            return GetDateField().Text;
        }

        /// <summary>
        /// Get selected time
        /// </summary>
        /// <returns></returns>
        public virtual string GetTime()
        {
            return GetTimeField().Text;
        }

        /// <summary>
        /// Reset the view
        /// </summary>
        public virtual void SetDefaults()
        {
            // Clearing lastSelectedTime stops a later SetTimes from selecting the time chosen
            // before the reset.
            GetDateField().Text = "";
            GetTimeField().Text = "";
            lastSelectedTime = "";
            DisableDateAndTime();
            EnableButtons();
        }

        /// <summary>
        /// Close other dropdowns when one is opened
        /// </summary>
        public virtual void SetupDroppedDownCallback()
        {
            // Only ComboBoxes that are children at the time of this call get the callback.
            foreach (Control control in Children)
            {
                if (control is ComboBox)
                {
                    (control as ComboBox).DroppedDownChanged += OnDroppedDown;
                }
            }
        }

        private void OnDroppedDown(Control sender)
        {
            // Only an opening dropdown closes the others; a sender that is not a ComboBox is
            // treated as opening.
            if ((sender as ComboBox)?.DroppedDown ?? true)
            {
                foreach (Control control in Children)
                {
                    if (control is ComboBox)
                    {
                        (control as ComboBox).DroppedDown = (control == sender);
                    }
                }
            }
        }

        public virtual void CloseDropDowns()
        {
            foreach (Control control in Children)
            {
                if (control is ComboBox)
                {
                    (control as ComboBox).DroppedDown = false;
                }
            }
        }


        /// <summary>
        /// Renables the button with a force size update.
        /// </summary>
        /// <param name="enabled"></param>
        public virtual void EnableButtons(bool enabled = true)
        {
            foreach (Control control in Children)
            {
                if (control is Button)
                {
                    // The size is read before toggling Enabled and written back afterwards to
                    // force a size update.
                    Size size = control.Size;
                    control.Enabled = enabled;
                    control.Size = size;
                }
            }
        }
    }
}
