/*
 * Builds a tabbed view of an item tree for one troop loadout. The constructor fetches design nodes
 * from the tree for that troop, then CreateContent builds one hidden page per top-level node, a
 * fixed page, and a strip of tab buttons that shows one page at a time. Each page is built in two
 * passes over a node's nested elements: the first creates the nested slots named by each element's
 * Position, the second puts an item button into its slot. Item clicks and hovers are passed on
 * through the public events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Color = BelroTo.Sdk.Color;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui
{
    /// <summary>
    /// Its content is built once, in the constructor, from the tree and troop passed in.
    /// </summary>
    internal class GuiTroopDesignerTree : Panel, ITheEpicElement
    {
        private EpicItemTreeDto _epicItemTree;
        private TroopLoadoutDto _originalTroop;

        /// <summary>
        /// Top-level design nodes, one per page: node i is shown by lines[i] in CreateContent, and
        /// a node with a tab is labelled options[i].
        /// </summary>
        private EpicItemTreeDesignNodeDto[] _visualisationNodes;

        public event ControlEventHandler ItemSelected;
        public event ControlEventHandler ItemHovered;
        public event ControlEventHandler ItemUnHovered;
        public event BoolEventHandler CanEquip;

        /// <summary>
        /// The nodes must be fetched before CreateContent runs, because CreateContent reads
        /// _visualisationNodes[0] and loops over the array.
        /// </summary>
        public GuiTroopDesignerTree(EpicItemTreeDto epicItemTree, TroopLoadoutDto troop)
        {
            Dock = DockStyle.Fill;
            _epicItemTree = epicItemTree;
            _originalTroop = troop;
            _visualisationNodes = new EpicItemTreeDesignNodeDto[ 0 ];
            // The node array starts empty and is passed as out, so GetVisualElements replaces
            // it with a new array; every later loop reads the filled array.
            _epicItemTree.GetVisualElements(_originalTroop, out _visualisationNodes);

            var content = CreateContent();
            Children.Add(content);
            this.AutoSize(false);
            Recreate();
        }


        public void Recreate()
        {
        }


        /// <summary>
        /// The root holds the tab strip and the tree. The tree holds the fixed page and linesPanel,
        /// and linesPanel holds every node page.
        /// </summary>
        private Control CreateContent()
        {
            // 400 is the width of the root, the tree and linesPanel, and the root's height is 400
            // + 100 = 500.
            const int ChildToList = 400;
            
            var root = new Panel()
            {
                Size = new Size(ChildToList, ChildToList + 100),
                Dock = DockStyle.Fill
            };

            var tabStrip = new FlowLayoutPanel()
            {
                Dock = DockStyle.Fill,
                Size = new Size(20, 50),
            };
            tabStrip.AutoScroll = true;

            // Width of the fixed page, and the width linesPanel is reset to each time it
            // auto-sizes.
            var scrollWidth = 720;

            // There is one slot per node plus a last slot for the fixed page; with 8 nodes,
            // lines[8] holds fixedLine.
            var lines = new Control[_visualisationNodes.Length + 1];

            // Tab labels, read by node index. The constructor argument only sets the list's
            // capacity, so the list holds the eight labels given.
            var options = new List<string>(_visualisationNodes.Length)
            {
                "2-Handers",
                "Polearms",
                "1h + shields",
                "Ranged",
                "Leg Armor",
                "Body Armor",
                "Head Armor",
                "Gloves",
            };
            var tree = new FlowLayoutPanel()
            {
                Size = new Size(ChildToList, ChildToList),
                AutoScroll = true,
                Dock = DockStyle.Fill,
            };

            var linesPanel = new FlowLayoutPanel()
            {
                FlowDirection = FlowDirection.TopBottomLeftRight,
                Size = new Size(ChildToList, ChildToList),
            };

            var l = _visualisationNodes[0].Active ? 1 : 2;
            // Scale for item controls: with 3, buttons are 30 × 3 = 90 square with padding and
            // margin 6, and the fixed page is 35 × 3 = 105 high.
            var lineSize = 3f;
            var fixedLine = new FlowLayoutPanel()
            {
                Size = new Size(scrollWidth, 35 * lineSize),
                FlowDirection = FlowDirection.TopBottomLeftRight,
            };
            tree.Children.Add(fixedLine);

            var um = new Dictionary<EpicItemTreeDesignNodeDto, ModelBox>();

            // Hover shows the highlight colour. On leave, the colour goes back to active or
            // inactive, read from the node stored in the control's Tag.
            var highlightColor = Color.AliceBlue.Alpha(20);
            var activeColor = Color.Green.Alpha(20);
            var inActiveColor = Color.Black.Alpha(20);
            var padding = new Padding(0);
            for (var index = 0; index < _visualisationNodes.Length; index++)
            {
                // A null node leaves its slot in lines null, which the tab click loops that set
                // page.Visible skip.
                if (_visualisationNodes[index] == null)
                    continue;

                // A node with no Element counts as not OnlyOneChild and gets a tab button.
                var onlyOneChild = _visualisationNodes[index].Element?.OnlyOneChild ?? false;
                
                // Every slot, starting with this page, has the same two-child shape: Children[0]
                // holds that node's button and Children[1] holds its child slots. The Position
                // lookups below depend on that shape.
                var line = new FlowLayoutPanel()
                {
                    Dock = DockStyle.Fill,
                    Size = new Size(600 * lineSize, 600 * lineSize),
                    Margin = new Padding(1f * lineSize, 0, 1f * lineSize, 0),
                    Padding = padding,
                    WidthTransform = DimensionTransform.Height,
                    FlowDirection = FlowDirection.LeftRightTopBottom,
                };
                line.Children.Add(new FlowLayoutPanel()
                {
                    Size = new Size(0, 0),
                    FlowDirection = FlowDirection.LeftRight,
                    Dock = DockStyle.Fill,
                    Margin = Padding = padding,
                });
                line.Children.Add(new FlowLayoutPanel()
                {
                    FlowDirection = FlowDirection.LeftRight,
                    Dock = DockStyle.Fill,
                    Margin = Padding = padding,
                });

                // Skip(1) drops the first Position entry, so paths start at the page itself. For
                // example, Position [0,2,1] goes to line.Children[1].Children[2], then to that
                // slot's Children[1].Children[1].
                var parent = line;
                foreach (var node in _visualisationNodes[index].GetNestedElements())
                {
                    Control container = parent;
                    foreach (var childIndex in node.Position.Skip(1).ToList())
                    {
                        // Missing siblings are padded up to the index needed, so positions may
                        // arrive in any order. For example, childIndex = 3 with 1 existing child adds
                        // 3 panels, making indices 0 to 3.
                        if (container.Children[1].Children.Count <= childIndex)
                        {
                            foreach (var a1 in new List<int>(Enumerable.Range(0, (1 + childIndex) -
                                                                                 container.Children[1].Children.Count)))
                            {
                                // Each padded slot repeats the two-child shape, so deeper paths
                                // can go through it.
                                container.Children[1].Children.Add(new Panel()
                                {
                                    Dock = DockStyle.Top,
                                    Margin = Padding = padding,
                                    Children =
                                    {
                                        new FlowLayoutPanel
                                        {
                                            Text = (childIndex).ToString(),
                                            Size = new Size(0, 0),
                                            Margin = Padding = padding,
                                            FlowDirection = FlowDirection.LeftRight,
                                            Dock = DockStyle.Fill,
                                        },
                                        new FlowLayoutPanel
                                        {
                                            FlowDirection = FlowDirection.TopBottomLeftRight,
                                            WidthTransform = DimensionTransform.Width,
                                            Dock = DockStyle.Fill,
                                            Margin = Padding = padding,
                                        },
                                    }
                                });
                            }
                        }

                        container = container.Children[1].Children[childIndex];
                    }
                }

                // The second pass indexes slots directly, relying on the first pass over the same
                // elements having created every slot on these paths.
                foreach (var node in _visualisationNodes[index].GetNestedElements())
                {
                    Control container = parent;
                    foreach (var childIndex in node.Position.Skip(1).ToList())
                        container = container.Children[1].Children[childIndex];
                    // The button goes into the slot's first child, not into its child list.
                    container = container.Children[0];
                    Control button;
                    // An element with an ItemKey gets a model of its blueprint. Otherwise a label
                    // stands in, with Text set from the same null-conditional expression.
                    if (node.Element?.ItemKey != null)
                    {
                        button = new ModelBox()
                        {
                            Appearance = Gui1.Appearances.SmallHealthBar,
                            Model = Items.BlueprintByKey(node.Element.ItemKey).CreateModel(),
                            Anchor = AnchorStyle.Left | AnchorStyle.Right | AnchorStyle.Top | AnchorStyle.Bottom,
                            BackColor = node.Active ? activeColor : inActiveColor,
                            Text = node.Element?.ItemKey,
                            Tag = node,
                        };
                    }
                    else
                    {
                        button = new Label()
                        {
                            Text = node.Element?.ItemKey,
                            Size = new Size(30 * lineSize, 30 * lineSize),
                            Padding = new Padding(2f * lineSize),
                            Margin = new Padding(2f * lineSize),
                            Tag = node,
                            BackColor = node.Active ? activeColor : inActiveColor,
                        };
                    }

                    // CanEquip receives true for a root node or a node whose parent is active. A
                    // node under an inactive parent reports false.
                    button.Click += sender =>
                    {
                        this.OnClick();
                        Game.Message(node.Element?.ItemKey, uint.MaxValue);
                        ItemSelected?.Invoke(button);
                        CanEquip?.Invoke(node.Parent == null || node.Parent.Active);
                    };
                    button.MouseEnter += s =>
                    {
                        button.BackColor = highlightColor;
                        ItemHovered?.Invoke(button);
                    };
                    button.MouseLeave += s =>
                    {
                        button.BackColor = ((EpicItemTreeDesignNodeDto) button.Tag).Active ? activeColor : inActiveColor;
                        ItemUnHovered?.Invoke(button);
                    };
                    // These sizes are set after construction, so model boxes and labels both end
                    // up 90 square with 6 padding and margin. The slot is sized to 45 square.
                    button.Size = new Size(30 * lineSize, 30 * lineSize);
                    button.Padding = new Padding(2f * lineSize);
                    button.Margin = new Padding(2f * lineSize);
                    container.Size = new Size(15 * lineSize, 15 * lineSize);
                    container.Children.Add(button);
                    container.AutoSize(false);
                }
                
                // Every page starts hidden and is shown by its widget's click or hover.
                linesPanel.Children.Add(line);
                lines[index] = line;
                Control widget;
                line.Visible = false;
                // A for-loop variable is one variable shared by all iterations, so each handler
                // needs this per-iteration copy to keep its own page index.
                var pageIndex = index;
                // An OnlyOneChild node shows a model of its last child on the fixed page instead
                // of getting a tab button. Hovering that model previews the node's page.
                if (onlyOneChild)
                {
                    var lastChild = _visualisationNodes[index].Children.Last();
                    widget = new ModelBox()
                    {
                        Appearance = Gui1.Appearances.SmallHealthBar,
                        Model = Items.BlueprintByKey(lastChild.Element.ItemKey).CreateModel(),
                        Anchor = AnchorStyle.Left | AnchorStyle.Right | AnchorStyle.Top | AnchorStyle.Bottom,
                        BackColor = lastChild.Active ? activeColor : inActiveColor,
                        Size = new Size(30 * lineSize, 30 * lineSize),
                        Padding = new Padding(2f * lineSize),
                        Margin = new Padding(2f * lineSize),
                        Tag = lastChild,
                    };
                    // A page shown only by hover is marked Enabled = false. This lets MouseLeave
                    // tell a preview apart from a page opened by a click.
                    widget.MouseEnter += s =>
                    {
                        widget.BackColor = highlightColor;
                        if (!lines[pageIndex].Visible)
                            lines[pageIndex].Enabled = false;
                        lines[pageIndex].Visible = true;
                        // AutoSize fits the content, then the width is forced back to scrollWidth,
                        // so only the height follows the content.
                        linesPanel.AutoSize(true);
                        linesPanel.Size = new Size(scrollWidth, linesPanel.Size.Height);
                    };
                    widget.MouseLeave += s =>
                    {
                        // Only preview pages are hidden again. After a click, Enabled is true and
                        // the page stays open.
                        if (!lines[pageIndex].Enabled)
                            lines[pageIndex].Visible = false;
                        widget.BackColor = ((EpicItemTreeDesignNodeDto) widget.Tag).Active ? activeColor : inActiveColor;
                        Recreate();
                    };
                    fixedLine.Children.Add(widget);
                    fixedLine.WidthTransform = DimensionTransform.Width;
                }
                else
                {
                    widget = new Button(TheEpicButton._appearance)
                    {
                        Text = options[index],
                        Selected = false,
                        Size = new Size(100, 35),
                        Margin = new Padding(5, 5, 5, 5),
                    };
                    tabStrip.Children.Add(widget);
                }
                

                // Every non-null page is hidden, then this page is shown. Setting Enabled to true
                // also stops a later hover leave from hiding it.
                widget.Click += sender =>
                {
                    foreach (var page in lines.Where(p => p != null))
                        page.Visible = false;
                    lines[pageIndex].Visible = true;
                    lines[pageIndex].Enabled = true;
                    linesPanel.AutoSize(true);
                    linesPanel.Size = new Size(scrollWidth, linesPanel.Size.Height);
                    Recreate();
                };
            }

            {
                // The Weapons tab shows the fixed page from the last lines slot. It starts
                // Selected because the fixed page is the only page never hidden at build time.
                var weaponItem = new Button(TheEpicButton._appearance)
                {
                    Text = "Weapons",
                    Selected = true,
                    Size = new Size(100, 35),
                    Margin = new Padding(5, 5, 5, 5),
                };
                weaponItem.Click += sender =>
                {
                    foreach (var page in lines.Where(p => p != null))
                        page.Visible = false;
                    lines[_visualisationNodes.Length].Visible = true;
                    linesPanel.AutoSize(true);
                    linesPanel.Size = new Size(scrollWidth, linesPanel.Size.Height);
                    Recreate();
                };
                // fixedLine sits directly in the tree, not in linesPanel, yet other tabs still
                // hide it through this slot.
                lines[_visualisationNodes.Length] = fixedLine;
                tabStrip.Children.Add(weaponItem);
            }

            tabStrip.WidthTransform = DimensionTransform.Width;
            
            linesPanel.AutoSize(true);
            linesPanel.Size = new Size(scrollWidth, linesPanel.Size.Height);
            tree.Children.Add(linesPanel);
            tree.AutoScroll = true;
            root.Children.Add(tabStrip);
            root.Children.Add(tree);

            return root;
        }

        /// <summary>
        /// Only the constructor builds the content, so the panel stays empty after this.
        /// </summary>
        public void Destroy()
        {
            Children.Clear();
        }
    }
}
