/*
 * Builds two editor side panels, one for grass painting and one for terrain editing, and handles
 * the asset browser's clicks and the selection label. Most controls read editor state lazily
 * through VisibleFunc, SelectedFunc and TextFunction delegates, so simple value changes show up
 * without rebuilding. Changes to structure, such as adding or removing meshes, switching rules,
 * resolution steps or template imports, instead call CreateRightMenu and Refresh. The grass
 * panel's buttons set MeshAddMode or MaterialSetMode on the grass painter and open the asset
 * browser. AssetBrowser_Click then reads those modes to apply the clicked asset name.
 */
using System;
using System.Linq;
using BelroTo.Sdk.Internals;
using Blueprint = BelroTo.Sdk.Internals.Blueprint;
using Material = BelroTo.Sdk.Internals.Material;

namespace BelroTo.Mod
{
    partial class PropMenuMainPanel : GuiPanel
    {
        /// <summary>
        /// Rebuilds the grass painter panel's layout from the current painter state each time it
        /// runs. It stops early in stages: with no active tile it shows only a hint, and with no
        /// active rule it shows only the layer toggle and the rule dropdown.
        /// </summary>
        void CreateGrassPaintingUi()
        {
            // The panel object is created once and reused by later rebuilds; only its layout is
            // replaced further down.
            if (_grassPaintingPanel == null)
            {
                _grassPaintingPanel = new GuiScrollablePanel();
            }
            var grassPainter = _mapEditor.GrassPainter;

            _grassPaintingPanel.Invalidate(true, true);

            _grassPaintingPanel.MinSize = new GuiSize(24, 20);
            _grassPaintingPanel.MaxSize = new GuiSize(24, 90);
            _grassPaintingPanel.Size    = new GuiSize(24, 60);

            _grassPaintingPanel.BackColor = GuiColor.Gray;
            // The predicate is evaluated by the GUI rather than here, so switching tools hides or
            // shows the panel without a rebuild.
            _grassPaintingPanel.VisibleFunc = () => _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.GrassPainter;
            // Read before the early returns and captured by every lambda below, so the buttons
            // keep acting on this rule even if ActiveRule changes later, until the panel is
            // rebuilt.
            var grassLayer = _mapEditor.GrassPainter.ActiveRule;

            var layout = new GuiVBoxLayout();
            _grassPaintingPanel.Layout = layout;
            
            if (!grassPainter.IsTileActive)
            {
                layout.AddChild(new GuiLabel("Click on a tile to start painting"));
                return;
            }



            // BoolField receives a toggle action and a getter, so the checkbox state always comes
            // from the painter itself.
            layout.AddChild(BoolField("Only show current layer", () =>
            {
                _mapEditor.GrassPainter.OnlyShowCurrentLayer = !_mapEditor.GrassPainter.OnlyShowCurrentLayer;
            }, () => _mapEditor.GrassPainter.OnlyShowCurrentLayer));
            
            ILayoutable paintersDropdown;
            paintersDropdown = this.DropdownList<GrassPainterVegetationLayer>("Painters",
                _mapEditor.GrassPainter.Rules,
                SwitchActiveRule,
                grassPainter.DeleteGrassLayer,
                grassPainter.AddGrassLayer,
                null);
            paintersDropdown.HorizontalAlignment = GuiHorizontalAlignment.Left;
            layout.AddChild(paintersDropdown);

            // Checked after the dropdown is added, so the user can still add or pick a rule when
            // none is active.
            if (grassPainter.ActiveRule == null)
            {
                layout.AddChild(new GuiLabel("Select a rule"));
                return;
            }

            layout.AddChild(FloatField("Radius in M", ref grassPainter.Radius, value => SetValue(ref _mapEditor.GrassPainter.Radius, value), 0f, 1000, 1f, true));
            var subhbox = new GuiHBoxLayout {HorizontalAlignment = GuiHorizontalAlignment.Left};
            subhbox.AddChild(new GuiLabel("Strength (Perc)") { Size = new GuiSize(8, 2)});
            var subvbox = new GuiHBoxLayout();
            subvbox.Spacing = 0.25f;
            // Strength is stored as a fraction but edited as a percentage. For example, 0.25
            // displays as 25, and typing 40 stores 0.4. Text that does not parse leaves Strength
            // unchanged.
            subvbox.AddChild(new GuiTextBox()
            {
                Size = new GuiSize(5.25f, 2),
                BackColor = GuiColor.WhiteSmoke,
                TextChanged = value =>
                {
                    float parsed = 0;
                    if  (Helper.ToFloat(value, ref parsed))
                    {
                        grassPainter.Strength = parsed / 100;
                    }
                },
                TextFunction = () => grassPainter.Strength*100,
            });
            // The plus and minus buttons change tile density on the captured layer by the current
            // Strength. Because the lambdas read Strength when clicked, later edits to the box
            // apply without a rebuild.
            subvbox.AddChild( new GuiButton("+", null)
            {
                Size = new GuiSize(2, 2),
                BackColor = GuiColor.LightGray,
                MouseOverColor = GuiColor.Gray, 
                LeftMouseButtonAction = () => { grassLayer.TileDensityIncrease(grassPainter.Strength); }
            });
            subvbox.AddChild(new GuiButton("-", null)
            {
                Size = new GuiSize(2, 2),
                BackColor = GuiColor.LightGray,
                MouseOverColor = GuiColor.Gray,
                LeftMouseButtonAction = () => { grassLayer.TileDensityDecrease(grassPainter.Strength); }
            });
            // The fill action needs a double click rather than a single click, unlike the plus and
            // minus buttons beside it.
            subvbox.AddChild(new GuiButton("=", null)
            {
                Size = new GuiSize(2, 2),
                BackColor = GuiColor.LightGray,
                MouseOverColor = GuiColor.Orange,
                DoubleLeftMouseButtonAction = () => { grassLayer.TileDensityFill(grassPainter.Strength); }
            });
            // The density buttons go into the row only when a layer was captured; the Strength
            // label and row are added either way.
            if (grassLayer != null)
            { 
                subhbox.AddChild(subvbox);
            }

            layout.AddChild(subhbox);

            if (grassLayer != null)
            {
                // The label's text is the material's cleaned path, and the same material is used
                // as the label's background.
                var material = Assets.Get<Material>(grassLayer.Material);
                layout.AddChild(new GuiLabel(Helper.CleanPath(material, false))
                {
                    Size = new GuiSize(15, 15), BackMaterial = Assets.Get<Material>(grassLayer.Material),
                    BackColor = new GuiColor(0xFF00FF),
                });
                // Clicking this puts the painter into material-set mode for this layer and opens
                // the asset browser filtered to materials. The actual assignment happens in
                // AssetBrowser_Click, which calls SetMaterialToActive with the clicked name.
                var texture = new GuiButton(Helper.CleanPath(material, false), null)
                {
                    BackColor = GuiColor.LightSkyBlue,
                    SelectedColor = GuiColor.DarkBlue,
                    TextHorizontalAlignment = TextHorizontalAlignment.Left,
                    TextSize = 1.2f,
                    Size = new GuiSize(18, 2),
                    LeftMouseButtonAction = () =>
                    {
                        _mapEditor.GrassPainter.MaterialSetMode = grassLayer;
                        AssetBrowser.Visible = _mapEditor.GrassPainter.MaterialSetMode == grassLayer;
                        AssetBrowser.SetFilter(typeof(Material));
                        Refresh();
                    },
                    SelectedFunc = () => _mapEditor.GrassPainter.MaterialSetMode == grassLayer
                };
                layout.AddChild(texture);
                layout.AddChild(BoolField("Show Colormap", () =>
                {
                    _mapEditor.GrassPainter.ColorShower = !_mapEditor.GrassPainter.ColorShower;
                }, 
                    () => _mapEditor.GrassPainter.ColorShower ));


                subhbox = new GuiHBoxLayout{HorizontalAlignment = GuiHorizontalAlignment.Left};
                subhbox.AddChild(new GuiLabel("Name") {Size = new GuiSize(8, 2)});
                // The rename is skipped when the typed text equals the current name, so
                // RenameLayer runs only for real changes.
                subhbox.AddChild(new GuiTextBox(grassLayer.Name.ToString())
                {
                    Size = new GuiSize(12f, 2),
                    BackColor = GuiColor.WhiteSmoke,
                    TextChanged = value =>
                    {
                        if (value != grassLayer.Name)
                        {
                            grassPainter.RenameLayer(grassLayer, value);
                        }
                    }
                });
                layout.AddChild(subhbox);


                subhbox = new GuiHBoxLayout { HorizontalAlignment = GuiHorizontalAlignment.Left };
                subhbox.AddChild(new GuiLabel("Seed")
                { Size = new GuiSize(8, 2)});
                // The seed is parsed as a float and then truncated, so typing 12.9 stores 12.
                // Unparsable text leaves the seed alone.
                subhbox.AddChild(new GuiTextBox(grassLayer.Seed.ToString())
                {
                    Size = new GuiSize(12, 2),
                    BackColor = GuiColor.WhiteSmoke,
                    TextChanged = value =>
                    {
                        float parsed = 0;
                        if (Helper.ToFloat(value, ref parsed))
                        {
                            grassLayer.Seed = (int)parsed;
                        }
                    },
                });
                layout.AddChild(subhbox);
                subhbox = new GuiHBoxLayout { HorizontalAlignment = GuiHorizontalAlignment.Left };
                subhbox.AddChild(new GuiLabel("Meshes / 10sqm")
                { Size = new GuiSize(8, 2)});
                // No initial text is given here; TextFunction supplies it as MeshesPerSqm times
                // 100. Typing 50 stores 0.5.
                subhbox.AddChild(new GuiTextBox
                {
                    Size = new GuiSize(12, 2),
                    BackColor = GuiColor.WhiteSmoke,
                    TextChanged = value =>
                    {
                        float parsed = 0;
                        if (Helper.ToFloat(value, ref parsed))
                        {
                            grassLayer.MeshesPerSqm = parsed / 100;
                        }
                    },
                    TextFunction = () => grassLayer.MeshesPerSqm * 100,
                });
                layout.AddChild(subhbox);
                subhbox = new GuiHBoxLayout { HorizontalAlignment = GuiHorizontalAlignment.Left };

                subhbox.AddChild(new GuiLabel("Resolution")
                { Size = new GuiSize(8, 2)});
                // This box has no TextChanged handler, so typing into it changes nothing. The text
                // is a snapshot taken at build time, which is why the buttons below rebuild the
                // menu after each step.
                subhbox.AddChild(new GuiTextBox(grassLayer.Resolution.ToString())
                {
                    Size = new GuiSize(6, 2),
                    BackColor = GuiColor.WhiteSmoke,
                });
                subhbox.AddChild(new GuiButton("+", null)
                {
                    Size = new GuiSize(2, 2),
                    BackColor = GuiColor.LightGray,
                    MouseOverColor = GuiColor.Orange,
                    DoubleLeftMouseButtonAction = () =>
                    {
                        // Steps the resolution up by one and then rebuilds, so the snapshot text
                        // above shows the new value.
                        grassLayer.SetResolution(1);
                        CreateRightMenu();
                        Refresh();
                    }
                });
                subhbox.AddChild(new GuiButton("-", null)
                {
                    Size = new GuiSize(2, 2),
                    BackColor = GuiColor.LightGray,
                    MouseOverColor = GuiColor.Orange,
                    DoubleLeftMouseButtonAction = () =>
                    {
                        // Steps the resolution down by one, with the same rebuild as the plus
                        // button.
                        grassLayer.SetResolution(-1);
                        CreateRightMenu();
                        Refresh();
                    }
                });
                layout.AddChild(subhbox);

                subhbox = new GuiHBoxLayout { HorizontalAlignment = GuiHorizontalAlignment.Left };
                subhbox.AddChild(new GuiLabel("Fade Distance")
                { Size = new GuiSize(8, 2) });
                // Only the Y component of FadeDistance is editable; the setter rebuilds the vector
                // with the existing X kept.
                subhbox.AddChild(new GuiTextBox(grassLayer.FadeDistance.Y.ToString())
                { Size = new GuiSize(12, 2), BackColor = GuiColor.WhiteSmoke, TextChanged = value =>
                    {
                        float parsed = 0;
                        if (Helper.ToFloat(value, ref parsed))
                        {
                            grassLayer.FadeDistance = new Vector2(grassLayer.FadeDistance.X, parsed);
                        }
                    } });
                layout.AddChild(subhbox);
                subhbox = new GuiHBoxLayout { HorizontalAlignment = GuiHorizontalAlignment.Left };
                subhbox.AddChild(new GuiLabel("Reuse Normals (performance)")
                { Size = new GuiSize(18, 2) });

                subhbox.AddChild(new GuiButton("o", null)
                {
                    Size = new GuiSize(2, 2), BackColor = GuiColor.LightGray,
                    SelectedColor = GuiColor.DimGray, SelectedFunc = () => grassLayer.ReuseNormals,
                    LeftMouseButtonAction = () =>
                    {
                        // The flag is flipped before UpdateAllChunks runs, so that call sees the
                        // new value.
                        grassLayer.ReuseNormals = !grassLayer.ReuseNormals;
                        grassLayer.UpdateAllChunks();
                        Refresh();
                    }
                });
                layout.AddChild(subhbox);

                layout.AddSeparator(0.5f, GuiColor.Black);

                // This total is taken once per build and is used only for the initial text of each
                // percentage label.
                var totalWeight = grassLayer.Meshes.Sum(x => x.Weight);

                // For each mesh, a header row holds its share, its mesh name and a V toggle,
                // followed by a collapsible detail panel with its settings. Each iteration's
                // lambdas capture that iteration's info.
                foreach (var info in grassLayer.Meshes)
                {
                    var allContainerPanel = new GuiPanel()
                    {
                        HorizontalAlignment = GuiHorizontalAlignment.Left,
                        BackColor = GuiColor.Gray
                    };
                    var detailLayout = new GuiVBoxLayout();
                    allContainerPanel.Layout = detailLayout;

                    // A new toggle button is made on every build, so a mesh's expanded or
                    // collapsed state lasts only until the next rebuild.
                    var detailButton = new GuiButton("V", null)
                    {
                        Size = new GuiSize(2, 2),
                        BackColor = GuiColor.WhiteSmoke,
                        SelectedColor = GuiColor.Gray,
                    };
                    detailButton.LeftMouseButtonAction =  () =>
                    {
                        detailButton.Selected = !detailButton.Selected;
                        Refresh();
                    };
                    // The detail panel's visibility is tied to the toggle, so expanding a row
                    // needs only Refresh, not a rebuild.
                    allContainerPanel.VisibleFunc = () => detailButton.Selected;


                    subhbox = new GuiHBoxLayout { HorizontalAlignment = GuiHorizontalAlignment.Left };
                    subhbox.Spacing = 0.3f;
                    subhbox.AddChild(new GuiLabel("Weight (relative)"));
                    subhbox.AddChild(new GuiTextBox(info.Weight.ToString())
                    { Size = new GuiSize(4, 2), BackColor = GuiColor.WhiteSmoke, TextChanged = value =>
                        {
                            float parsed = 0;
                            // Unlike the other fields, the parse result is ignored here:
                            // unparsable text leaves parsed at 0, so the weight becomes 0. The value
                            // is also truncated to int.
                            Helper.ToFloat(value, ref parsed);
                            info.Weight = (int)parsed;
                            // After a weight change, the chunks are updated and the panel
                            // refreshed. The percentage labels recompute from the live weights, so
                            // no rebuild is needed.
                            grassLayer.UpdateAllChunks();
                            Refresh();
                        } });
                    detailLayout.AddChild(subhbox);

                    subhbox = new GuiHBoxLayout { HorizontalAlignment = GuiHorizontalAlignment.Left };
                    subhbox.Spacing = 0.3f;
                    subhbox.AddChild(new GuiLabel(""){ Size = new GuiSize(9, 2)}); // spacer
                    subhbox.AddChild(new GuiLabel("Min") { Size = new GuiSize(6, 2) });
                    subhbox.AddChild(new GuiLabel("Max") { Size = new GuiSize(6, 2) });

                    detailLayout.AddChild(subhbox);

                    subhbox = new GuiHBoxLayout { HorizontalAlignment = GuiHorizontalAlignment.Left };
                    subhbox.Spacing = 0.3f;
                    subhbox.AddChild(new GuiLabel("Horiz. Rot"){ Size = new GuiSize(9, 2)});
                    // Rotation bounds are stored exactly as typed, with no check that Min does not
                    // exceed Max. Unparsable text keeps the old value.
                    subhbox.AddChild(new GuiTextBox(info.MinHorRotationRandomness.ToString())
                    { Size = new GuiSize(6, 2), BackColor = GuiColor.WhiteSmoke, TextChanged = value =>
                        {
                            float parsed = 0;
                            if (Helper.ToFloat(value, ref parsed))
                            {
                                info.MinHorRotationRandomness = parsed;
                            }
                        } });
                    subhbox.AddChild(new GuiTextBox(info.MaxHorRotationRandomness.ToString())
                    { Size = new GuiSize(6, 2), BackColor = GuiColor.WhiteSmoke, TextChanged = value =>
                        {
                            float parsed = 0;
                            if (Helper.ToFloat(value, ref parsed))
                            {
                                info.MaxHorRotationRandomness = parsed;
                            }
                        } });
                    detailLayout.AddChild(subhbox);

                    subhbox = new GuiHBoxLayout { HorizontalAlignment = GuiHorizontalAlignment.Left };
                    subhbox.Spacing = 0.3f;
                    subhbox.AddChild(new GuiLabel("Vert. Rot"){ Size = new GuiSize(9, 2)});
                    subhbox.AddChild(new GuiTextBox(info.MinVertRotationRandomness.ToString())
                    { Size = new GuiSize(6, 2), BackColor = GuiColor.WhiteSmoke, TextChanged = value =>
                        {
                            float parsed = 0;
                            if (Helper.ToFloat(value, ref parsed))
                            {
                                info.MinVertRotationRandomness = parsed;
                            }
                        } });
                    subhbox.AddChild(new GuiTextBox(info.MaxVertRotationRandomness.ToString())
                    { Size = new GuiSize(6, 2), BackColor = GuiColor.WhiteSmoke, TextChanged = value =>
                        {
                            float parsed = 0;
                            if (Helper.ToFloat(value, ref parsed))
                            {
                                info.MaxVertRotationRandomness = parsed;
                            }
                        } });
                    detailLayout.AddChild(subhbox);

                    subhbox = new GuiHBoxLayout { HorizontalAlignment = GuiHorizontalAlignment.Left };
                    subhbox.Spacing = 0.3f;
                    subhbox.AddChild(new GuiLabel("Scale (perc)"){ Size = new GuiSize(9, 2)});
                    // Scale bounds are stored as fractions but shown as percentages. For example,
                    // 0.8 displays as 80, and typing 120 stores 1.2.
                    subhbox.AddChild(new GuiTextBox((info.MinScaleRandomness*100).ToString())
                    { Size = new GuiSize(6, 2), BackColor = GuiColor.WhiteSmoke, TextChanged = value =>
                        {
                            float parsed = 0;
                            if (Helper.ToFloat(value, ref parsed))
                            {
                                info.MinScaleRandomness = parsed/100;
                            }
                        } });
                    subhbox.AddChild(new GuiTextBox((info.MaxScaleRandomness * 100).ToString())
                    { Size = new GuiSize(6, 2), BackColor = GuiColor.WhiteSmoke, TextChanged = value =>
                        {
                            float parsed = 0;
                            if (Helper.ToFloat(value, ref parsed))
                            {
                                info.MaxScaleRandomness = parsed/100;
                            }
                        } });
                    detailLayout.AddChild(subhbox);

                    var panel = new GuiVBoxLayout()
                    { HorizontalAlignment = GuiHorizontalAlignment.Left, Spacing = 0.3f };

                    subhbox = new GuiHBoxLayout { HorizontalAlignment = GuiHorizontalAlignment.Left };
                    subhbox.Spacing = 0.3f;

                    // This mesh's share of the total weight. With weights 1 and 3 the total is 4,
                    // so the rows show 25% and 75%. The label truncates to int, so 1 of 3 shows
                    // 33%.
                    float perc = (float)info.Weight / totalWeight * 100;

                    // The constructor text uses the build-time total, while TextFunction
                    // recomputes the sum from the current meshes each time it is read, so the
                    // label follows later weight edits.
                    subhbox.AddChild(new GuiLabel(((int)perc).ToString() + "%"){ TextFunction = () =>( (int)((float)info.Weight / grassLayer.Meshes.Sum(x => x.Weight) * 100)) + "%", BackColor = GuiColor.LightSkyBlue, TextHorizontalAlignment = TextHorizontalAlignment.Right, TextSize = 1.2f, Size = new GuiSize(2.5f, 2) });

                    subhbox.AddChild(new GuiLabel(Helper.CleanPath(Assets.Get<Mesh>(info.Mesh), false)) { BackColor = GuiColor.LightSkyBlue, TextHorizontalAlignment = TextHorizontalAlignment.Right, TextSize = 1.2f, Size = new GuiSize(17, 2) });
                    subhbox.AddChild(detailButton);
                    panel.AddChild(subhbox);

                    subhbox = new GuiHBoxLayout { HorizontalAlignment = GuiHorizontalAlignment.Left };
                    subhbox.Spacing = 0.3f;

                    // Deleting needs a double click. The menu is rebuilt afterwards because rows
                    // are generated per mesh and the deleted mesh's row must disappear.
                    detailLayout.AddChild(new GuiButton("Delete this Mesh", null)
                    {
                        Size = new GuiSize(14, 2),
                        BackColor = GuiColor.LightGray,
                        MouseOverColor = GuiColor.Orange,
                        DoubleLeftMouseButtonAction = () =>
                        {
                            grassLayer.RemoveMesh(info);
                            CreateRightMenu();
                            Refresh();
                        }
                    });

                    panel.AddChild(subhbox);
                    // The header panel is added before the detail panel, so an expanded mesh's
                    // settings appear directly below its row.
                    layout.AddChild(panel);
                    
                    layout.AddChild(allContainerPanel);

                }

                layout.AddSeparator(0.5f, GuiColor.Black);
                // Puts the painter into mesh-add mode for this layer and opens the browser
                // filtered to meshes. AssetBrowser_Click adds each clicked mesh and leaves the
                // browser open, so several meshes can be added in a row.
                var meshb = new GuiButton("<add new Mesh>", null)
                {
                    BackColor = GuiColor.LightSkyBlue,
                    SelectedColor = GuiColor.DarkBlue,
                    TextHorizontalAlignment = TextHorizontalAlignment.Left,
                    TextSize = 1.2f,
                    Size = new GuiSize(18, 2),
                    LeftMouseButtonAction = () =>
                    {
                        _mapEditor.GrassPainter.MeshAddMode = grassLayer;
                        AssetBrowser.Visible = _mapEditor.GrassPainter.MeshAddMode == grassLayer;
                        AssetBrowser.SetFilter(typeof(Mesh));
                        Refresh();
                    },
                    SelectedFunc = () => _mapEditor.GrassPainter.MeshAddMode == grassLayer
                };
                layout.AddChild(meshb);
            }

            // The templates section is built whenever a rule passed the check above, whether or
            // not grassLayer was captured.
            layout.AddSeparator(0.5f, GuiColor.Black);

            var dropdownButton = new GuiButton("<templates>", null)
            {
                BackColor = GuiColor.WhiteSmoke,
                SelectedColor = GuiColor.Gray,
                MouseOverColor = GuiColor.Gray,
                TextHorizontalAlignment = TextHorizontalAlignment.Left,
                TextSize = 1.2f,
                Size = new GuiSize(18, 2),
            };
            // Toggling Selected is the only state for the collapsible templates section;
            // templatesModule's VisibleFunc reads it.
            dropdownButton.LeftMouseButtonAction = () =>
            {
                dropdownButton.Selected = !dropdownButton.Selected;
                Refresh();
            };
            var templatesModule = new GuiPanel()
            {
                HorizontalAlignment = GuiHorizontalAlignment.Left,
                BackColor = GuiColor.Gray
            };
            var templateLayout = new GuiVBoxLayout();
            templatesModule.Layout = templateLayout;
            templatesModule.VisibleFunc = () => dropdownButton.Selected;

            layout.AddChild(dropdownButton);
            layout.AddChild(templatesModule);

            // Saving needs a double click and does not rebuild the menu, since the panel's rows do
            // not change.
            templateLayout.AddChild(new GuiButton("<save templates>", null)
            {
                BackColor = GuiColor.LightGray,
                MouseOverColor = GuiColor.Orange,
                TextHorizontalAlignment = TextHorizontalAlignment.Left,
                TextSize = 1.2f,
                Size = new GuiSize(18, 2),
                DoubleLeftMouseButtonAction = () =>
                {
                    grassPainter.SaveTemplates();
                    DebugMessage.Add("SAVED!");
                    Refresh();
                }
            });

            // Unlike save, importing all rebuilds the menu afterwards so that rows for any newly
            // imported rules appear.
            templateLayout.AddChild(new GuiButton("<IMPORT ALL>", null)
            {
                BackColor = GuiColor.LightGray,
                MouseOverColor = GuiColor.Orange,
                TextHorizontalAlignment = TextHorizontalAlignment.Left,
                TextSize = 1.2f,
                Size = new GuiSize(18, 2),
                DoubleLeftMouseButtonAction = () =>
                {
                    grassPainter.ImportAllTemplates();
                    DebugMessage.Add("IMPORTED");
                    CreateRightMenu();
                    Refresh();
                }
            });

            templateLayout.AddChild(new GuiLabel("import template:"));

            var templatesLayout = new GuiVBoxLayout();
            // Rows are built from grassPainter.Templates as it was when the panel was built. Import
            // and delete rebuild the menu, so the list stays in step.
            foreach (var template in grassPainter.Templates)
            {
                // Each row holds an import button and a double-click delete button, both keyed by
                // this iteration's template name.
                subhbox = new GuiHBoxLayout();
                subhbox.AddChild(new GuiButton(template.Name, null)
                {
                    Size = new GuiSize(18, 2),
                    BackColor = GuiColor.LightGray,
                    MouseOverColor = GuiColor.Gray,
                    MouseDownColor = GuiColor.Blue,
                    LeftMouseButtonAction = () =>
                    {
                        grassPainter.ImportTemplate(template.Name);
                        CreateRightMenu();
                        Refresh();
                    }
                });
                subhbox.AddChild(new GuiButton("x", null)
                {
                    Size = new GuiSize(2, 2),
                    BackColor = GuiColor.LightGray,
                    MouseOverColor = GuiColor.Orange,
                    DoubleLeftMouseButtonAction = () =>
                    {
                        grassPainter.DeleteTemplate(template.Name);
                        CreateRightMenu();
                        Refresh();
                    }
                });
                templatesLayout.AddChild(subhbox);
            }
            templateLayout.AddChild(templatesLayout);
        }

        /// <summary>
        /// Rebuilds the terrain painter panel, reusing the panel object across calls. It holds
        /// value fields bound to the painter's public fields, a three-way brush type choice and
        /// static hint labels.
        /// </summary>
        void CreateTerrainEditingUi()
        {
            if (_terrainEditingPanel == null)
            {
                _terrainEditingPanel = new GuiScrollablePanel();
            }
            var terrainPainter = _mapEditor.TerrainPainter;

            _terrainEditingPanel.Invalidate(true, true);

            _terrainEditingPanel.MinSize = new GuiSize(24, 20);
            _terrainEditingPanel.MaxSize = new GuiSize(24, 90);
            _terrainEditingPanel.Size = new GuiSize(24, 60);

            _terrainEditingPanel.BackColor = GuiColor.Gray;
            // Shown only while the terrain painter tool is active, checked lazily like the grass
            // panel.
            _terrainEditingPanel.VisibleFunc = () => _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.TerrainPainter;
            

            var layout = new GuiVBoxLayout();
            _terrainEditingPanel.Layout = layout;

            // Each FloatField gets the field by ref for its current value and a setter lambda that
            // writes back through SetValue.
            layout.AddChild(FloatField("Radius in M", ref terrainPainter.Radius, value => SetValue(ref _mapEditor.TerrainPainter.Radius, value), 0.1f, 1000, 1f, true));
            layout.AddChild(FloatField("Strength in %", ref terrainPainter.Strength, value => SetValue(ref _mapEditor.TerrainPainter.Strength, value), 0.01f, 1000, 1f, false));
            layout.AddChild(BoolField("Use Bezier", () => { terrainPainter.UseBezier = !terrainPainter.UseBezier; }, () => terrainPainter.UseBezier));
            layout.AddChild(FloatField("Bezier in %", ref terrainPainter.BezierSize, value => SetValue(ref terrainPainter.BezierSize, value), 0.01f, 1000, 1f, false));
            // The three BoolFields act as one choice: each action sets both Average and
            // UseFixedHeight, so clicks here never leave both true. Normal is shown as selected
            // only when both flags are false.
            layout.AddChild(BoolField("Type: Normal", () => { terrainPainter.Average = false; terrainPainter.UseFixedHeight = false; }, () => terrainPainter.Average == false && terrainPainter.UseFixedHeight == false));
            layout.AddChild(BoolField("Type: Average", () => { terrainPainter.Average = true; terrainPainter.UseFixedHeight = false; }, () => terrainPainter.Average == true));
            layout.AddChild(BoolField("Type: Fixed Height", () => { terrainPainter.Average = false; terrainPainter.UseFixedHeight = true; }, () => terrainPainter.UseFixedHeight == true));
            layout.AddChild(new GuiLabel("Normal: SHIFT to raise, else lower"){Size = new GuiSize(18, 2)});
            layout.AddChild(new GuiLabel("Fixed Height: SHIFT select height") { Size = new GuiSize(18, 2) });
            layout.AddChild(FloatField("Fixed Height", ref terrainPainter.FixedHeight, value => SetValue(ref terrainPainter.FixedHeight, value), -10000f, 10000, 1f, false));
            // Icon size and height use IntField with the same ref-plus-setter pattern as the float
            // fields.
            layout.AddChild(IntField("Icon Size", ref terrainPainter.IconSize, value => SetValue(ref terrainPainter.IconSize, value), 1, 1000, 1));
            layout.AddChild(IntField("Icon Height", ref terrainPainter.IconHeight, value => SetValue(ref terrainPainter.IconHeight, value), 1, 1000, 1));
            layout.AddChild(new GuiLabel("scrollwheel + nothing/shift/ctrl for radius/strength/bezier") { Size = new GuiSize(18, 2) });
            layout.AddChild(new GuiLabel("console: 'exportmap terrain' to store") { Size = new GuiSize(18, 2) });


        }

        /// <summary>
        /// Moves the active rule forward or back with wraparound. With 3 rules, index 0 and
        /// direction -1 gives (0 - 1 + 3) % 3 = 2. The list must not be empty, since its Count is
        /// the divisor.
        /// </summary>
        void SwitchActiveRule(int direction)
        {
            var currentIndex = _mapEditor.GrassPainter.Rules.IndexOf(_mapEditor.GrassPainter.ActiveRule);

            // Adding Count keeps the left operand non-negative for a step of -1, because C# %
            // keeps the sign of the dividend. If ActiveRule is not in the list, IndexOf gives -1,
            // so +1 lands on the first rule.
            currentIndex = (currentIndex + direction + _mapEditor.GrassPainter.Rules.Count) % _mapEditor.GrassPainter.Rules.Count;

            SwitchActiveRule(_mapEditor.GrassPainter.Rules[currentIndex]);
        }

        /// <summary>
        /// Moves the active trail by the same wraparound rule as SwitchActiveRule. It then syncs
        /// the dropdown, sets the active trail, runs the final trail update and rebuilds the menu,
        /// in that order.
        /// </summary>
        void SwitchActiveActor(int direction)
        {
            var currentIndex = _mapEditor.MovieTool.TrailTool.Trails.IndexOf(_mapEditor.MovieTool.TrailTool.ActiveTrail);

            currentIndex = (currentIndex + direction + _mapEditor.MovieTool.TrailTool.Trails.Count) % _mapEditor.MovieTool.TrailTool.Trails.Count;

            // The dropdown entry is selected before ActiveTrail is assigned; FinalTrailUpdate and
            // the rebuild then run with the new trail in place.
            this.DropdownSelectEntry(_mapEditor.MovieTool.TrailTool.Trails, _mapEditor.MovieTool.TrailTool.Trails[currentIndex]);
            _mapEditor.MovieTool.TrailTool.ActiveTrail = _mapEditor.MovieTool.TrailTool.Trails[currentIndex];
            _mapEditor.MovieTool.TrailTool.FinalTrailUpdate(false);

            CreateRightMenu();
        }


        /// <summary>
        /// Makes the given rule active and rebuilds the menu so the settings show that rule. It
        /// always returns true.
        /// </summary>
        bool SwitchActiveRule(GrassPainterVegetationLayer r)
        {
            _mapEditor.GrassPainter.ActiveRule = r;
            _mapEditor.GrassPainter.OnlyShowCurrentLayer = _mapEditor.GrassPainter.OnlyShowCurrentLayer;
            CreateRightMenu();
            Refresh();
            return true;
        }


        /// <summary>
        /// The sender carries the asset name as a string, and it is resolved to a blueprint. The
        /// selection is cleared first, then every world prop built from that blueprint is selected.
        /// </summary>
        void AssetBrowser_DoubleClick(object sender, EventArgs e)
        {
            DebugMessage.Add("dblclick");
            var blueprint = Assets.Get<Blueprint>(sender as string);
            // The call with null and false runs once before the loop; each matching prop is then
            // passed with true.
            _mapEditor.ActionSelectProp(null, false);
            foreach (var prop in World.Props.Where(x => x.Blueprint == blueprint))
            {
                _mapEditor.ActionSelectProp(prop, true);
            }
        }

        /// <summary>
        /// Routes a single asset click by the active tool, using the asset name carried in sender.
        /// With prop painting it adds the blueprint to the active set; with the grass painter it
        /// applies whichever pending mode is set.
        /// </summary>
        private void AssetBrowser_Click(object sender, EventArgs e)
        {
            var name = sender as string;
            if (_mapEditor.ActiveMapTool == MapEditor.MapEditingTools.PropPainting)
            {
                _mapEditor.PropPainter.AddBlueprintToActive(name);
                CreateRightMenu();
                Refresh();

            }

            // The two modes are checked independently, so if both are set, the same name is passed
            // to both calls.
            if (_mapEditor.ActiveMapTool == MapEditor.MapEditingTools.GrassPainter)
            {
                if (_mapEditor.GrassPainter.MeshAddMode != null)
                {
                    // The menu is rebuilt only when the mesh was added. The browser stays open, so
                    // further clicks keep adding meshes.
                    if (_mapEditor.GrassPainter.AddMeshToActive(name))
                    {
                        CreateRightMenu();
                        Refresh();
                    }
                }
                if (_mapEditor.GrassPainter.MaterialSetMode != null)
                {
                    
                    // On success the browser is hidden, since a layer has only one material; a
                    // failed assignment leaves it open.
                    if (_mapEditor.GrassPainter.SetMaterialToActive(name))
                    {
                        AssetBrowser.Visible = false;
                        CreateRightMenu();
                        Refresh();
                    }
                }
            }

        }

        /// <summary>
        /// Sets the selection label to match the editor's selection: empty for none, "Selected: "
        /// plus the name for one, and "multiple objects" for more.
        /// </summary>
        public void UpdateSelected()
        {
            if (_selectedPropName != null)
            {
                var selectionText = _selectedPropName.Text;
                // When Selected is null, the label's current text is kept, so the comparison below
                // finds no change.
                if (_mapEditor.Selected != null)
                {
                    if (_mapEditor.Selected.Count == 0)
                    {
                        selectionText = "";
                    }
                    else if (_mapEditor.Selected.Count == 1)
                    {
                        selectionText = "Selected: " + Helper.Name(_mapEditor.Selected.First());
                    }
                    else
                    {
                        selectionText = "multiple objects";
                    }
                }
                // The label is updated and invalidated only when the text actually changes, so
                // repeated calls with the same selection cause no relayout.
                if (selectionText != _selectedPropName.Text)
                {
                    _selectedPropName.Text = selectionText;
                    _selectedPropName.Invalidate(true, true);
                }
            }
        }


    }
}
