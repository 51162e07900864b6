/*
 * Builds a set of GUI test screens, each of which first clears the shared _gui root and resets
 * _showingSelection so that only its own controls are shown. The screens exercise enable and
 * visible flags passed down through nested panels, two labels bound to one data source,
 * auto-scrolling panels, an epic battle details panel filled with sample data, and a vertical flow
 * layout inside a bordered panel. Two more build a scroll view directly from low-level widgets
 * with separate slider widgets, and dock a bordered child inside a padded parent. Button and
 * checkbox handlers are lambdas that capture the local controls or data they change.
 */
using BelroTo.Common.EpicBattle;
using static BelroTo.Mod.Systems.Barracks.EpicBattlesScreen;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;

namespace BelroTo.Mod.Gui1
{
    partial class GuiControlsTest
    {
        private void ShowParentChildEnableVisible()
        {
            _gui.Children.Clear();
            _showingSelection = false;

            int count = 5;
            // All panels are created before the layout loop, so that iteration i can wire its
            // checkboxes to panels[i + 1] before that panel has been configured.
            List<Panel> panels = new List<Panel>();
            for (int i = 0; i < count; i++)
                panels.Add(new Panel());

            for (int i = 0; i < count; i++)
            {
                Panel panel = panels[i];
                panel.BackColor = (i % 2 == 0 ? Color.White : Color.Gray);
                if (i > 0)
                {
                    // Each level is 50 narrower and 100 shorter than its parent. With UI.Size.Y of
                    // 1080, widths run 500, 450, 400, 350, 300 and heights run 980, 880, 780, 680,
                    // 580.
                    panel.Size = new Size(500 - i * 50, panels[i - 1].Size.Height - 100);
                    panel.Position = new Point(25, 25);
                    panels[i - 1].Children.Add(panel);
                }
                else
                {
                    panel.Size = new Size(500, UI.Size.Y - 100);
                    panel.Position = new Point(50, 50);
                    _gui.Add(panel);
                }
                // The last panel has no child, so it gets no checkboxes.
                if (i < count - 1)
                {
                    // The for loop has a single variable i, so a lambda that captured i would see
                    // its final value. Copying the child into a per-iteration local binds each
                    // handler to its own panel.
                    Panel childPanel = panels[i + 1];
                    // The Y of panel height minus 50 puts the boxes below the nested child, which
                    // spans from 25 to height minus 75. For example, a 980-high panel has its
                    // child end at 905 and its boxes start at 930.
                    CheckBox check = new CheckBox()
                    {
                        Text = "Child enabled",
                        BackColor = Color.Transparent,
                        Checked = true,
                        Size = new Size(150, 25),
                        Position = new Point(25, panel.Size.Height - 50)
                    };
                    check.CheckedChanged += (Control sender) =>
                    {
                        // The handler flips the current flag instead of reading check.Checked, so
                        // each change of the box toggles Enabled exactly once.
                        childPanel.Enabled = !childPanel.Enabled;
                    };
                    panel.Children.Add(check);

                    // It is placed at X 200, just right of the first box, which spans 25 to 175.
                    check = new CheckBox()
                    {
                        Text = "Child visible",
                        BackColor = Color.Transparent,
                        Checked = true,
                        Size = new Size(150, 25),
                        Position = new Point(200, panel.Size.Height - 50)
                    };
                    check.CheckedChanged += (Control sender) =>
                    {
                        childPanel.Visible = !childPanel.Visible;
                    };
                    panel.Children.Add(check);
                }
            }
        }

        private void ShowBinding()
        {
            _gui.Children.Clear();
            _showingSelection = false;

            // A single DataSource is shared by both labels, so one change to it reaches both of
            // them.
            DataSource data = new DataSource();

            Label label = new Label()
            {
                Text = "Label1",
                Size = new Size(200, 200),
                Position = new Point(25, UI.Size.Y - 225),
            };
            // StringValue drives the label text and BoolValue drives its visibility. The same two
            // bindings are repeated on the second label.
            label.DataBinding.Add(data, (DataSource e) => e.StringValue, (Label e) => e.Text);
            label.DataBinding.Add(data, (DataSource e) => e.BoolValue, (Label e) => e.Visible);
            _gui.Add(label);

            label = new Label()
            {
                Text = "Label2",
                Size = new Size(200, 200),
                Position = new Point(25, UI.Size.Y - 450),
            };
            label.DataBinding.Add(data, (DataSource e) => e.StringValue, (Label e) => e.Text);
            label.DataBinding.Add(data, (DataSource e) => e.BoolValue, (Label e) => e.Visible);
            _gui.Add(label);

            Button button = new Button()
            {
                Text = "Update data source string value",
                Size = new Size(150, 50),
                Position = new Point(25, UI.Size.Y - 550),
            };
            button.Click += (Control sender) =>
            {
                // Engine.Time gives a new string on each click, which makes the propagation
                // visible.
                data.StringValue = Engine.Time.ToString();
            };
            _gui.Add(button);

            button = new Button()
            {
                Text = "Update data source bool flag",
                Size = new Size(150, 50),
                Position = new Point(200, UI.Size.Y - 550),
            };
            button.Click += (Control sender) =>
            {
                // Toggling the flag hides or shows both bound labels together.
                data.BoolValue = !data.BoolValue;
            };
            _gui.Add(button);
        }

        private void ShowScrolling()
        {
            _gui.Children.Clear();
            _showingSelection = false;

            ScrollableControl panel = SetupResizablePanel();
            panel.AutoScroll = true;

            // Each call adds a 250 by 5 strip at Y = 300 - y. For example, the input 100 gives Y
            // 200.
            Action<float, Color> infill = (float y, Color color) =>
            {
                Label childPanel = new Label()
                {
                    Size = new Size(300 - 50, 5),
                    Position = new Point(25, 300 - y)
                };
                childPanel.BackColor = color;
                panel.Children.Add(childPanel);
            };

            // The first four calls place strips at Y 300, 200, 100 and 0.
            infill(0, Color.Red);
            infill(100, Color.Blue);
            infill(200, Color.Green);
            infill(300, Color.Black);

            // An input of 400 gives Y -100, which lies outside the 0 to 300 range of the other
            // strips and gives AutoScroll content beyond the panel's origin.
            infill(400, Color.Purple);
        }

        private void ShowEpicBattleDetail()
        {
            _gui.Children.Clear();
            _showingSelection = false;
            // The sample data starts the battle 5 minutes 30 seconds after the current UTC time,
            // because the TimeSpan arguments are days, hours, minutes and seconds. Its status is
            // Scheduled.
            EpicBattleDetailsPanel panel = new EpicBattleDetailsPanel(new EpicBattleShortInformationDto()
            {
                Attacker = 1,
                Defender = 2,
                AttackerPlayersCount = 35,
                AttackersName = "Attacker name",
                AttackersTroopsCount = 1500,
                DefenderPlayersCount = 32,
                DefendersName = "Defenders name",
                DefendersTroopsCount = 1250,
                PlayersCompaniesInBattle = false,
                StartingTime = DateTime.UtcNow + new TimeSpan(0, 0, 5, 30),
                Status = EpicBattleShortInformationDto.EpicBattleStatus.Scheduled,
            });
            _gui.Children.Add(panel, Alignment.Center);
        }

        private void ShowScrollingEpicBattles()
        {
            _gui.Children.Clear();
            _showingSelection = false;

            Panel area = new Panel()
            {
                ControlStyle = Appearances.WindowThinBorderWithBar,
                Size = new Size(500, 350),
                Anchor = AnchorStyle.None
            };
            // The list is 100 high but holds three 120-high panels, 360 in total, so its content
            // is taller than its own height. AutoScroll is set just below.
            FlowLayoutPanel panel = new FlowLayoutPanel()
            {
                FlowDirection = FlowDirection.Vertical,
                WidthTransform = DimensionTransform.Fill,
                Size = new Size(400, 100),
                Dock = DockStyle.Top,
                Margin = new Padding(30)
            };
            panel.AutoScroll = true;
            area.Children.Add(panel);

            panel.Children.Add(new Panel()
            {
                ControlStyle = Appearances.WindowThinBorderWithBar,
                Size = new Size(300, 120)
            });

            panel.Children.Add(new Panel()
            {
                ControlStyle = Appearances.WindowThinBorderWithBar,
                Size = new Size(300, 120)
            });

            panel.Children.Add(new Panel()
            {
                ControlStyle = Appearances.WindowThinBorderWithBar,
                Size = new Size(300, 120)
            });

            _gui.Children.Add(area);
        }

        private void ShowScrollingIssue()
        {
            _gui.Children.Clear();
            _showingSelection = false;
            // After clearing, the screen builds raw widgets directly on _gui.Window rather than on
            // controls.
            _gui.Destroy();

            ContainerWidget window = new ContainerWidget();
            window.Size = new Vector2(200, 200);
            window.Position = new Vector2(100, 100);
            window.BackgroundTint = Color.White.Value;
            window.SetBackgroundMaterial(Assets.Get<Material>("core/default"));
            window.Framing = false;
            window.ZOrder = 0;

            _gui.Window.AddWidget(window);

            // The viewport is 200 by 200 over a 400 by 450 scroll area, so content can move both
            // ways.
            ScrollableWidget scroll = new ScrollableWidget();
            scroll.Size = new Vector2(200, 200);
            scroll.ScrollAreaSize = new Vector2(400, 450);
            scroll.Position = new Vector2(0, 0);
            scroll.BackgroundTint = Color.Red.Value;
            scroll.SetBackgroundMaterial(Assets.Get<Material>("core/default"));
            scroll.Framing = false;
            scroll.ZOrder = 10;
            window.AddWidget(scroll);

            // Four 160 by 10 strips mark the corners of the content. The X value 220 is beyond the
            // 200-wide viewport, the Y value 370 is beyond its height, and the Y value -20 sits
            // above the area's start.
            ContainerWidget cont = new ContainerWidget();
            cont.Size = new Vector2(160, 10);
            cont.Position = new Vector2(20, -20);
            cont.BackgroundTint = Color.Green.Value;
            cont.SetBackgroundMaterial(Assets.Get<Material>("core/default"));
            scroll.AddWidget(cont);

            cont = new ContainerWidget();
            cont.Size = new Vector2(160, 10);
            cont.Position = new Vector2(20, 370);
            cont.BackgroundTint = Color.Green.Value;
            cont.SetBackgroundMaterial(Assets.Get<Material>("core/default"));
            scroll.AddWidget(cont);

            cont = new ContainerWidget();
            cont.Size = new Vector2(160, 10);
            cont.Position = new Vector2(220, 20);
            cont.BackgroundTint = Color.Green.Value;
            cont.SetBackgroundMaterial(Assets.Get<Material>("core/default"));
            scroll.AddWidget(cont);

            cont = new ContainerWidget();
            cont.Size = new Vector2(160, 10);
            cont.Position = new Vector2(220, 370);
            cont.BackgroundTint = Color.Green.Value;
            cont.SetBackgroundMaterial(Assets.Get<Material>("core/default"));
            scroll.AddWidget(cont);

            // The sliders are added to the window, not to the scroll widget, so they are not part
            // of the scrolled content. They are tied to the scroll widget only through its
            // VerticalScrollbar and HorizontalScrollbar properties.
            SliderWidget vsb = new SliderWidget();
            vsb.Size = new Vector2(10, 200);
            // At X 190 with width 10, the vertical slider covers the right edge of the 200-wide
            // window. Its ZOrder of 15 is above the scroll widget's 10.
            vsb.Position = new Vector2(190, 0);
            vsb.Direction = SliderDirection.Vertical;
            vsb.BackgroundTint = Color.Blue.Value;
            vsb.SetBackgroundMaterial(Assets.Get<Material>("core/default"));
            vsb.HandleTint = Color.Yellow.Value;
            vsb.SetHandleMaterial(Assets.Get<Material>("core/default"));
            vsb.ZOrder = 15;
            scroll.VerticalScrollbar = vsb;
            window.AddWidget(vsb);

            SliderWidget hws = new SliderWidget();
            hws.Size = new Vector2(200, 10);
            hws.Position = new Vector2(0, 0);
            hws.Direction = SliderDirection.Horizontal;
            hws.BackgroundTint = Color.Blue.Value;
            hws.SetBackgroundMaterial(Assets.Get<Material>("core/default"));
            hws.HandleTint = Color.Yellow.Value;
            hws.SetHandleMaterial(Assets.Get<Material>("core/default"));
            // The horizontal slider's ZOrder of 5 is below the scroll widget's 10, while both sit
            // at position 0, 0.
            hws.ZOrder = 5;
            scroll.HorizontalScrollbar = hws;
            window.AddWidget(hws);

            // The handler reports both scrolling values on every frame of the window, so they can
            // be followed while dragging the sliders.
            window.Frame += (float time) =>
            {
                Game.Message(string.Format("scroll.HorizontalScrolling: {0}, VerticalScrolling: {1}", scroll.HorizontalScrolling, scroll.VerticalScrolling), uint.MaxValue);
            };
        }

        private void ShowNestedMarginPadding()
        {
            _gui.Children.Clear();
            _showingSelection = false;

            Panel parent = new Panel();
            parent.ControlStyle = new Style()
            {
                Skin = Skin.CreateSimpleBorder(2.0f, Color.White, Color.Transparent),
            };
            parent.Position = new Point(50, 50);
            parent.Size = new Size(600, 400);
            // The padding is 10 on every side and the parent is 600 by 400, so it shows how Fill
            // docking treats the parent's padding.
            parent.Padding = new Padding(10.0f);

            _gui.Add(parent);

            Label child1 = new Label();
            // The black border marks the child's bounds against the parent's white border.
            child1.ControlStyle = new Style()
            {
                Skin = Skin.CreateSimpleBorder(2.0f, Color.Black, Color.Transparent),
            };
            child1.Dock = DockStyle.Fill;

            parent.Children.Add(child1);
        }
    }
}
