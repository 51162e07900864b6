/*
 * Builds the reusable widgets for this panel: labelled text fields, key/value rows, button groups,
 * dropdown lists and asset pickers. Each builder returns a layout and wires callbacks that call
 * the caller's delegates and then Refresh, and, after edits or deletes, CreateRightMenu so the
 * menu is rebuilt from current data. Dropdown selection lives in _selectedAssetPickerEntry, keyed
 * by the data list instance itself. It survives rebuilds because DropdownInitialise only registers
 * a list the first time it is seen. Button-group selection is kept in _selectedButton, keyed by
 * the joined group names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Trail;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    partial class PropMenuMainPanel : GuiPanel
    {
        /// <summary>
        /// Builds a row with a label and a text box. The value is only used to seed the box; later
        /// edits reach the caller through textChanged on every text change. textChanged must be
        /// non-null because it is invoked without a check. When onDelete is given, a double-clicked
        /// "x" button calls it and then rebuilds the menu, whatever it returns.
        /// </summary>
        private GuiAbstractBoxLayout StringField(string name, ref string value, Action<string> textChanged, Func<bool> onDelete = null)
        {
            var editLayout = new GuiVBoxLayout()
            {
                HorizontalAlignment = GuiHorizontalAlignment.Left,
                Spacing = 0,
            };
            var labelTextBoxLayout = new GuiHBoxLayout()
            {
                HorizontalAlignment = GuiHorizontalAlignment.Left,
                Spacing = .2f,
            };
            editLayout.AddChild(labelTextBoxLayout);

            labelTextBoxLayout.AddChild(new GuiLabel(name)
            {
                Size = new GuiSize(10, 1.5f),
                TextHorizontalAlignment = Sdk.Internals.TextHorizontalAlignment.Left,
                HorizontalAlignment = GuiHorizontalAlignment.Left,
            });

            var field =
                new GuiTextBox(value)
                {
                    Size = new GuiSize(10, 1.5f),
                    BackColor = GuiColor.WhiteSmoke,
                };
            // Reads field.Value rather than the lambda argument, so the caller always gets the
            // box's current text.
            field.TextChanged = v =>
            {
                textChanged.Invoke(field.Value);
            };

            labelTextBoxLayout.AddChild(field);

            if (onDelete != null)
            {
                labelTextBoxLayout.AddChild(new GuiButton("x")
                {
                    Size = new GuiSize(2f, 2),
                    BackColor = GuiColor.LightGray,
                    MouseOverColor = GuiColor.Orange,
                    DoubleLeftMouseButtonAction = () =>
                    {
                        // Deleting changes the data the menu was built from, so the menu is
                        // rebuilt with CreateRightMenu before Refresh redraws it.
                        onDelete();
                        CreateRightMenu();
                        Refresh();
                    },
                });
            }

            return editLayout;
        }

        /// <summary>
        /// Key/value row that is committed on demand: the text boxes have no change handlers, so
        /// nothing reaches the caller until the "V" button is double-clicked. It then passes both
        /// current texts to submit. onDelete receives the key box's current text, not the original
        /// key, so an edited key is what gets deleted.
        /// </summary>
        private GuiAbstractBoxLayout KeyValueFields2(ref string key, ref string value, Action<string, string> submit, Action<string> onDelete = null)
        {
            var editLayout = new GuiVBoxLayout()
            {
                HorizontalAlignment = GuiHorizontalAlignment.Left,
                Spacing = 0,
            };
            var labelTextboxLayout = new GuiHBoxLayout()
            {
                HorizontalAlignment = GuiHorizontalAlignment.Left,
                Spacing = .2f,
            };
            editLayout.AddChild(labelTextboxLayout);

            var keyField =
                new GuiTextBox(key)
                {
                    Size = new GuiSize(10, 1.5f),
                    BackColor = GuiColor.WhiteSmoke,
                };

            labelTextboxLayout.AddChild(keyField);

            var valueField =
                new GuiTextBox(value)
                {
                    Size = new GuiSize(10, 1.5f),
                    BackColor = GuiColor.WhiteSmoke,
                };

            labelTextboxLayout.AddChild(valueField);

            if (submit != null)
            {
                labelTextboxLayout.AddChild(new GuiButton("V")
                {
                    Size = new GuiSize(2, 2),
                    BackColor = GuiColor.LightGray,
                    MouseOverColor = GuiColor.Orange,
                    DoubleLeftMouseButtonAction = () =>
                    {
                        // Values are read at click time, so edits made since the row was built are
                        // included.
                        submit(keyField.Value, valueField.Value);
                        CreateRightMenu();
                        Refresh();
                    },
                });
            }

            if (onDelete != null)
            {
                labelTextboxLayout.AddChild(new GuiButton("x")
                {
                    Size = new GuiSize(2, 2),
                    BackColor = GuiColor.LightGray,
                    MouseOverColor = GuiColor.Orange,
                    DoubleLeftMouseButtonAction = () =>
                    {
                        onDelete(keyField.Value);
                        CreateRightMenu();
                        Refresh();
                    },
                });
            }

            return editLayout;
        }

        /// <summary>
        /// Key/value row with live updates: each box forwards its text on every change to its own
        /// optional callback, and null callbacks are skipped. The optional "x" button works the
        /// same way as in StringField.
        /// </summary>
        private GuiAbstractBoxLayout KeyValueFields(ref string key, ref string value, Action<string> keyChanged = null, Action<string> valueChanged = null, Func<bool> onDelete = null)
        {
            var editLayout = new GuiVBoxLayout()
            {
                HorizontalAlignment = GuiHorizontalAlignment.Left,
                Spacing = 0,
            };
            var labelTextboxLayout = new GuiHBoxLayout()
            {
                HorizontalAlignment = GuiHorizontalAlignment.Left,
                Spacing = .2f,
            };
            editLayout.AddChild(labelTextboxLayout);

            var keyField =
                new GuiTextBox(key)
                {
                    Size = new GuiSize(10, 1.5f),
                    BackColor = GuiColor.WhiteSmoke,
                };
            keyField.TextChanged = v =>
            {
                keyChanged?.Invoke(keyField.Value);
            };

            labelTextboxLayout.AddChild(keyField);

            var valueField =
                new GuiTextBox(value)
                {
                    Size = new GuiSize(10, 1.5f),
                    BackColor = GuiColor.WhiteSmoke,
                };
            valueField.TextChanged = v =>
            {
                valueChanged?.Invoke(valueField.Value);
            };

            labelTextboxLayout.AddChild(valueField);

            if (onDelete != null)
            {
                labelTextboxLayout.AddChild(new GuiButton("x")
                {
                    Size = new GuiSize(2f, 2),
                    BackColor = GuiColor.LightGray,
                    MouseOverColor = GuiColor.Orange,
                    DoubleLeftMouseButtonAction = () =>
                    {
                        onDelete();
                        CreateRightMenu();
                        Refresh();
                    },
                });
            }

            return editLayout;
        }

        /// <summary>
        /// Same group as ButtonList, but the click handler is moved to double-click. A single click
        /// therefore does nothing, and the orange hover colour marks the buttons as double-click
        /// targets.
        /// </summary>
        private Dictionary<string, GuiButton> ButtonListDoubleClick(Action<string> action, float maxSize = 20, params string[] names)
        {
            var buttons = ButtonList(action, maxSize, names);

            foreach (var button in buttons)
            {
                // Must copy before clearing, because the left-click action holds the selection
                // update and the Refresh call.
                button.Value.DoubleLeftMouseButtonAction = button.Value.LeftMouseButtonAction;
                button.Value.LeftMouseButtonAction = null;
                button.Value.MouseOverColor = GuiColor.Orange;
            }

            return buttons;
        }

        /// <summary>
        /// Builds a row of buttons that behave like radio buttons. The group's selected index is
        /// stored in _selectedButton under the concatenation of all names. For example, "Pos",
        /// "Rot" and "Scale" give the key "PosRotScale". Any two groups whose names join to the
        /// same string share one selection. Duplicate names make Dictionary.Add throw.
        /// </summary>
        private Dictionary<string, GuiButton> ButtonList(Action<string> action, float maxSize = 20, params string[] names)
        {
            var buttons = new Dictionary<string, GuiButton>();

            var refName = string.Concat(names);
            // The first build of a group selects index 0. Later builds reuse the stored index, so
            // the choice survives menu rebuilds.
            if (!_selectedButton.ContainsKey(refName))
            {
                _selectedButton[refName] = 0;
            }

            for (int i = 0; i < names.Length; i++)
            {
                // The for-loop variable is shared by all iterations. Without this copy, every
                // closure would see the final value of i.
                var checkIndex = i;
                var name = names[i];

                var button =
                    new GuiButton(name)
                    {
                        Size = new GuiSize(maxSize / names.Length, 1.5f),
                        TextSize = 1.4f,
                        BackColor = GuiColor.LightGray,
                        MouseOverColor = GuiColor.LightSlateGray,
                        SelectedColor = GuiColor.Gray,
                        Selected = _selectedButton[refName] == checkIndex,
                        LeftMouseButtonAction = () =>
                        {
                            // The caller's action runs before the index is stored, so during the
                            // action the group still reports the previous selection.
                            action?.Invoke(name);
                            _selectedButton[refName] = checkIndex;
                            Refresh();
                        },
                        SelectedFunc = () => _selectedButton[refName] == checkIndex,
                    };

                buttons.Add(name, button);
            }

            return buttons;
        }

        /// <summary>
        /// Single button whose width follows the label length: name.Length + 2, clamped to 6..20.
        /// "Save" gives 6, which is clamped up to 6; "Properties" gives 12. Each mouse action calls
        /// Refresh only when its handler is given, so unused buttons do not trigger redraws.
        /// </summary>
        private GuiButton Button(string name, Action leftClick, Func<bool> selectedFunc = null, Action rightClick = null, Action dblClick = null)
        {
            return
                new GuiButton(name)
                {
                    Size = new GuiSize(MathHelper.Clamp(name.Length + 2, 6, 20), 1.5f),
                    BackColor = GuiColor.LightGray,
                    MouseOverColor = dblClick != null ? GuiColor.Orange : GuiColor.LightSlateGray,
                    SelectedColor = GuiColor.Gray,
                    LeftMouseButtonAction = () =>
                    {
                        if (leftClick != null)
                        {
                            leftClick?.Invoke();
                            Refresh();
                        }
                    },
                    RightMouseButtonAction = () =>
                    {
                        if (rightClick != null)
                        {
                            rightClick?.Invoke();
                            Refresh();
                        }
                    },
                    DoubleLeftMouseButtonAction = () =>
                    {
                        if (dblClick != null)
                        {
                            dblClick?.Invoke();
                            Refresh();
                        }
                    },
                };
        }

        /// <summary>
        /// Collapsible list with select, delete, add and optional rename. A null list yields an
        /// empty layout. Callbacks that return bool decide whether the click triggers a Refresh.
        /// </summary>
        private ILayoutable DropdownList<T>(string name, List<T> data, Func<T, bool> onSelect = null, Func<T, bool> onDelete = null, Func<T> onAdd = null, Func<T, string, bool> onRename = null) where T : class
        {
            GuiVBoxLayout layout = new GuiVBoxLayout();
            if (data == null)
            {
                return layout;
            }

            // Registers the list on first use without clearing an existing selection.
            DropdownInitialise(data);

            // Header text such as "Props {3}" shows the entry count.
            var nameRow = name + " {" + data.Count + "}";
            GuiScrollablePanel dropdownPanel = new GuiScrollablePanel()
            {
                Size = new GuiSize(22, 2f),
                BackColor = GuiColor.White,
                MaxSize = new GuiSize(22, 20f),
                MinSize = new GuiSize(22, 4f),
                Visible = false,
            };
            GuiVBoxLayout scrollableLayout = new GuiVBoxLayout();
            dropdownPanel.Layout = scrollableLayout;
            GuiHBoxLayout row = new GuiHBoxLayout();
            // Without onRename the header is a toggle button. With onRename it becomes a text box
            // that renames the selected entry.
            if (onRename == null)
            {
                // The panel is always hidden at construction, so this shows the selected entry's
                // ToString, or the name-and-count text when nothing is selected.
                row.AddChild(new GuiButton(dropdownPanel.Visible ? nameRow : DropdownSelectedEntry(data) != null ? DropdownSelectedEntry(data).ToString() : nameRow)
                {
                    Size = new GuiSize(16, 2f),
                    HorizontalAlignment = GuiHorizontalAlignment.Center,
                    BackColor = GuiColor.DarkSlateGray,
                    LeftMouseButtonAction = () =>
                    {
                        if (dropdownPanel.Visible)
                        {
                            dropdownPanel.Visible = false;
                        }
                        else
                        {
                            // Opening the list passes default(T), which is null, to onSelect, so
                            // that callback must accept null.
                            onSelect?.Invoke(default(T));
                            dropdownPanel.Visible = true;
                        }

                        Refresh();
                    },
                });
            }
            else
            {
                row.AddChild(new GuiTextBox(dropdownPanel.Visible ? nameRow : DropdownSelectedEntry(data) != null ? DropdownSelectedEntry(data).ToString() : nameRow)
                {
                    Size = new GuiSize(16, 2f),
                    HorizontalAlignment = GuiHorizontalAlignment.Center,
                    BackColor = GuiColor.DarkSlateGray,
                    TextChanged = (value) =>
                    {
                        // The entry is looked up at edit time and may be null when nothing is
                        // selected. onRename has to handle that, and a null text falls back to the
                        // list name.
                        var entry = DropdownSelectedEntry(data);
                        onRename(entry, value ?? name);
                    }
                });
            }

            // The "v" and "^" buttons swap through VisibleFunc, so only the one matching the panel
            // state is shown.
            row.AddChild(new GuiButton("v", null)
            {
                Size = new GuiSize(2f, 2),
                BackColor = GuiColor.LightBlue,
                MouseOverColor = GuiColor.DarkBlue,
                LeftMouseButtonAction = () =>
                {
                    dropdownPanel.Visible = true;
                    Refresh();
                },
                Visible = true,
                VisibleFunc = () => !dropdownPanel.Visible,
            });
            row.AddChild(new GuiButton("^", null)
            {
                Size = new GuiSize(2f, 2),
                BackColor = GuiColor.LightBlue,
                MouseOverColor = GuiColor.DarkBlue,
                LeftMouseButtonAction = () =>
                {
                    dropdownPanel.Visible = false;
                    Refresh();
                },
                Visible = false,
                VisibleFunc = () => dropdownPanel.Visible,
            });

            layout.AddChild(row);
            layout.AddChild(dropdownPanel);

            for (var i = 0; i < data.Count; i++)
            {
                var t = data[i];
                // The same row variable is reused for each entry line after the header row has
                // already been added.
                row = new GuiHBoxLayout();
                row.AddChild(new GuiButton(t.ToString())
                {
                    Size = new GuiSize(16, 2f),
                    BackColor = GuiColor.LightGray,
                    MouseOverColor = GuiColor.LightSlateGray,
                    SelectedColor = GuiColor.Gray,
                    LeftMouseButtonAction = () =>
                    {
                        // Comparing with true also covers a null onSelect, which yields null and
                        // skips the Refresh.
                        if (onSelect?.Invoke(t) == true)
                        {
                            Refresh();
                        }
                    },
                    SelectedFunc = () => DropdownEntryIsSelected(data, t),
                });
                if (onDelete != null)
                {
                    row.AddChild(new GuiButton("x")
                    {
                        Size = new GuiSize(2f, 2),
                        BackColor = GuiColor.LightGray,
                        MouseOverColor = GuiColor.Orange,
                        DoubleLeftMouseButtonAction = () =>
                        {
                            // Refresh only when the caller reports that the entry was actually
                            // removed.
                            if (onDelete(t))
                            {
                                Refresh();
                            }
                        },
                    });
                }
                scrollableLayout.AddChild(row);
            }

            if (onAdd != null)
            {
                row = new GuiHBoxLayout();
                // Add button placed last in the scrollable list; whatever onAdd returns is
                // ignored.
                row.AddChild(new GuiButton("<Add new>")
                {
                    Size = new GuiSize(18, 2f),
                    BackColor = GuiColor.LightSkyBlue,
                    SelectedColor = GuiColor.DarkBlue,
                    MouseOverColor = GuiColor.Orange,
                    TextHorizontalAlignment = Sdk.Internals.TextHorizontalAlignment.Left,
                    TextSize = 1.2f,
                    DoubleLeftMouseButtonAction = () =>
                    {
                        onAdd?.Invoke();
                        Refresh();
                    },
                });
                scrollableLayout.AddChild(row);
            }

            return layout;
        }

        /// <summary>
        /// Returns the list's current selection. When nullIfDropdownClosed is set, it reads the
        /// panel that AssetPicker stored for this list, so AssetPicker must have been built for the
        /// same list first.
        /// </summary>
        private TAssetType AssetPickerActiveSelection<TAssetType>(List<TAssetType> data, bool nullIfDropdownClosed = false) where TAssetType : class
        {
            if (nullIfDropdownClosed && !_dropdownPanel[data].Visible)
            {
                return null;
            }
            return DropdownSelectedEntry(data);
        }

        /// <summary>
        /// Asset picker over a list of entries that must implement IAssetEntry, since each button
        /// label is taken from its Name. Unlike DropdownList, the picker manages selection and
        /// deletion itself through the Dropdown* helpers. It notifies the caller through onChange,
        /// followed by a menu rebuild.
        /// </summary>
        private GuiVBoxLayout AssetPicker<TAssetType>(string name, List<TAssetType> data, bool canDelete, Action onChange = null, int maximum = -1, bool closeAfterPick = true) where TAssetType : class, new()
        {
            DropdownInitialise(data);

            var nameRow = name + " {" + data.Count + "}";
            GuiVBoxLayout layout = new GuiVBoxLayout();
            var panel = new GuiScrollablePanel()
            {
                Size = new GuiSize(22, 2f),
                BackColor = GuiColor.White,
                MaxSize = new GuiSize(22, 20f),
                MinSize = new GuiSize(22, 4f),
                Visible = AssetPickerActiveSelection(data) != null,
            };
            // Stored by list reference so AssetPickerActiveSelection can test whether this picker
            // is open.
            _dropdownPanel[data] = panel;
            GuiVBoxLayout scrollableLayout = new GuiVBoxLayout();
            panel.Layout = scrollableLayout;
            GuiHBoxLayout row = new GuiHBoxLayout();
            row.AddChild(new GuiLabel(nameRow)
            {
                Size = new GuiSize(16, 2f),
                HorizontalAlignment = GuiHorizontalAlignment.Center,
            });
            row.AddChild(new GuiButton("v", null)
            {
                Size = new GuiSize(2f, 2),
                BackColor = GuiColor.LightBlue,
                MouseOverColor = GuiColor.DarkBlue,
                LeftMouseButtonAction = () =>
                {
                    panel.Visible = true;
                    Refresh();
                },
                VisibleFunc = () => !panel.Visible,
            });
            row.AddChild(new GuiButton("^", null)
            {
                Size = new GuiSize(2f, 2),
                BackColor = GuiColor.LightBlue,
                MouseOverColor = GuiColor.DarkBlue,
                LeftMouseButtonAction = () =>
                {
                    panel.Visible = false;
                    Refresh();
                },
                VisibleFunc = () => panel.Visible,
            });
            layout.AddChild(row);
            layout.AddChild(panel);

            for (var i = 0; i < data.Count; i++)
            {
                var t = data[i];
                row = new GuiHBoxLayout();
                row.AddChild(new GuiButton((t as IAssetEntry).Name)
                {
                    Size = new GuiSize(16, 2f),
                    BackColor = GuiColor.LightGray,
                    MouseOverColor = GuiColor.LightSlateGray,
                    SelectedColor = GuiColor.Gray,
                    LeftMouseButtonAction = () =>
                    {
                        // Selecting toggles: clicking the selected entry again clears the
                        // selection.
                        DropdownSelectEntry(data, t);
                        // With closeAfterPick the panel stays open while the clicked entry is
                        // selected and hides when the click deselected it. Without closeAfterPick
                        // it always stays open.
                        panel.Visible = closeAfterPick ? DropdownEntryIsSelected(data, t) : true;

                        if (onChange != null)
                        {
                            onChange();
                            CreateRightMenu();
                        }
                    },
                    SelectedFunc = () => DropdownEntryIsSelected(data, t),
                });
                if (canDelete)
                {
                    row.AddChild(new GuiButton("x")
                    {
                        Size = new GuiSize(2f, 2),
                        BackColor = GuiColor.LightGray,
                        MouseOverColor = GuiColor.Orange,
                        DoubleLeftMouseButtonAction = () =>
                        {
                            // DropdownRemoveEntry clears the selection if it pointed at t, then
                            // removes t from the list.
                            if (DropdownRemoveEntry(data, t))
                            {
                                Refresh();

                                if (onChange != null)
                                {
                                    onChange();
                                    CreateRightMenu();
                                }
                            }
                        },
                    });
                }
                scrollableLayout.AddChild(row);
            }

            row = new GuiHBoxLayout();
            row.AddChild(new GuiButton("<Add new>")
            {
                Size = new GuiSize(18, 2f),
                BackColor = GuiColor.LightSkyBlue,
                SelectedColor = GuiColor.DarkBlue,
                MouseOverColor = GuiColor.Orange,
                TextHorizontalAlignment = Sdk.Internals.TextHorizontalAlignment.Left,
                TextSize = 1.2f,
                SelectedFunc = () => maximum >= 0 && data.Count >= maximum,
                DoubleLeftMouseButtonAction = () =>
                {
                    // The new instance becomes the selection, but it is not inserted into data
                    // here, so the count shown does not change.
                    DropdownSelectEntry(data, new TAssetType());

                    if (onChange != null)
                    {
                        onChange();
                        CreateRightMenu();
                    }
                    Refresh();
                },
            });
            scrollableLayout.AddChild(row);

            return layout;
        }

        /// <summary>
        /// Acts only on a list not yet registered. Enabling stores the list itself as its own
        /// selection, a marker that DropdownIsAssetPickerEnabled checks by reference. Disabling
        /// registers it with no selection.
        /// </summary>
        private void DropdownToggleAssetPicker<T>(List<T> data, bool enable) where T : class
        {
            if (!DropdownExists(data))
            {
                _selectedAssetPickerEntry[data] = enable ? data : null;
            }
        }

        /// <summary>
        /// Runs on every build but writes only once per list instance. A new list object with the
        /// same contents starts unselected.
        /// </summary>
        private void DropdownInitialise<T>(List<T> data) where T : class
        {
            if (!DropdownExists(data))
            {
                _selectedAssetPickerEntry[data] = null;
            }
        }

        private bool DropdownIsAssetPickerEnabled<T>(List<T> data) where T : class
        {
            if (!DropdownExists(data)) return false;

            // Reference comparison against the list itself, which matches the marker set by
            // DropdownToggleAssetPicker.
            if (_selectedAssetPickerEntry[data] == data)
                return true;

            return false;
        }

        private bool DropdownEntryIsSelected<T>(List<T> data, T entry) where T : class
        {
            if (!DropdownExists(data))
            {
                return false;
            }
            if (entry == null)
            {
                return false;
            }
            // With T constrained to class, == compares references, so an equal but distinct object
            // does not count as selected.
            return DropdownSelectedEntry(data) == entry;
        }

        private bool DropdownEntryExists<T>(List<T> data, T entry) where T : class
        {
            if (!DropdownExists(data))
            {
                return false;
            }
            if (entry == null)
            {
                return false;
            }
            return data.Contains(entry);
        }

        /// <summary>
        /// Registration is per list instance; a null list is treated as not registered.
        /// </summary>
        private bool DropdownExists<T>(List<T> data) where T : class
        {
            if (data == null)
            {
                return false;
            }
            return _selectedAssetPickerEntry.ContainsKey(data);
        }

        private bool DropdownRemoveEntry<T>(List<T> data, T entry) where T : class
        {
            // The selection is cleared first, so a removed entry is never left as the stored
            // selection.
            if (DropdownEntryIsSelected(data, entry))
            {
                DropdownSelectEntry(data, null);
            }
            // Returns false for an unregistered list, a null entry or an entry not in the list,
            // and the list is then left unchanged.
            if (DropdownEntryExists(data, entry))
            {
                data.Remove(entry);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Toggles the selection: picking the current entry clears it, and picking null when
        /// nothing is selected stays null. There is no DropdownExists check, so the list should be
        /// registered through DropdownInitialise first.
        /// </summary>
        private void DropdownSelectEntry<T>(List<T> data, T entry) where T : class
        {
            if (_selectedAssetPickerEntry[data] == entry)
            {
                _selectedAssetPickerEntry[data] = null;
                return;
            }
            _selectedAssetPickerEntry[data] = entry;
        }

        private T DropdownSelectedEntry<T>(List<T> data) where T : class
        {
            if (!DropdownExists(data)) return null;

            // The `as T` cast turns the list marker stored by DropdownToggleAssetPicker into null,
            // so an enabled picker reads as having no selected entry.
            return _selectedAssetPickerEntry[data] as T;
        }

        /// <summary>
        /// Sets the target, redraws and returns true. The true result lets these overloads serve as
        /// bool-returning callbacks that ask for a Refresh.
        /// </summary>
        private bool SetValue(ref int target, int value)
        {
            target = value;
            Refresh();
            return true;
        }

        private bool SetValue(ref string target, string value)
        {
            target = value;
            Refresh();
            return true;
        }

        private bool SetValue(ref float target, float value)
        {
            target = value;
            Refresh();
            return true;
        }

        /// <summary>
        /// Toggles the flag rather than assigning it: false becomes true and true becomes false.
        /// </summary>
        private bool SetValue(ref bool target)
        {
            target = !target;
            Refresh();
            return true;
        }

        private bool IsMovieTool()
        {
            return _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.MovieTool;
        }

        /// <summary>
        /// The tab name is ignored; any tab change rebuilds the menu so it shows the new tab's
        /// controls.
        /// </summary>
        private void MovieToolTabChanged(string name)
        {
            CreateRightMenu();
        }

        private bool IsPathTool()
        {
            return _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.PathTool;
        }
    }
}
