/*
 * Builds GUI test screens that share the `_gui` container and the `_showingSelection` flag: every
 * method here clears `_gui`'s children and sets the flag to false before adding its own controls,
 * so only one screen is on display at a time. ShowCheckRadioBox shows check boxes and radio boxes
 * whose groups can be changed at run time. ShowComboBox shows two combo boxes whose read-only
 * state is toggled together. ShowTopMenuBar fills a TopMenuBar with actions. ShowFlowChart wires
 * radio boxes to a FlowChart's draw and selection modes, supplies custom item controls and loads a
 * small node graph.
 */
using BelroTo.Mod.Gui1.Controls.Navigation;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Gui1
{
    partial class GuiControlsTest
    {
        void ShowCheckRadioBox()
        {
            _gui.Children.Clear();
            _showingSelection = false;

            var checkBox1 = new CheckBox(DefaultAppearances.CheckBox);
            checkBox1.Text = "CheckBox 1";
            checkBox1.Size = new Size(100, 25);
            _gui.Add(checkBox1, Alignment.TopLeft, new Padding(50, 50, 0, 0));
            
            var checkBox2 = new CheckBox(DefaultAppearances.CheckBox);
            checkBox2.Text = "CheckBox 2";
            checkBox2.Size = new Size(100, 25);
            // The top padding of 75 is the first box's 50 plus its height of 25, so the second box
            // sits directly below the first.
            _gui.Add(checkBox2, Alignment.TopLeft, new Padding(50, 75, 0, 0));
            
            var group1Box = new FlowLayoutPanel();
            group1Box.Size = new Size(100, 100);
            group1Box.BackColor = Color.White.Alpha(128);
            group1Box.FlowDirection = FlowDirection.LeftToRight;
            // The two panels are 100 wide at x 200 and x 350, which leaves a 50 pixel gap between
            // them.
            _gui.Add(group1Box, Alignment.TopLeft, new Padding(200, 50, 0, 0));
            
            var group2Box = new FlowLayoutPanel();
            group2Box.Size = new Size(100, 100);
            group2Box.BackColor = Color.Black.Alpha(128);
            group2Box.FlowDirection = FlowDirection.LeftToRight;
            _gui.Add(group2Box, Alignment.TopLeft, new Padding(350, 50, 0, 0));
            
            // The radio boxes are split so that each panel holds one box of group "1" and one of
            // group "2". Group membership therefore crosses the panel boundaries, and each radio
            // box is as wide as its 100 pixel panel.
            var radioBox1 = new RadioBox(DefaultAppearances.RadioBox);
            radioBox1.Text = "RadioBox 1.1";
            radioBox1.Size = new Size(100, 25);
            radioBox1.Group = "1";
            group1Box.Children.Add(radioBox1);
            
            var radioBox2 = new RadioBox(DefaultAppearances.RadioBox);
            radioBox2.Text = "RadioBox 1.2";
            radioBox2.Size = new Size(100, 25);
            radioBox2.Group = "1";
            group2Box.Children.Add(radioBox2);
            
            var radioBox3 = new RadioBox(DefaultAppearances.RadioBox);
            radioBox3.Text = "RadioBox 2.1";
            radioBox3.Size = new Size(100, 25);
            radioBox3.Group = "2";
            group1Box.Children.Add(radioBox3);
            
            var radioBox4 = new RadioBox(DefaultAppearances.RadioBox);
            radioBox4.Text = "RadioBox 2.2";
            radioBox4.Size = new Size(100, 25);
            radioBox4.Group = "2";
            group2Box.Children.Add(radioBox4);
            
            var button1 = new Button(DefaultAppearances.Button);
            button1.Size = new Size(150, 50);
            button1.Text = "Move group 2 to 1";
            button1.Position = new Point(50, 50);
            // After a click, all four radio boxes carry group "1". Clicking again only reassigns
            // the same value.
            button1.Click += delegate(Control sender)
            {
                radioBox3.Group = "1";
                radioBox4.Group = "1";
            };
            _gui.Add(button1);
        }

        void ShowComboBox()
        {
            _gui.Children.Clear();
            _showingSelection = false;

            var panel1 = new Panel();
            panel1.Size = new Size(300, 300);
            panel1.Position = new Point(50, 50);
            panel1.BackColor = Color.White.Alpha(128);
            _gui.Add(panel1);

            var combo1 = new ComboBox(DefaultAppearances.ComboBox);
            combo1.Items = new System.Collections.Generic.List<string>
            {
                "item1",
                "item2",
                "item3",
                "item4",
                "item5",
                "item6",
                "item7",
                "item8",
                "item9",
                "item10",
            };
            combo1.Size = new Size(150, 30);
            // The two combo boxes are placed in opposite corners of the 300x300 panel, each 10
            // pixels in from the edges.
            panel1.Children.Add(combo1, Alignment.TopLeft, new Padding(10, 10, 0, 0));

            var combo2 = new ComboBox(DefaultAppearances.ComboBox);
            combo2.Items = new System.Collections.Generic.List<string>
            {
                "item1",
                "item2",
                "item3",
                "item4",
                "item5",
                "item6",
                "item7",
                "item8",
                "item9",
                "item10",
            };
            combo2.Size = new Size(150, 30);
            panel1.Children.Add(combo2, Alignment.BottomRight, new Padding(0, 0, 10, 10));

            var checkBox1 = new CheckBox(DefaultAppearances.CheckBox);
            checkBox1.Text = "Read Only";
            checkBox1.Size = new Size(100, 25);
            // The panel spans x 50 to 350, so x 400 puts this check box just to the right of it.
            checkBox1.Position = new Point(400, 50);
            // Each click flips both combo boxes rather than copying the check box's Checked value.
            // The two combos change in step, but their state matches the check box only if their
            // initial ReadOnly values already do.
            checkBox1.Click += delegate (Control sender)
            {
                combo1.ReadOnly = !combo1.ReadOnly;
                combo2.ReadOnly = !combo2.ReadOnly;
            };
            _gui.Add(checkBox1);
        }

        void ShowLegendPanel()
        {
            _gui.Children.Clear();
            _showingSelection = false;
        }

        void ShowTopMenuBar()
        {
            _gui.Children.Clear();
            _showingSelection = false;

            // Actions are added in the order shown, three primary and then three secondary, and
            // the bar is added to `_gui` only after it is filled.
            var topMenuBar=new TopMenuBar(true);

            topMenuBar.AddPrimaryAction("GO TO BARRACKS", null, true);
            topMenuBar.AddPrimaryAction("SPECTATE");
            topMenuBar.AddPrimaryAction("RESUME");
            topMenuBar.AddSecondaryAction("QUIT");
            topMenuBar.AddSecondaryAction("OPTIONS");
            topMenuBar.AddSecondaryAction("HOW TO PLAY");

            _gui.Add(topMenuBar);
        }

        void ShowBarracksEquipmentPanel()
        {
            _gui.Children.Clear();
            _showingSelection = false;


        }

        void ShowFlowChart()
        {
            _gui.Children.Clear();
            _showingSelection = false;

            var flowchart = new FlowChart(DefaultAppearances.FlowChart);
            SetupResizablePanel(flowchart);

            // These radio boxes use the constructor without an appearance argument, unlike the
            // other screens.
            var drawModeNormal = new RadioBox();
            var drawModeCustom = new RadioBox();
            var selectionModeNone = new RadioBox();
            var selectionModeOne = new RadioBox();
            var selectionModeMultiSimple = new RadioBox();

            drawModeNormal.Text = "DrawMode Normal";
            drawModeNormal.Group = "DrawMode";
            drawModeNormal.Checked = true;
            // Positions are offsets from the bottom of the UI, 25 pixels per box. For example,
            // with UI.Size.Y of 720, DrawMode Custom sits at 520 and Normal at 545. The SelMode
            // boxes run from MultiSimple at 595 down to None at 645, a 25 pixel gap below the
            // DrawMode pair.
            drawModeNormal.Position = new Point(50, UI.Size.Y - 175);
            drawModeNormal.Size = new Size(150, 25);
            // Checked is set before this handler is attached, so the initial value never reaches
            // the flow chart through it. The guard applies a mode only for the box that became
            // checked, not for one that was unchecked. The cast relies on RadioBox being a
            // CheckBox, since the sender is the radio box itself.
            drawModeNormal.CheckedChanged += delegate (Control sender)
            {
                if (((CheckBox)sender).Checked)
                {
                    flowchart.DrawMode = DrawMode.Normal;
                }
            };
            _gui.Add(drawModeNormal);

            drawModeCustom.Text = "DrawMode Custom";
            drawModeCustom.Group = "DrawMode";
            drawModeCustom.Checked = false;
            drawModeCustom.Position = new Point(50, UI.Size.Y - 200);
            drawModeCustom.Size = new Size(150, 25);
            drawModeCustom.CheckedChanged += delegate (Control sender)
            {
                if (((CheckBox)sender).Checked)
                {
                    flowchart.DrawMode = DrawMode.Custom;
                }
            };
            _gui.Add(drawModeCustom);

            selectionModeNone.Text = "SelMode None";
            selectionModeNone.Group = "SelMode";
            selectionModeNone.Checked = false;
            selectionModeNone.Position = new Point(50, UI.Size.Y - 75);
            selectionModeNone.Size = new Size(150, 25);
            // The handlers are identical apart from the mode, and only Normal and One start
            // checked.
            selectionModeNone.CheckedChanged += delegate (Control sender)
            {
                if (((CheckBox)sender).Checked)
                {
                    flowchart.SelectionMode = SelectionMode.None;
                }
            };
            _gui.Add(selectionModeNone);

            selectionModeOne.Text = "SelMode One";
            selectionModeOne.Group = "SelMode";
            selectionModeOne.Checked = true;
            selectionModeOne.Position = new Point(50, UI.Size.Y - 100);
            selectionModeOne.Size = new Size(150, 25);
            selectionModeOne.CheckedChanged += delegate (Control sender)
            {
                if (((CheckBox)sender).Checked)
                {
                    flowchart.SelectionMode = SelectionMode.One;
                }
            };
            _gui.Add(selectionModeOne);

            selectionModeMultiSimple.Text = "SelMode MultiSimple";
            selectionModeMultiSimple.Group = "SelMode";
            selectionModeMultiSimple.Checked = false;
            selectionModeMultiSimple.Position = new Point(50, UI.Size.Y - 125);
            selectionModeMultiSimple.Size = new Size(150, 25);
            selectionModeMultiSimple.CheckedChanged += delegate (Control sender)
            {
                if (((CheckBox)sender).Checked)
                {
                    flowchart.SelectionMode = SelectionMode.MultiSimple;
                }
            };
            _gui.Add(selectionModeMultiSimple);

            // One Appearance instance is shared by every item container built below. It defines
            // three states: transparent at rest, a translucent red when selected and solid red
            // with white text under the mouse.
            var customItemAppearance = new Appearance();
            customItemAppearance.Control = new StyleCollection();
            customItemAppearance.Control[StyleState.Normal] = new Style { BackColor = Color.Transparent, ForeColor = Color.Black };
            customItemAppearance.Control[StyleState.Selected] = new Style { BackColor = new Color(NamedColor.Red, 64), ForeColor = Color.Black };
            customItemAppearance.Control[StyleState.MouseOver] = new Style { BackColor = Color.Red, ForeColor = Color.White };

            // The handler builds a fresh control tree for each item and hands it back through
            // args.Control.
            flowchart.DrawItem += delegate (Control sender, DrawItemEventArgs args)
            {
                var container = new Panel(customItemAppearance);
                container.Size = new Size(50, 50);
                // Clicking the panel toggles its own Selected state, which switches it between the
                // Normal and Selected styles of the shared appearance.
                container.Click += delegate (Control panelSender)
                {
                    panelSender.Selected = !panelSender.Selected;
                };

                var label = new Label();
                label.Size = new Size(50, 25);
                // The label fills the lower half of the 50x50 container and the button fills the
                // upper half.
                label.Position = new Point(0, 25);
                label.Text = args.Item.ToString();
                label.TextAlign = Alignment.Center;
                label.TextSizing = TextSizing.Fixed;
                // Clicking the label toggles its parent container rather than the label, so clicks
                // on either the label or the panel background select the item.
                label.Click += delegate (Control labelSender)
                {
                    labelSender.Parent.Selected = !labelSender.Parent.Selected;
                };

                // The button gets no click handler, so pressing it does not change the item's
                // selection.
                var button = new Button(DefaultAppearances.Button);
                button.Size = new Size(50, 25);
                button.Position = new Point(0, 0);
                button.Anchor = AnchorStyle.TopLeft;
                button.Text = "#1";

                container.Children.Add(
                    label,
                    button
                );

                args.Control = container;
            };

            var A = new GraphNode("A");
            var B = new GraphNode("B");
            var C = new GraphNode("C");
            var D = new GraphNode("D");
            var E = new GraphNode("E");
            var F = new GraphNode("F");
            var G = new GraphNode("G");
            var H = new GraphNode("H");
            var I = new GraphNode("I");
            var J = new GraphNode("J");
            var K = new GraphNode("K");

            var nodes = new GraphNodeCollection();

            // A and B are the only roots in the collection and get no parents. Every child link
            // below is matched by an explicit parent link on the child, so the code keeps both
            // directions consistent by hand.
            nodes.Add(A, B);
            // The graph has no cycles. The longest chains have four links each, such as B, D, H,
            // J, K and A, C, G, J, K.
            A.Children.Add(I, F, C);
            B.Children.Add(D, E);
            C.Children.Add(G);
            C.Parents.Add(A);
            D.Children.Add(H);
            D.Parents.Add(B);
            E.Children.Add(J);
            E.Parents.Add(B);
            F.Children.Add(K);
            F.Parents.Add(A);
            G.Children.Add(J);
            G.Parents.Add(C);
            H.Children.Add(J);
            H.Parents.Add(D);
            I.Children.Add(K);
            I.Parents.Add(A);
            J.Children.Add(K);
            // J merges three branches, from G, H and E, and K merges I, F and J. K is the only
            // node with no children.
            J.Parents.Add(G, H, E);
            K.Parents.Add(I, F, J);

            // Nodes are assigned last, once the mode handlers and the DrawItem handler are already
            // attached.
            flowchart.Nodes = nodes;
        }
    }
}
