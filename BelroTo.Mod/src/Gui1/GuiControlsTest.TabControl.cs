/*
 * Builds an interactive test screen for the tab control. It clears the GUI, defines four skinned
 * appearances (one per tab edge) and creates a tab control with five coloured pages. Radio boxes
 * switch the tab alignment and appearance together, and check boxes toggle visibility,
 * HideSingleTab and ShowDisabledTab. A row of buttons for each page toggles that page's
 * visibility, enabled state, text, membership and selection, and a further row sets ActiveTabIndex
 * directly. Every handler closes over the same local `tab`, pages and appearances, and each
 * ActiveTabChanged event adds a timestamped line to the top of an event list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Point = BelroTo.Sdk.Gui.Point;
using Size = BelroTo.Sdk.Gui.Size;

namespace BelroTo.Mod.Gui1
{
   internal partial class GuiControlsTest
   {
      /// <summary>
      /// Rebuilds the whole screen on every call, so no control or handler from an earlier call is
      /// reused. All state lives in locals captured by lambdas, apart from `_gui` and
      /// `_showingSelection`.
      /// </summary>
      private void ShowTabControl()
      {
         // Clears first so controls from whatever screen was shown before do not stay on top of or
         // beside this one.
         _gui.Children.Clear();

         // Resets the class-level `_showingSelection` flag while this screen is active.
         _showingSelection = false;

         // Appearance for tabs on the top edge. The page container uses a 40x40 sliced paper skin.
         // Each item is 49 high and has a zero width in its Size. It uses 35-wide horizontal
         // slices and a 17 value in the last Padding slot, and its Margin mixes positive and
         // negative values. Selected changes only ForeColor (gray to red) and the skin folder.
         var appearanceTop = new Appearance
                             {
                                Container = new StyleCollection
                                            {
                                               Default = new Style
                                                         {
                                                            Skin = Skin.CreateSlicedSimple(40f, 40f, "/mod/ui/windows/paperstack/", true)
                                                         }
                                            },
                                Item = new StyleCollection
                                       {
                                          Default = new Style
                                                    {
                                                       Size = new Size(0f, 49f), Font = Appearances.CambriaFontType.Bold(20f),
                                                       ForeColor = Colors.Gray, Padding = new Padding(0f, 0f, 0f, 17f),
                                                       Margin = new Padding(40f, 0f, -30f, -33f),
                                                       Skin = Skin.CreateHorizontallySlicedSimple(35f, 49f,
                                                          "/mod/ui/tabs/paperstack/top/inactive/", true)
                                                    },
                                          Selected = new Style
                                                     {
                                                        ForeColor = Colors.Red,
                                                        Skin = Skin.CreateHorizontallySlicedSimple(35f, 49f,
                                                           "/mod/ui/tabs/paperstack/top/active/", true)
                                                     }
                                       }
                             };

         // Same as the top appearance except for two things. The item Padding value is 12 in the
         // second slot instead of 17 in the last, and the skins come from the bottom folders.
         var appearanceBottom = new Appearance
                                {
                                   Container = new StyleCollection
                                               {
                                                  Default = new Style
                                                            {
                                                               Skin = Skin.CreateSlicedSimple(40f, 40f, "/mod/ui/windows/paperstack/", true)
                                                            }
                                               },
                                   Item = new StyleCollection
                                          {
                                             Default = new Style
                                                       {
                                                          Size = new Size(0f, 49f), Font = Appearances.CambriaFontType.Bold(20f),
                                                          ForeColor = Colors.Gray, Padding = new Padding(0f, 12f, 0f, 0f),
                                                          Margin = new Padding(40f, 0f, -30f, -33f),
                                                          Skin = Skin.CreateHorizontallySlicedSimple(35f, 49f,
                                                             "/mod/ui/tabs/paperstack/bottom/inactive/", true)
                                                       },
                                             Selected = new Style
                                                        {
                                                           ForeColor = Colors.Red,
                                                           Skin = Skin.CreateHorizontallySlicedSimple(35f, 49f,
                                                              "/mod/ui/tabs/paperstack/bottom/active/", true)
                                                        }
                                          }
                                };

         // Appearance for the left edge. Items have a fixed 100x68 size, 18-wide horizontal slices
         // from the narrow left skins, no Padding, and a Margin that differs from the top and
         // bottom ones.
         var appearanceLeft = new Appearance
                              {
                                 Container = new StyleCollection
                                             {
                                                Default = new Style
                                                          {
                                                             Skin = Skin.CreateSlicedSimple(40f, 40f, "/mod/ui/windows/paperstack/", true)
                                                          }
                                             },
                                 Item = new StyleCollection
                                        {
                                           Default = new Style
                                                     {
                                                        Size = new Size(100f, 68f), Font = Appearances.CambriaFontType.Bold(20f),
                                                        ForeColor = Colors.Gray, Margin = new Padding(-28f, 40f, 0f, -15f),
                                                        Skin = Skin.CreateHorizontallySlicedSimple(18f, 68f,
                                                           "/mod/ui/tabs/paperstack/left/narrow/inactive/", true)
                                                     },
                                           Selected = new Style
                                                      {
                                                         ForeColor = Colors.Red,
                                                         Skin = Skin.CreateHorizontallySlicedSimple(18f, 68f,
                                                            "/mod/ui/tabs/paperstack/left/narrow/active/", true)
                                                      }
                                        }
                              };

         // Identical to the left appearance except that items are 150 wide and use the right-edge
         // skins.
         var appearanceRight = new Appearance
                               {
                                  Container = new StyleCollection
                                              {
                                                 Default = new Style
                                                           {
                                                              Skin = Skin.CreateSlicedSimple(40f, 40f, "/mod/ui/windows/paperstack/", true)
                                                           }
                                              },
                                  Item = new StyleCollection
                                         {
                                            Default = new Style
                                                      {
                                                         Size = new Size(150f, 68f), Font = Appearances.CambriaFontType.Bold(20f),
                                                         ForeColor = Colors.Gray, Margin = new Padding(-28f, 40f, 0f, -15f),
                                                         Skin = Skin.CreateHorizontallySlicedSimple(18f, 68f,
                                                            "/mod/ui/tabs/paperstack/right/narrow/inactive/", true)
                                                      },
                                            Selected = new Style
                                                       {
                                                          ForeColor = Colors.Red,
                                                          Skin = Skin.CreateHorizontallySlicedSimple(18f, 68f,
                                                             "/mod/ui/tabs/paperstack/right/narrow/active/", true)
                                                       }
                                         }
                               };

         // Starts with the top appearance, which matches the radio box that is checked by default
         // below.
         var tab = new TabControl(appearanceTop);

         // All four radio boxes are created before the shared handler, although the handler reads
         // only its `sender` and never refers to them by name.
         var topRadioBox = new RadioBox();
         var bottomRadioBox = new RadioBox();
         var leftRadioBox = new RadioBox();
         var rightRadioBox = new RadioBox();

         // Shared CheckedChanged logic for the four alignment radio boxes. It acts only when the
         // sender is now checked, so a box that turns unchecked changes nothing. It sets
         // TabAlignment and then swaps in the appearance whose skins match that edge.
         Action<Control, TabAlignment> setTabAlignment = (control, tabAlignment) =>
                     {
                           if ((control as RadioBox).Checked)
                           {
                              // Alignment is assigned before the appearance. For a value that has
                              // no case below, only the alignment changes.
                              tab.TabAlignment = tabAlignment;

                              switch (tabAlignment)
                              {
                                 // Any TabAlignment value other than the four listed keeps the
                                 // current appearance.
                                 default:
                                    return;
                                 case TabAlignment.Top:
                                    tab.Appearance = appearanceTop;
                                    return;
                                 case TabAlignment.Bottom:
                                    tab.Appearance = appearanceBottom;
                                    return;
                                 case TabAlignment.Left:
                                    tab.Appearance = appearanceLeft;
                                    return;
                                 case TabAlignment.Right:
                                    tab.Appearance = appearanceRight;
                                    return;
                              }
                           }
                        };

         // The options are stacked upward from the bottom of the UI, each 25 below the previous
         // one's offset and 25 high, so rows touch. For example, with a UI height of 1000 the Top
         // box sits at 925, Bottom at 900, Left at 875 and Right at 850.
         topRadioBox.Text = "Top";
         // The same Group string on all four boxes puts them in one radio group.
         topRadioBox.Group = "TabAlignment";
         // Set before the CheckedChanged handler is attached, so setting it raises nothing here
         // and the tab keeps the top appearance it was constructed with.
         topRadioBox.Checked = true;
         topRadioBox.Position = new Point(50f, global::BelroTo.Sdk.Internals.UI.Size.Y - 75);
         topRadioBox.Size = new Size(150f, 25f);
         topRadioBox.CheckedChanged += sender =>
                                       {
                                          setTabAlignment.Invoke(sender, TabAlignment.Top);
                                       };
         _gui.Add(topRadioBox);

         bottomRadioBox.Text = "Bottom";
         bottomRadioBox.Group = "TabAlignment";
         // Bottom, Left and Right start unchecked. Their handlers are also attached only after the
         // initial value is set.
         bottomRadioBox.Checked = false;
         bottomRadioBox.Position = new Point(50f, global::BelroTo.Sdk.Internals.UI.Size.Y - 100);
         bottomRadioBox.Size = new Size(150f, 25f);
         bottomRadioBox.CheckedChanged += sender =>
                                          {
                                             setTabAlignment.Invoke(sender, TabAlignment.Bottom);
                                          };
         _gui.Add(bottomRadioBox);

         leftRadioBox.Text = "Left";
         leftRadioBox.Group = "TabAlignment";
         leftRadioBox.Checked = false;
         leftRadioBox.Position = new Point(50f, global::BelroTo.Sdk.Internals.UI.Size.Y - 125);
         leftRadioBox.Size = new Size(150f, 25f);
         leftRadioBox.CheckedChanged += sender =>
                                        {
                                           setTabAlignment.Invoke(sender, TabAlignment.Left);
                                        };

         _gui.Add(leftRadioBox);
         rightRadioBox.Text = "Right";
         rightRadioBox.Group = "TabAlignment";
         rightRadioBox.Checked = false;
         rightRadioBox.Position = new Point(50f, global::BelroTo.Sdk.Internals.UI.Size.Y - 150);
         rightRadioBox.Size = new Size(150f, 25f);
         rightRadioBox.CheckedChanged += sender =>
                                         {
                                            setTabAlignment.Invoke(sender, TabAlignment.Right);
                                         };
         _gui.Add(rightRadioBox);

         // Starts a second block 50 below the last radio box (offsets 200, 225, 250).
         var checkBoxVisible = new CheckBox(DefaultAppearances.CheckBox);
         checkBoxVisible.Text = "Hide TabControl";
         checkBoxVisible.Checked = false;
         checkBoxVisible.Position = new Point(50f, global::BelroTo.Sdk.Internals.UI.Size.Y - 200);
         checkBoxVisible.Size = new Size(150f, 25f);
         // Inverted mapping: a checked box means the tab control is hidden.
         checkBoxVisible.CheckedChanged += sender =>
                                           {
                                              tab.Visible = !(sender as CheckBox).Checked;
                                           };
         _gui.Add(checkBoxVisible);

         var checkBoxHideSingle = new CheckBox(DefaultAppearances.CheckBox);
         checkBoxHideSingle.Text = "HideSingleTab";
         checkBoxHideSingle.Checked = false;
         checkBoxHideSingle.Position = new Point(50f, global::BelroTo.Sdk.Internals.UI.Size.Y - 225);
         checkBoxHideSingle.Size = new Size(150f, 25f);
         // Direct mapping: the checked state becomes HideSingleTab.
         checkBoxHideSingle.CheckedChanged += sender =>
                                              {
                                                 tab.HideSingleTab = (sender as CheckBox).Checked;
                                              };
         _gui.Add(checkBoxHideSingle);

         var checkBoxShowDisabled = new CheckBox(DefaultAppearances.CheckBox);
         checkBoxShowDisabled.Text = "ShowDisabledTab";
         checkBoxShowDisabled.Checked = false;
         checkBoxShowDisabled.Position = new Point(50f, global::BelroTo.Sdk.Internals.UI.Size.Y - 250);
         checkBoxShowDisabled.Size = new Size(150f, 25f);
         // Direct mapping to ShowDisabledTab. It is paired with the per-page "E" buttons, which
         // disable pages.
         checkBoxShowDisabled.CheckedChanged += sender =>
                                                {
                                                   tab.ShowDisabledTab = (sender as CheckBox).Checked;
                                                };
         _gui.Add(checkBoxShowDisabled);

         // Each page's Text is what the event log and the per-page control rows read back as its
         // name. Pages 4 and 5 use one-character texts.
         var tabPage1 = new Panel { Text = "Page1 Red", BackColor = Color.Red };
         // The label fills its page through Dock.Fill, so its 100x20 Size is only its starting
         // size.
         tabPage1.Children.Add(new Label { Text = "This is tab page 1.", ForeColor = Color.White, Size = new Size(100f, 20f), Dock = DockStyle.Fill });

         var tabPage2 = new Panel { Text = "Page2 Green", BackColor = Color.Green };
         tabPage2.Children.Add(new Label { Text = "This is tab page 2.", ForeColor = Color.White, Size = new Size(100f, 20f), Dock = DockStyle.Fill });

         var tabPage3 = new Panel { Text = "Page3 Blue", BackColor = Color.Blue };
         tabPage3.Children.Add(new Label { Text = "This is tab page 3.", ForeColor = Color.White, Size = new Size(100f, 20f), Dock = DockStyle.Fill });

         var tabPage4 = new Panel { Text = "4", BackColor = Color.Black };
         tabPage4.Children.Add(new Label { Text = "This is tab page 4.", ForeColor = Color.White, Size = new Size(100f, 20f), Dock = DockStyle.Fill });

         var tabPage5 = new Panel { Text = "5", BackColor = Color.Purple };
         tabPage5.Children.Add(new Label { Text = "This is tab page 5.", ForeColor = Color.White, Size = new Size(100f, 20f), Dock = DockStyle.Fill });

         // The event log is 500 wide and placed 550 from the right edge of the UI, leaving 50 of
         // space on its right. It is anchored to the bottom and right.
         ListBox<object> events = new ListBox(DefaultAppearances.ListBox);
         events.Size = new Size(500f, 100f);
         events.Position = new Point(global::BelroTo.Sdk.Internals.UI.Size.X - 550, 50f);
         events.Anchor = AnchorStyle.Bottom | AnchorStyle.Right;
         _gui.Add(events);

         // Rebuilds the list on every change. It copies the existing items, inserts the new line
         // at index 0 and assigns a fresh ObservableCollection, so the newest event is always
         // first. The null check covers the first event, before Items has been set.
         tab.ActiveTabChanged += sender =>
                                 {
                                    var items = new List<object>();
                                    if (events.Items != null)
                                       items.AddRange(events.Items);

                                    // If there is no active page, `?.` yields null, and the
                                    // interpolation shows an empty text. The timestamp is UTC in
                                    // HH:mm:ss form, for example "14:05:09 Index:2 Text:Page3
                                    // Blue".
                                    items.Insert(0, $"{DateTime.UtcNow.ToString("HH:mm:ss")} Index:{tab.ActiveTabIndex} Text:{tab.ActiveTabPage?.Text}");
                                    events.Items = new ObservableCollection<object>(items);
                                 };

         // Pages are added in order, so at first pages 1 to 5 sit at indexes 0 to 4. Later re-adds
         // and removals can change this.
         tab.Size = new Size(700f, 700f);
         tab.Children.Add(
            tabPage1,
            tabPage2,
            tabPage3,
            tabPage4,
            tabPage5
         );

         SetupResizableControl(tab, 500f);

         // Holds one control row for each page, followed by the index-button row. It flows right
         // to left, is anchored top-right and uses a computed width transform.
         var tabPageButton = new FlowLayoutPanel();
         tabPageButton.Size = new Size(280f, 300f);
         tabPageButton.Position = new Point(50f, 50f);
         tabPageButton.Anchor = AnchorStyle.Right | AnchorStyle.Top;
         tabPageButton.FlowDirection = FlowDirection.RightToLeft;
         tabPageButton.WidthTransform = DimensionTransform.Calc;

         // Each iteration gets its own `page` variable, so each button's lambda below acts on its
         // own page and not on the last one.
         foreach (var page in new[] { tabPage1, tabPage2, tabPage3, tabPage4, tabPage5 })
         {
            // Each row has a 100-wide label at x=0 and six 30-wide buttons at x=100, 130, 160,
            // 190, 220 and 250.
            var horizontalPanel = new Panel();
            horizontalPanel.Size = new Size(200f, 30f);

            var label = new Label();
            label.Text = page.Text;
            // NoGrowingNoShrinking keeps the label at 100x30 even when the "T" button later
            // changes the page text to a timestamp.
            label.TextSizing = TextSizing.NoGrowingNoShrinking;
            label.Size = new Size(100, 30);
            label.Position = new Point(0, 0);
            horizontalPanel.Children.Add(label);

            var buttonVisible = new Button(DefaultAppearances.Button);
            buttonVisible.Text = "V";
            buttonVisible.Size = new Size(30, 30);
            buttonVisible.Position = new Point(100, 0);
            buttonVisible.Click += sender =>
                                   {
                                      // "V" flips the page's Visible flag without removing it from
                                      // the tab's children.
                                      page.Visible = !page.Visible;
                                   };
            horizontalPanel.Children.Add(buttonVisible);

            var buttonEnabled = new Button(DefaultAppearances.Button);
            buttonEnabled.Text = "E";
            buttonEnabled.Size = new Size(30, 30);
            buttonEnabled.Position = new Point(130, 0);
            buttonEnabled.Click += sender =>
                                   {
                                      // "E" flips Enabled. Together with the ShowDisabledTab check
                                      // box, this shows how disabled pages appear.
                                      page.Enabled = !page.Enabled;
                                   };
            horizontalPanel.Children.Add(buttonEnabled);

            var buttonChangeText = new Button(DefaultAppearances.Button);
            buttonChangeText.Text = "T";
            buttonChangeText.Size = new Size(30, 30);
            buttonChangeText.Position = new Point(160, 0);
            buttonChangeText.Click += sender =>
                                      {
                                         // "T" replaces the page text with the current UTC time.
                                         // This is the same Text that the event log and the tab
                                         // read.
                                         page.Text = DateTime.UtcNow.ToString("HH:mm:ss");
                                      };
            horizontalPanel.Children.Add(buttonChangeText);

            var buttonAdd = new Button(DefaultAppearances.Button);
            buttonAdd.Text = "+";
            buttonAdd.Size = new Size(30, 30);
            buttonAdd.Position = new Point(190, 0);
            buttonAdd.Click += sender =>
                               {
                                  // "+" re-adds the page only if it is not already a child, so
                                  // repeated clicks never add a duplicate. A re-added page is
                                  // appended at the end, so its index can differ from the original
                                  // order.
                                  if (tab.Children.IndexOf(page) == -1)
                                     tab.Children.Add(page);
                               };
            horizontalPanel.Children.Add(buttonAdd);

            var buttonRemove = new Button(DefaultAppearances.Button);
            buttonRemove.Text = "-";
            buttonRemove.Size = new Size(30, 30);
            buttonRemove.Position = new Point(220, 0);
            buttonRemove.Click += sender =>
                                  {
                                     // "-" removes the page from the tab's children. The page
                                     // object and its row stay alive, so "+" can bring it back.
                                     tab.Children.Remove(page);
                                  };
            horizontalPanel.Children.Add(buttonRemove);

            var buttonActive = new Button(DefaultAppearances.Button);
            buttonActive.Text = "=";
            buttonActive.Size = new Size(30, 30);
            buttonActive.Position = new Point(250, 0);
            buttonActive.Click += sender =>
                                  {
                                     // "=" selects by page reference rather than by index, so it
                                     // picks the right page even after removals have shifted
                                     // indexes.
                                     tab.ActiveTabPage = page;
                                  };
            horizontalPanel.Children.Add(buttonActive);

            tabPageButton.Children.Add(horizontalPanel);
         }


         // The row of index buttons, set 10 below the page rows by its top margin.
         var buttonTop = new Panel();
         buttonTop.Size = new Size(200f, 30f);
         buttonTop.Margin = new Padding(0, 10, 0, 0);
         // Produces six buttons for indexes -1 to 4. Each sits at x=(i+1)*30, so -1 is at 0 and 4
         // is at 150. Index -1 and any index past the current page count let the tab's handling of
         // out-of-range values be tried.
         for (int i = -1; i <= 4; i++)
         {
            // A copy is needed because a `for` variable is shared by every iteration. Without it
            // every handler would read the final value 5. The Text on the next lines is built
            // right away and can use `i`.
            int index = i;
            var button = new Button(DefaultAppearances.Button);
            button.Text = $"#{i}";
            button.Size = new Size(30, 30);
            button.Position = new Point((i + 1) * 30, 0);
            button.Click += sender =>
                            {
                               // Sets the selection by index. The resulting ActiveTabChanged entry
                               // shows which page, if any, that index resolved to.
                               tab.ActiveTabIndex = index;
                            };

            buttonTop.Children.Add(button);
         }

         // Added after the loop, so it comes after the page rows in the flow panel.
         tabPageButton.Children.Add(buttonTop);

         // The flow panel is added to the GUI only after all of its rows are built.
         _gui.Add(tabPageButton);
      }
   }
}
