    /*
     * Builds the prop-painting side panel of the map editor: a scrollable panel that is visible
     * only while the prop-painting tool is active. It holds one vertical layout of controls for
     * the painter's brush radius, its active rule, and each prop type that rule spawns. Text boxes
     * write parsed values straight into the rule and prop-type objects from their TextChanged
     * handlers, and toggle buttons flip flags and call Refresh. Edits that add, delete or switch
     * rules, prop types or blueprints call CreateRightMenu before Refresh. Value edits only change
     * the objects the controls captured when they were built.
     */
    using BelroTo.Sdk.Internals;
namespace BelroTo.Mod
{

    internal partial class PropMenuMainPanel : GuiPanel
    {
        /// <summary>
        /// The panel object is created on the first call and kept on later calls. Every call builds
        /// a new vertical layout and assigns it as the panel's Layout at the end, replacing the
        /// layout from the previous call.
        /// </summary>
        private void CreatePropPaintingUi()
        {
            if (this._propPaintingPanel == null)
            {
                this._propPaintingPanel = new GuiScrollablePanel();
            }

            this._propPaintingPanel.Invalidate(true, true);

            // Width is fixed at 24 because the minimum and maximum widths are equal. The starting
            // height of 60 sits inside the allowed range of 20 to 90.
            this._propPaintingPanel.MinSize = new GuiSize(24, 20);
            this._propPaintingPanel.MaxSize = new GuiSize(24, 90);
            this._propPaintingPanel.Size = new GuiSize(24, 60);

            this._propPaintingPanel.BackColor = GuiColor.Gray;

            // VisibleFunc is stored as a delegate and evaluated later, so the panel shows or hides
            // as the active tool changes without this method running again.
            this._propPaintingPanel.VisibleFunc = delegate ()
            {
                return this._mapEditor.ActiveMapTool == MapEditor.MapEditingTools.PropPainting;
            };

            GuiVBoxLayout vbox = new GuiVBoxLayout();

            // Radius
            GuiHBoxLayout hbox = new GuiHBoxLayout();
            hbox.AddChild(new GuiLabel($"Radius in M"));
            // The box shows Scale as it was when the layout was built. SetScale receives the raw
            // text, so any parsing of the radius happens in the painter, not here.
            hbox.AddChild(new GuiTextBox($"{_mapEditor.PropPainter.Scale}") {Size = new GuiSize(15, 2), BackColor = GuiColor.WhiteSmoke,
                TextChanged = delegate (string value)
                {
                    this._mapEditor.PropPainter.SetScale(value);
                }
            });
            vbox.AddChild(hbox);

            // Rule selection
            // current rule selection / <create new>
            hbox = new GuiHBoxLayout();


            // The active rule is read once. Every rule-bound control below edits this object, so
            // after ActiveRule changes they still point at the old rule until the layout is
            // rebuilt. ActiveRule must be non-null, because rule.Name and rule.PropsToSpawn are
            // read without a check.
            PropPainter.PropPainterRule rule = _mapEditor.PropPainter.ActiveRule;
            GuiButton dropdownButton = new GuiButton("V", null)
            {Size = new GuiSize(2, 2), BackColor = GuiColor.WhiteSmoke, SelectedColor = GuiColor.Gray};
            // The button's own Selected flag acts as the open/closed state of the rule list. Each
            // row's VisibleFunc reads that flag, so toggling it only needs a Refresh, not a
            // rebuild.
            dropdownButton.LeftMouseButtonAction = delegate
            {
                dropdownButton.Selected = !dropdownButton.Selected;
                this.Refresh();
            };


            // Typing writes into rule.Name at once. The rule buttons in the list below took their
            // text from r.Name at build time, so they show the old name until the layout is
            // rebuilt.
            hbox.AddChild(new GuiTextBox(rule.Name){Size = new GuiSize(18, 2), BackColor = GuiColor.WhiteSmoke, TextChanged = delegate (string value)
            {
                rule.Name = value;
            }});
            hbox.AddChild(dropdownButton);
            vbox.AddChild(hbox);

            GuiVBoxLayout listvbox = new GuiVBoxLayout();

            // One row per rule. Each loop iteration has its own r, so every lambda below captures
            // its own rule rather than the last one in the list.
            foreach (PropPainter.PropPainterRule r in _mapEditor.PropPainter.Rules)
            {
                // The row and each of its buttons carry the same VisibleFunc, so they hide
                // together whenever the dropdown is closed.
                hbox = new GuiHBoxLayout {VisibleFunc = () => dropdownButton.Selected};
                hbox.AddChild(new GuiButton(r.Name, null)
                {
                    Size = new GuiSize(18, 2),
                    BackColor = GuiColor.LightGray,
                    SelectedColor = GuiColor.Gray,
                    LeftMouseButtonAction = delegate ()
                    {
                        // Switching the active rule changes which rule every rule-bound control
                        // should edit, so the menu is rebuilt and not just refreshed.
                        this._mapEditor.PropPainter.ActiveRule = r;
                        this.CreateRightMenu();
                        this.Refresh();
                    },
                    SelectedFunc = () => this._mapEditor.PropPainter.ActiveRule == r,
                    VisibleFunc = () => dropdownButton.Selected
                });

                // Deleting a rule needs a double click; a single click on this button does
                // nothing.
                hbox.AddChild(new GuiButton("x", null)
                {
                    Size = new GuiSize(2, 2),
                    BackColor = GuiColor.LightGray,
                    MouseOverColor = GuiColor.Orange,
                    DoubleLeftMouseButtonAction = delegate ()
                    {
                        this._mapEditor.PropPainter.DeleteRule(r);
                        this.CreateRightMenu();
                        this.Refresh();
                    },
                    VisibleFunc = () => dropdownButton.Selected
                });
                listvbox.AddChild(hbox);
            }

            // The create button sits at the bottom of the list and is shown only while the
            // dropdown is open, like the rule rows.
            listvbox.AddChild(new GuiButton("<Create New Painter>", null)
            {
                Size = new GuiSize(18, 2),
                BackColor = GuiColor.LightGray,
                LeftMouseButtonAction = delegate ()
                {
                    this._mapEditor.PropPainter.CreateNewRule();
                    this.CreateRightMenu();
                    this.Refresh();
                },
                VisibleFunc = () => dropdownButton.Selected
            });

            vbox.AddChild(listvbox);

            // Strength
            hbox = new GuiHBoxLayout();
            hbox.AddChild(new GuiLabel($"Strength"));
            hbox.AddChild(new GuiTextBox($"{rule.Strength}") {Size = new GuiSize(5, 2), BackColor = GuiColor.WhiteSmoke,
                TextChanged = delegate(string value)
                {
                    // Helper.ToFloat gets a ref to the Strength field itself, so any value it
                    // writes lands directly in the rule. Strength, and every other target passed
                    // by ref in this method, must be a field, not a property, for this to compile.
                    Helper.ToFloat(value, ref rule.Strength);
                }
            });
            vbox.AddChild(hbox);

            // For each prop type, these parts are added to vbox in order: a separator, an enable
            // toggle, the blueprint list (detailbox), and the parameter panel. The parameter panel
            // therefore appears below the blueprint list and is hidden until its detail button is
            // selected.
            foreach (PropPainter.PropPainterInfo info in rule.PropsToSpawn)
            {
                GuiPanel panel = new GuiPanel()
                    {HorizontalAlignment = GuiHorizontalAlignment.Left, BackColor = GuiColor.Gray};
                GuiVBoxLayout panelBox = new GuiVBoxLayout();
                panel.Layout = panelBox;

                vbox.AddSeparator(0.5f, GuiColor.Black);

                // enable/disable
                vbox.AddChild(new GuiButton("enable", null)
                {
                    Size = new GuiSize(14, 2),
                    BackColor = GuiColor.LightGray,
                    SelectedColor = GuiColor.DimGray,
                    SelectedFunc = () => info.Enabled,
                    LeftMouseButtonAction = delegate ()
                    {
                        info.Enabled = !info.Enabled;
                        this.Refresh();
                    }
                });

                
                // This toggle is not added here. It is placed at the end of the "<add new
                // Blueprint>" row further down, while it controls the visibility of the parameter
                // panel.
                GuiButton detailButton = new GuiButton("V", null)
                    {Size = new GuiSize(2, 2), BackColor = GuiColor.WhiteSmoke, SelectedColor = GuiColor.Gray};
                detailButton.LeftMouseButtonAction = delegate
                {
                    detailButton.Selected = !detailButton.Selected;
                    this.Refresh();
                };
                // Like the rule dropdown, the parameter panel's visibility follows the button's
                // Selected flag, so opening or closing it only needs a Refresh.
                panel.VisibleFunc = () => detailButton.Selected;

                hbox = new GuiHBoxLayout() {HorizontalAlignment = GuiHorizontalAlignment.Left};
                hbox.Spacing = 0.3f;
                hbox.AddChild(new GuiLabel("Radius in Percent (0-100)"));
                hbox.AddChild(new GuiTextBox($"{info.Radius}"){Size = new GuiSize(4, 2), BackColor = GuiColor.WhiteSmoke,
                    TextChanged = delegate (string value)
                    {
                        // The label asks for 0 to 100, but nothing here clamps the value. Whatever
                        // ToFloat produces is stored in Radius.
                        Helper.ToFloat(value, ref info.Radius);
                    }
                });
                panelBox.AddChild(hbox);

                // Align to normal
                hbox = new GuiHBoxLayout() {HorizontalAlignment = GuiHorizontalAlignment.Left};
                hbox.AddChild(new GuiLabel("Align To Normal"));
                hbox.AddChild(new GuiButton("o", null)
                {
                    Size = new GuiSize(2, 2),
                    BackColor = GuiColor.LightGray,
                    SelectedColor = GuiColor.DimGray,
                    SelectedFunc = () => info.AlignToNormal,
                    LeftMouseButtonAction = delegate ()
                    {
                        info.AlignToNormal = !info.AlignToNormal;
                        this.Refresh();
                    }
                });
                panelBox.AddChild(hbox);

                // Min Rotation
                hbox = new GuiHBoxLayout() {HorizontalAlignment = GuiHorizontalAlignment.Left};
                hbox.Spacing = 0.3f;
                hbox.AddChild(new GuiLabel("Min Rot X/Y/Z"));
                hbox.AddChild(new GuiTextBox($"{info.MinRotation.X}"){Size = new GuiSize(4, 2), BackColor = GuiColor.WhiteSmoke,
                    TextChanged = delegate (string value)
                    {
                        // The ref reaches one component inside info.MinRotation, so each of the
                        // three boxes edits a single axis in place and leaves the other two alone.
                        Helper.ToFloat(value, ref info.MinRotation.X);
                    }
                });
                hbox.AddChild(new GuiTextBox($"{info.MinRotation.Y}"){Size = new GuiSize(4, 2), BackColor = GuiColor.WhiteSmoke,
                    TextChanged = delegate (string value)
                    {
                        Helper.ToFloat(value, ref info.MinRotation.Y);
                    }
                });
                hbox.AddChild(new GuiTextBox($"{info.MinRotation.Z}"){Size = new GuiSize(4, 2), BackColor = GuiColor.WhiteSmoke,
                    TextChanged = delegate (string value)
                    {
                        Helper.ToFloat(value, ref info.MinRotation.Z);
                    }
                });
                panelBox.AddChild(hbox);

                // Max Rotation
                hbox = new GuiHBoxLayout() {HorizontalAlignment = GuiHorizontalAlignment.Left};
                hbox.Spacing = 0.3f;
                hbox.AddChild(new GuiLabel("Max Rot X/Y/Z"));
                hbox.AddChild(new GuiTextBox($"{info.MaxRotation.X}") {Size = new GuiSize(4, 2), BackColor = GuiColor.WhiteSmoke,
                    TextChanged = delegate (string value)
                    {
                        Helper.ToFloat(value, ref info.MaxRotation.X);
                    }
                });
                hbox.AddChild(new GuiTextBox($"{info.MaxRotation.Y}") {Size = new GuiSize(4, 2), BackColor = GuiColor.WhiteSmoke,
                    TextChanged = delegate (string value)
                    {
                        Helper.ToFloat(value, ref info.MaxRotation.Y);
                    }
                });
                hbox.AddChild(new GuiTextBox($"{info.MaxRotation.Z}") {Size = new GuiSize(4, 2), BackColor = GuiColor.WhiteSmoke,
                    TextChanged = delegate (string value)
                    {
                        Helper.ToFloat(value, ref info.MaxRotation.Z);
                    }
                });
                panelBox.AddChild(hbox);

                // ZOffset
                hbox = new GuiHBoxLayout() {HorizontalAlignment = GuiHorizontalAlignment.Left};
                hbox.Spacing = 0.3f;
                hbox.AddChild(new GuiLabel("Z Offset min/max"));
                // Per the label, ZOffset.X holds the minimum offset and ZOffset.Y holds the
                // maximum.
                hbox.AddChild(new GuiTextBox($"{info.ZOffset.X}") {Size = new GuiSize(4, 2), BackColor = GuiColor.WhiteSmoke,
                                    TextChanged = delegate (string value)
                                    {
                                        Helper.ToFloat(value, ref info.ZOffset.X);
                                    }
                });

                hbox.AddChild(new GuiTextBox($"{info.ZOffset.Y}") {Size = new GuiSize(4, 2), BackColor = GuiColor.WhiteSmoke,
                                    TextChanged = delegate (string value)
                                    {
                                        Helper.ToFloat(value, ref info.ZOffset.Y);
                                    }
                });
                panelBox.AddChild(hbox);

                // Min Dist
                hbox = new GuiHBoxLayout() {HorizontalAlignment = GuiHorizontalAlignment.Left};
                hbox.Spacing = 0.3f;
                hbox.AddChild(new GuiLabel("Min Dist between Props in M"));
                hbox.AddChild(new GuiTextBox($"{info.MinDistance}") {Size = new GuiSize(4, 2), BackColor = GuiColor.WhiteSmoke,
                    TextChanged = delegate (string value)
                    {
                        Helper.ToFloat(value, ref info.MinDistance);
                    }
                });
                panelBox.AddChild(hbox);

                // PropsPerSq
                hbox = new GuiHBoxLayout() {HorizontalAlignment = GuiHorizontalAlignment.Left};
                hbox.Spacing = 0.3f;
                hbox.AddChild(new GuiLabel("Props per 100m^2"));

                hbox.AddChild(new GuiTextBox($"{info.PropsPerSqKm}") {Size = new GuiSize(4, 2), BackColor = GuiColor.WhiteSmoke,
                    TextChanged = delegate (string value)
                    {
                        Helper.ToFloat(value, ref info.PropsPerSqKm);
                    }
                });
                panelBox.AddChild(hbox);
                // Removing a prop type needs a double click. It then rebuilds the menu, because
                // the loop that made these controls no longer matches rule.PropsToSpawn.
                panelBox.AddChild(new GuiButton("Delete this Proptype", null)
                {
                    Size = new GuiSize(14, 2),
                    BackColor = GuiColor.LightGray,
                    MouseOverColor = GuiColor.Orange,
                    DoubleLeftMouseButtonAction = delegate()
                    {
                        rule.DeletePropsToSpawnInfo(info);
                        this.CreateRightMenu();
                        this.Refresh();
                    }
                });

                GuiVBoxLayout detailbox = new GuiVBoxLayout() {HorizontalAlignment = GuiHorizontalAlignment.Left, Spacing = 0.3f};

                // One row per blueprint of this prop type. The row shows the blueprint's Path
                // right-aligned, next to a remove button.
                foreach (Blueprint bp in info.Blueprints)
                {
                    hbox = new GuiHBoxLayout() {HorizontalAlignment = GuiHorizontalAlignment.Left};
                    hbox.Spacing = 0.3f;
                    hbox.AddChild(new GuiLabel(bp.Path)
                        {BackColor = GuiColor.LightSkyBlue, TextHorizontalAlignment = TextHorizontalAlignment.Right,
                            TextSize = 1.2f, Size = new GuiSize(18, 2)});
                    hbox.AddChild(new GuiButton("x", null)
                    {
                        Size = new GuiSize(2, 2),
                        BackColor = GuiColor.LightGray,
                        MouseOverColor = GuiColor.Orange,
                        DoubleLeftMouseButtonAction = delegate()
                        {
                            // The blueprint is removed from this prop type only. The menu is then
                            // rebuilt so that the row for it disappears.
                            info.BlueprintRemove(bp);
                            this.CreateRightMenu();
                            this.Refresh();
                        },
                    });
                    detailbox.AddChild(hbox);
                }

                hbox = new GuiHBoxLayout() {HorizontalAlignment = GuiHorizontalAlignment.Left};
                hbox.Spacing = 0.3f;

                hbox.AddChild(new GuiButton("<add new Blueprint>", null)
                {
                    BackColor = GuiColor.LightSkyBlue,
                    SelectedColor = GuiColor.DarkBlue,
                    TextHorizontalAlignment = TextHorizontalAlignment.Left,
                    TextSize = 1.2f, Size = new GuiSize(18, 2),
                    LeftMouseButtonAction = delegate()
                    {
                        // Clicking marks this prop type as the one receiving new blueprints.
                        // Because the mode was set one line above, the comparison is true and the
                        // asset browser opens, filtered to Blueprint assets. SelectedFunc
                        // highlights whichever prop type currently holds the add mode, so clicking
                        // another prop type's button moves the highlight to it.
                        this._mapEditor.PropPainter.BlueprintAddMode = info;
                        this.AssetBrowser.Visible = this._mapEditor.PropPainter.BlueprintAddMode == info;
                        this.AssetBrowser.SetFilter(typeof(Blueprint));

                        this.Refresh();
                    },
                    SelectedFunc = () => this._mapEditor.PropPainter.BlueprintAddMode == info,
                });

                hbox.AddChild(detailButton);
                detailbox.AddChild(hbox);
                // The blueprint list is always visible. Only the parameter panel added next
                // depends on detailButton.
                vbox.AddChild(detailbox);

                vbox.AddChild(panel);
            }

            vbox.AddSeparator(0.5f, GuiColor.Black);
            vbox.AddChild(new GuiButton("<add new PropType>", null)
            {
                BackColor = GuiColor.LightSkyBlue,
                SelectedColor = GuiColor.DarkBlue,
                MouseOverColor = GuiColor.Orange,
                TextHorizontalAlignment = TextHorizontalAlignment.Left,
                TextSize = 1.2f,
                Size = new GuiSize(18, 2),
                DoubleLeftMouseButtonAction = delegate ()
                {
                    // The rule is passed as the argument to its own AddEmptyPropType method. The
                    // new, empty prop type gets controls only after the menu is rebuilt.
                    rule.AddEmptyPropType(rule);
                    this.CreateRightMenu();
                    this.Refresh();
                },
            });

            // The layout is assigned only after it is fully built, so the panel switches from the
            // old controls to the complete new set in a single step.
            this._propPaintingPanel.Layout = vbox;
        }
    }
}
