/*
 * Builds a list box test screen: it clears the GUI, then adds a list box, rows of buttons that
 * add, remove, replace, insert and delete string items, and check boxes that switch selection mode
 * and draw mode. Local lambdas capture the list box, the check boxes and two guard flags, and the
 * buttons and check boxes call them from their event handlers. A DrawItem handler builds a panel
 * for each item, with its own buttons that change its height. A second list box logs each
 * selection change, newest entry first.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod.Gui1
{
    internal partial class GuiControlsTest
    {
        private void ShowListBox()
        {
            // Removing the existing children first means each call rebuilds the screen from
            // nothing instead of stacking controls on top of the previous ones.
            _gui.Children.Clear();
            _showingSelection = false;
            var listbox = new ListBox(DefaultAppearances.ListBox);
            // +10
            var buttonAdd1 = new Button(DefaultAppearances.Button);
            // +100
            var buttonAdd2 = new Button(DefaultAppearances.Button);
            // +1000
            var buttonAdd3 = new Button(DefaultAppearances.Button);
            // -10
            var buttonRemove1 = new Button(DefaultAppearances.Button);
            // -100
            var buttonRemove2 = new Button(DefaultAppearances.Button);
            // -1000
            var buttonRemove3 = new Button(DefaultAppearances.Button);
            // =10
            var buttonSet1 = new Button(DefaultAppearances.Button);
            // =100
            var buttonSet2 = new Button(DefaultAppearances.Button);
            // =1000
            var buttonSet3 = new Button(DefaultAppearances.Button);
            // Insert
            var buttonInsert = new Button(DefaultAppearances.Button);
            // Insert 10
            var buttonInsert10 = new Button(DefaultAppearances.Button);
            // Delete
            var buttonDelete = new Button(DefaultAppearances.Button);
            
            // Selection Mode
            var selectionModeNone = new CheckBox();
            var selectionModeOne = new CheckBox();
            var selectionModeMultiSimple = new CheckBox();
            bool settingSelectionMode = false;
            // Draw Mode
            var drawModeNormal = new CheckBox();
            var drawModeCustom = new CheckBox();
            bool settingDrawMode = false;

            // ReSharper disable AccessToModifiedClosure
            Action<int> removeItems = count =>
            {
                // Asking to remove more items than exist clears everything at once; for example, 7
                // items and "-10" clears the list. With exactly 10 items and "-10", the call falls
                // through to the loop below.
                if (listbox.Items.Count < count)
                {
                    listbox.Items.Clear();
                    return;
                }

                // Items are removed from the tail one at a time, so the remaining items keep their
                // indices; the Count check ends the loop early if the list runs empty.
                while (count > 0 && listbox.Items.Count > 0)
                {
                    listbox.Items.RemoveAt(listbox.Items.Count - 1);
                    count--;
                }
            };
            Action<int> addItems = count =>
            {
                while (count > 0)
                {
                    // Labels are numbered from the current count, so 5 items plus 10 gives "Item
                    // 6" to "Item 15"; after inserts or deletes, labels can repeat.
                    listbox.Items.Add($"Item {listbox.Items.Count + 1}");
                    count--;
                }
            };
            Action<int> setItems = count =>
            {
                // The whole Items collection is replaced rather than edited in place, and
                // numbering restarts at "Item 1" because it counts the new list, not the old one.
                var list = new ObservableCollection<object>();
                while (count > 0)
                {
                    list.Add($"Item {list.Count + 1}");
                    count--;
                }
                listbox.Items = list;
            };
            Action<int> insertItems = count =>
            {
                // Items go in before the selected item, or at the top when SelectedIndex is -1
                // (nothing selected).
                var index = listbox.SelectedIndex;
                if (index == -1) index = 0;
                // Every insert uses the same index, so each new item pushes the previous one down.
                // With 10 items and nothing selected, "Insert 10" leaves "Item 20" down to "Item
                // 11" above the old items.
                while (count > 0)
                {
                    listbox.Items.Insert(index, $"Item {listbox.Items.Count + 1}");
                    count--;
                }
            };
            Action deleteItems = () =>
            {
                // Each selected item is removed by value rather than by position.
                foreach (var selected in listbox.SelectedItems)
                {
                    listbox.Items.Remove(selected);
                }
            };
            Action<SelectionMode> setSelectionMode = mode =>
            {
                // Setting Checked on the boxes below raises their CheckedChanged handlers, which
                // call back into this lambda; the flag makes those nested calls return at once, so
                // only the outer call runs.
                if (settingSelectionMode) return;
                settingSelectionMode = true;
                // Every box is reset so that only the box for the chosen mode stays checked; this
                // makes the three check boxes act as a radio group. The list box mode is applied
                // only after the flag is cleared.
                selectionModeNone.Checked = mode == SelectionMode.None;
                selectionModeOne.Checked = mode == SelectionMode.SelectOne;
                selectionModeMultiSimple.Checked = mode == SelectionMode.MultiSimple;
                settingSelectionMode = false;
                listbox.SelectionMode = mode;
            };
            Action<DrawMode> setDrawMode = mode =>
            {
                // Uses the same re-entry guard as setSelectionMode, with its own flag, so the draw
                // mode boxes and the selection mode boxes don't block each other.
                if (settingDrawMode) return;
                settingDrawMode = true;
                drawModeNormal.Checked = mode == DrawMode.Normal;
                drawModeCustom.Checked = mode == DrawMode.Custom;
                settingDrawMode = false;
                listbox.DrawMode = mode;
            };
            // ReSharper restore AccessToModifiedClosure
            selectionModeNone.Text = "SelMode None";
            // The initial check marks are set before the CheckedChanged handlers are attached, so
            // they don't call setSelectionMode or setDrawMode during setup.
            selectionModeNone.Checked = false;
            // The check boxes are placed relative to UI.Size.Y as read at build time, stacked 25
            // px apart up from 75 px above the bottom, with a larger gap between the selection
            // group and the draw group.
            selectionModeNone.Position = new Point(50, UI.Size.Y - 75);
            selectionModeNone.Size = new Size(150, 25);
            selectionModeNone.CheckedChanged += sender => setSelectionMode(SelectionMode.None);
            _gui.Add(selectionModeNone);
            selectionModeOne.Text = "SelMode One";
            selectionModeOne.Checked = true;
            selectionModeOne.Position = new Point(50, UI.Size.Y - 100);
            selectionModeOne.Size = new Size(150, 25);
            selectionModeOne.CheckedChanged += sender => setSelectionMode(SelectionMode.SelectOne);
            _gui.Add(selectionModeOne);
            selectionModeMultiSimple.Text = "SelMode MultiSimple";
            selectionModeMultiSimple.Checked = false;
            selectionModeMultiSimple.Position = new Point(50, UI.Size.Y - 125);
            selectionModeMultiSimple.Size = new Size(150, 25);
            selectionModeMultiSimple.CheckedChanged += sender => setSelectionMode(SelectionMode.MultiSimple);
            _gui.Add(selectionModeMultiSimple);
            drawModeNormal.Text = "DrawMode Normal";
            drawModeNormal.Checked = true;
            drawModeNormal.Position = new Point(50, UI.Size.Y - 175);
            drawModeNormal.Size = new Size(150, 25);
            drawModeNormal.CheckedChanged += sender => setDrawMode(DrawMode.Normal);
            _gui.Add(drawModeNormal);
            drawModeCustom.Text = "DrawMode Custom";
            drawModeCustom.Checked = false;
            drawModeCustom.Position = new Point(50, UI.Size.Y - 200);
            drawModeCustom.Size = new Size(150, 25);
            drawModeCustom.CheckedChanged += sender => setDrawMode(DrawMode.Custom);
            _gui.Add(drawModeCustom);
            // The button grid uses columns 100 px wide at x = 50, 150 and 250; "-" buttons sit in
            // the row at y = 50, "+" at y = 90 and "=" at y = 130. Insert, "Insert 10" and Delete
            // take the columns at x = 350 and 450.
            buttonAdd1.Text = "+10";
            buttonAdd1.Position = new Point(50, 90);
            buttonAdd1.Size = new Size(100, 40);
            buttonAdd1.Click += sender => addItems(10);
            buttonAdd2.Text = "+100";
            buttonAdd2.Position = new Point(150, 90);
            buttonAdd2.Size = new Size(100, 40);
            buttonAdd2.Click += sender => addItems(100);
            buttonAdd3.Text = "+1000";
            buttonAdd3.Position = new Point(250, 90);
            buttonAdd3.Size = new Size(100, 40);
            buttonAdd3.Click += sender => addItems(1000);
            buttonRemove1.Text = "-10";
            buttonRemove1.Position = new Point(50, 50);
            buttonRemove1.Size = new Size(100, 40);
            buttonRemove1.Click += sender => removeItems(10);
            buttonRemove2.Text = "-100";
            buttonRemove2.Position = new Point(150, 50);
            buttonRemove2.Size = new Size(100, 40);
            buttonRemove2.Click += sender => removeItems(100);
            buttonRemove3.Text = "-1000";
            buttonRemove3.Position = new Point(250, 50);
            buttonRemove3.Size = new Size(100, 40);
            buttonRemove3.Click += sender => removeItems(1000);
            buttonSet1.Text = "=10";
            buttonSet1.Position = new Point(50, 130);
            buttonSet1.Size = new Size(100, 40);
            buttonSet1.Click += sender => setItems(10);
            buttonSet2.Text = "=100";
            buttonSet2.Position = new Point(150, 130);
            buttonSet2.Size = new Size(100, 40);
            buttonSet2.Click += sender => setItems(100);
            buttonSet3.Text = "=1000";
            buttonSet3.Position = new Point(250, 130);
            buttonSet3.Size = new Size(100, 40);
            buttonSet3.Click += sender => setItems(1000);
            buttonInsert.Text = "Insert";
            buttonInsert.Position = new Point(350, 90);
            buttonInsert.Size = new Size(100, 40);
            buttonInsert.Click += sender => insertItems(1);
            buttonInsert10.Text = "Insert 10";
            buttonInsert10.Position = new Point(350, 50);
            buttonInsert10.Size = new Size(100, 40);
            buttonInsert10.Click += sender => insertItems(10);
            buttonDelete.Text = "Delete";
            buttonDelete.Position = new Point(450, 90);
            buttonDelete.Size = new Size(100, 40);
            // Delete starts disabled; the SelectionChanged handler at the end of the method turns
            // it on once an index is selected.
            buttonDelete.Enabled = false;
            buttonDelete.Click += sender => deleteItems();
            _gui.Add(buttonAdd1, buttonAdd2, buttonAdd3);
            _gui.Add(buttonRemove1, buttonRemove2, buttonRemove3);
            _gui.Add(buttonSet1, buttonSet2, buttonSet3);
            _gui.Add(buttonInsert, buttonInsert10, buttonDelete);
            SetupResizablePanel(listbox);
            // One appearance object is shared by every item panel: transparent in the normal
            // state, translucent red on hover, solid red with white text when pressed.
            var customItemAppearance = new Appearance();
            customItemAppearance.Control = new StyleCollection
            {
                [StyleState.Normal] = new Style
                {
                    BackColor = Color.Transparent,
                    ForeColor = Color.Black
                },
                [StyleState.Hover] = new Style
                {
                    BackColor = new Color(NamedColor.Red, 64),
                    ForeColor = Color.Black
                },
                [StyleState.Pressed] = new Style
                {
                    BackColor = Color.Red,
                    ForeColor = Color.White
                }
            };
            // For each item, the handler builds a new 200 by 50 panel holding a label and two
            // buttons, and hands it back through e.Control.
            listbox.DrawItem += (sender, e) =>
            {
                var panel = new Panel(customItemAppearance);
                panel.Size = new Size(200, 50);
                // Clicking the panel toggles its Selected state. The label below toggles its
                // Parent, which is this panel, so clicks on the text behave the same way.
                panel.Click += panelSender => panelSender.Selected = !panelSender.Selected;
                var label = new Label();
                label.Size = new Size(200, 50);
                label.Position = new Point(5, 0);
                label.Text = e.Item.ToString();
                label.TextAlign = Alignment.CenterLeft;
                // Shrink sizing with a 5 px left offset keeps long item text inside the 200 px
                // label.
                label.TextSizing = TextSizing.Shrink;
                label.Click += labelSender => labelSender.Parent.Selected = !labelSender.Parent.Selected;
                var buttonAdd = new Button(DefaultAppearances.Button);
                buttonAdd.Size = new Size(50, 40);
                buttonAdd.Position = new Point(90, 5);
                // Top and right anchors hold the buttons against the panel's right edge if its
                // width changes.
                buttonAdd.Anchor = AnchorStyle.Top | AnchorStyle.Right;
                buttonAdd.Text = "+";
                // Each "+" click makes the item's panel 10 px taller (50 to 60, then 70) and each
                // "-" click makes it 10 px shorter, so items in one list can have different
                // heights.
                buttonAdd.Click += sender1 => panel.Size = new Size(panel.Size.Width, panel.Size.Height + 10);
                var buttonRemove = new Button(DefaultAppearances.Button);
                buttonRemove.Size = new Size(50, 40);
                buttonRemove.Position = new Point(145, 5);
                buttonRemove.Anchor = AnchorStyle.Top | AnchorStyle.Right;
                buttonRemove.Text = "-";
                buttonRemove.Click += sender1 => panel.Size = new Size(panel.Size.Width, panel.Size.Height - 10);
                panel.Children.Add(label, buttonAdd, buttonRemove);
                e.Control = panel;
            };
            // The event log is 500 px wide and placed at UI.Size.X - 550, so its right edge sits
            // 50 px from the screen edge; its anchors keep it at the bottom right.
            var events = new ListBox(DefaultAppearances.ListBox);
            events.Size = new Size(500, 100);
            events.Position = new Point(UI.Size.X - 550, 50);
            events.Anchor = AnchorStyle.Bottom | AnchorStyle.Right;
            _gui.Add(events);
            listbox.SelectionChanged += sender =>
            {
                // Delete is enabled only while some index is selected.
                buttonDelete.Enabled = listbox.SelectedIndex != -1;
                // Each entry is inserted at index 0, so the newest is at the top. An entry records
                // the UTC time, SelectedIndex and every selected index joined by commas, for
                // example "Index:2 Indices:2,5".
                events.Items.Insert(0, $"{DateTime.UtcNow.ToString("HH:mm:ss")} Index:{listbox.SelectedIndex} Indices:{string.Join(",", listbox.SelectedIndices.Select(e => e.ToString()))}");
            };
        }
    }
}
