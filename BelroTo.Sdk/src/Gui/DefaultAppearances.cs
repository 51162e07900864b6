/*
 * Builds the default look for each kind of control and publishes it through public static fields.
 * The static constructor first creates the shared font type and Font, then calls one builder per
 * control. Each builder creates an Appearance, only the StyleCollection slots that control uses,
 * and Style objects for the default and for specific states. State styles mostly set only what
 * changes, such as a border color. The builders read the static Font, so it must be assigned
 * before any of them runs.
 */
using System;
using BelroTo.Sdk.Internals;

namespace BelroTo.Sdk.Gui
{
    public static class DefaultAppearances
    {
        /// <summary>
        /// The runtime runs this once, before any static field of the class is first read, so
        /// callers see filled fields. The order matters because the fields have no initializers: a
        /// builder called before Font is assigned would read it unset.
        /// </summary>
        static DefaultAppearances()
        {
            FontType = new DefaultFontType();
            // Every style below that sets Font uses this one value, built from FontType.
            Font = new Font(FontType, 20, FontStyle.Regular);

            CreateButton();
            CreateCheckBox();
            CreateComboBox();
            CreateFlowChart();
            CreateLabel();
            CreateListBox();
            CreateNone();
            CreatePanel();
            CreateProgressBar();
            CreateRadioBox();
            CreateSlider();
            CreateTabControl();
            CreateTextBox();
        }

        /// <summary>
        /// Creates Control and Handle collections but puts no styles in them; only Container and
        /// Item are styled. The item styles match those of ListBox.
        /// </summary>
        private static void CreateTabControl()
        {
            TabControl = new Appearance
            {
                Control = new StyleCollection(),
                Handle = new StyleCollection(),
                Container = new StyleCollection(),
                Item = new StyleCollection()
            };

            TabControl.Container.Default = new Style
            {
                ForeColor = Color.Black,
                Font = Font,
                Skin = Skin.CreateSimpleOutsetBorder(2)
            };

            TabControl.Item.Default = new Style
            {
                ForeColor = Color.Black,
                BackColor = Color.Transparent,
                Font = Font,
                Size = new Size(0, 25)
            };

            // The indexer is keyed by StyleState; the Selected style only swaps the colors, to
            // white on black.
            TabControl.Item[StyleState.Selected] = new Style
            {
                ForeColor = Color.White,
                BackColor = Color.Black
            };
        }

        /// <summary>
        /// The control gets an outset border. Items are white on black with Padding(5) as margin,
        /// and a selected item only changes its back color to red.
        /// </summary>
        private static void CreateFlowChart()
        {
            FlowChart = new Appearance
            {
                Control = new StyleCollection(),
                Item = new StyleCollection()
            };

            FlowChart.Control.Default = new Style
            {
                ForeColor = Color.Black,
                Font = Font,
                Skin = Skin.CreateSimpleOutsetBorder(2)
            };

            FlowChart.Item.Default = new Style
            {
                ForeColor = Color.White,
                BackColor = Color.Black,
                Font = Font,
                Size = new Size(50, 50),
                Margin = new Padding(5)
            };

            FlowChart.Item[StyleState.Selected] = new Style()
            {
                BackColor = Color.Red
            };
        }

        /// <summary>
        /// Two independent appearances come from the same builder and differ only in whether the
        /// default control style sets Font.
        /// </summary>
        private static void CreateRadioBox()
        {
            RadioBox = Create(true);
            RadioBoxWithoutFontChange = Create(false);
        }

        /// <summary>
        /// Each call makes new Style objects, so the two radio appearances share no style and can
        /// be changed apart. The styles are the same as those CreateCheckBox builds when
        /// withFontChange is true.
        /// </summary>
        private static Appearance Create(bool withFontChange)
        {
            var appearance = new Appearance
            {
                Control = new StyleCollection(),
                CheckMark = new StyleCollection()
            };

            appearance.Control.Default = new Style
            {
                BackColor = Color.Transparent,
                ForeColor = Color.White,
            };

            // Font is set after the initializer so that the false case leaves Font unset on the
            // default style.
            if (withFontChange)
            {
                appearance.Control.Default.Font = Font;
            }

            // Highlight only sets BackColor, to Color.Black with Alpha(64) applied.
            appearance.Control.Highlight = new Style()
            {
                BackColor = Color.Black.Alpha(64)
            };

            appearance.Control.Disabled = new Style()
            {
                ForeColor = Color.DarkGray,
            };

            // The check mark has an inset border. The checked and disabled states below recolor
            // that border, and both disabled states restate the same Size.
            appearance.CheckMark.Default = new Style
            {
                Size = new Size(25, 25),
                Margin = new Padding(0, 0, 5, 0),
                Skin = Skin.CreateSimpleInsetBorder(2)
            };

            appearance.CheckMark.EnabledChecked = new Style()
            {
                Skin = Skin.CreateSimpleInsetBorder(2, Color.Red)
            };

            appearance.CheckMark.Disabled = new Style()
            {
                Size = new Size(25, 25),
                Skin = Skin.CreateSimpleInsetBorder(2, Color.DimGray)
            };

            appearance.CheckMark.DisabledChecked = new Style()
            {
                Size = new Size(25, 25),
                Skin = Skin.CreateSimpleInsetBorder(2, Color.DarkRed)
            };

            return appearance;
        }

        /// <summary>
        /// The control style is the same as the TabControl container's, and the item styles are the
        /// same as its items'.
        /// </summary>
        private static void CreateListBox()
        {
            ListBox = new Appearance
            {
                Control = new StyleCollection(),
                Item = new StyleCollection()
            };

            ListBox.Control.Default = new Style
            {
                ForeColor = Color.Black,
                Font = Font,
                Skin = Skin.CreateSimpleOutsetBorder(2)
            };

            ListBox.Item.Default = new Style
            {
                ForeColor = Color.Black,
                BackColor = Color.Transparent,
                Font = Font,
                Size = new Size(0, 25)
            };

            ListBox.Item[StyleState.Selected] = new Style
            {
                ForeColor = Color.White,
                BackColor = Color.Black
            };
        }

        private static void CreatePanel()
        {
            Panel = new Appearance
            {
                Control = new StyleCollection()
            };

            Panel.Control.Default = new Style
            {
                ForeColor = Color.Black,
                Font = Font,
                Skin = Skin.CreateSimpleOutsetBorder(2)
            };
        }

        /// <summary>
        /// Sets only transparent back and fore colors, with no font, no skin and no other slot.
        /// </summary>
        private static void CreateNone()
        {
            None = new Appearance
            {
                Control = new StyleCollection()
            };

            None.Control.Default = new Style();
            None.Control.Default.BackColor = Color.Transparent;
            None.Control.Default.ForeColor = Color.Transparent;
        }

        /// <summary>
        /// Styles three slots: Control with an inset border, Handle with an outset border, and
        /// Tick.
        /// </summary>
        private static void CreateSlider()
        {
            Slider = new Appearance
            {
                Control = new StyleCollection(),
                Handle = new StyleCollection(),
                Tick = new StyleCollection()
            };

            Slider.Control.Default = new Style
            {
                Font = Font,
                BackColor = Color.Transparent,
                Skin = Skin.CreateSimpleInsetBorder(2)
            };

            Slider.Handle.Default = new Style
            {
                Size = new Size(21, 20),
                Skin = Skin.CreateSimpleOutsetBorder(2)
            };

            // Keyed by the combined flags Enabled and Highlight; this style sets only a blue
            // outset border.
            Slider.Handle[StyleState.Enabled | StyleState.Highlight] = new Style
            {
                Skin = Skin.CreateSimpleOutsetBorder(2, Color.Blue)
            };

            // The tick skin is of type Simple, and Inner, built from Color.Black, is its only
            // part.
            Slider.Tick.Default = new Style()
            {
                Size = new Size(1, 10),
                Skin = new Skin()
                {
                    Type = SkinType.Simple,
                    Inner = new SkinPart(Color.Black)
                }
            };
        }

        private static void CreateProgressBar()
        {
            ProgressBar = new Appearance
            {
                Control = new StyleCollection()
            };

            // A sliced skin of eight edge and corner parts, each with Size 2 by 2. Top, Left,
            // TopLeft and TopRight are LightGray; Right, Bottom, BottomRight and BottomLeft are
            // DarkGray. They surround a White Inner part, and ContentMargin Padding(2) matches the
            // part size. ForeColor is Green.
            ProgressBar.Control.Default = new Style
            {
                ForeColor = Color.Green,
                BackColor = Color.Transparent,
                Skin = new Skin
                {
                    Type = SkinType.SlicedSimple,
                    TopLeft = new SkinPart
                    {
                        Tint = Color.LightGray,
                        Size = new Vector2(2, 2)
                    },
                    Top = new SkinPart
                    {
                        Tint = Color.LightGray,
                        Size = new Vector2(2, 2)
                    },
                    TopRight = new SkinPart
                    {
                        Tint = Color.LightGray,
                        Size = new Vector2(2, 2)
                    },
                    Right = new SkinPart
                    {
                        Tint = Color.DarkGray,
                        Size = new Vector2(2, 2)
                    },
                    BottomRight = new SkinPart
                    {
                        Tint = Color.DarkGray,
                        Size = new Vector2(2, 2)
                    },
                    Bottom = new SkinPart
                    {
                        Tint = Color.DarkGray,
                        Size = new Vector2(2, 2)
                    },
                    BottomLeft = new SkinPart
                    {
                        Tint = Color.DarkGray,
                        Size = new Vector2(2, 2)
                    },
                    Left = new SkinPart
                    {
                        Tint = Color.LightGray,
                        Size = new Vector2(2, 2)
                    },
                    Inner = new SkinPart
                    {
                        Tint = Color.White
                    },
                    ContentMargin = new Padding(2)
                }
            };
        }

        /// <summary>
        /// As with the radio boxes, the two appearances differ only in font handling.
        /// </summary>
        private static void CreateComboBox()
        {
            ComboBox = CreateComboBox(true);
            ComboBoxWithoutFontChange = CreateComboBox(false);
        }

        private static Appearance CreateComboBox(bool withFontChange)
        {
            var appearance = new Appearance
            {
                Control = new StyleCollection(),
                Handle = new StyleCollection(),
                Container = new StyleCollection(),
                Item = new StyleCollection()
            };

            // With withFontChange false, Font is set to null here and in the Container and Item
            // default styles.
            appearance.Control.Default = new Style
            {
                ForeColor = Color.Black,
                Font = withFontChange ? Font : (Font?)null,
                Skin = Skin.CreateSimpleOutsetBorder(2)
            };

            appearance.Handle.Default = new Style
            {
                Size = new Size(25, 0),
                Margin = new Padding(5, 0, 0, 0),
                Skin = Skin.CreateSimpleOutsetBorder(2, Color.Gray)
            };

            // When the handle is pressed, its gray outset border becomes an inset one.
            appearance.Handle.EnabledPressed = new Style()
            {
                Skin = Skin.CreateSimpleInsetBorder(2, Color.Gray)
            };

            appearance.Container.Default = new Style
            {
                ForeColor = Color.Black,
                Font = withFontChange ? Font : (Font?)null,
                Skin = Skin.CreateSimpleOutsetBorder(2)
            };

            appearance.Item.Default = new Style
            {
                ForeColor = Color.Black,
                BackColor = Color.Transparent,
                Font = withFontChange ? Font : (Font?)null,
                Size = new Size(0, 25)
            };

            appearance.Item[StyleState.Selected] = new Style()
            {
                ForeColor = Color.White,
                BackColor = Color.Black
            };

            return appearance;
        }

        /// <summary>
        /// Builds three button appearances with the same layout that differ only in colors. Button
        /// uses Gray, White when highlighted and DimGray when disabled. ButtonSelected uses Green,
        /// LightGreen and DarkGreen. ButtonError uses Red, Red and DarkRed. Disabled styles also
        /// set ForeColor to DarkGray.
        /// </summary>
        private static void CreateButton()
        {
            Button = new Appearance
            {
                Control = new StyleCollection()
            };

            Button.Control.Default = new Style
            {
                BackColor = Color.Transparent,
                ForeColor = Color.Black,
                Font = Font,
                Skin = Skin.CreateSimpleOutsetBorder(2, Color.Gray)
            };

            Button.Control.Highlight = new Style()
            {
                Skin = Skin.CreateSimpleOutsetBorder(2, Color.White)
            };

            Button.Control.Disabled = new Style()
            {
                ForeColor = Color.DarkGray,
                Skin = Skin.CreateSimpleOutsetBorder(2, Color.DimGray)
            };

            ButtonSelected = new Appearance
            {
                Control = new StyleCollection()
            };

            ButtonSelected.Control.Default = new Style
            {
                BackColor = Color.Transparent,
                ForeColor = Color.Black,
                Font = Font,
                Skin = Skin.CreateSimpleOutsetBorder(2, Color.Green)
            };

            ButtonSelected.Control.Highlight = new Style()
            {
                Skin = Skin.CreateSimpleOutsetBorder(2, Color.LightGreen)
            };

            ButtonSelected.Control.Disabled = new Style()
            {
                ForeColor = Color.DarkGray,
                Skin = Skin.CreateSimpleOutsetBorder(2, Color.DarkGreen)
            };

            ButtonError = new Appearance
            {
                Control = new StyleCollection()
            };

            ButtonError.Control.Default = new Style
            {
                BackColor = Color.Transparent,
                ForeColor = Color.Black,
                Font = Font,
                Skin = Skin.CreateSimpleOutsetBorder(2, Color.Red)
            };

            // The highlight border stays the same red as the default one.
            ButtonError.Control.Highlight = new Style()
            {
                Skin = Skin.CreateSimpleOutsetBorder(2, Color.Red)
            };

            ButtonError.Control.Disabled = new Style()
            {
                ForeColor = Color.DarkGray,
                Skin = Skin.CreateSimpleOutsetBorder(2, Color.DarkRed)
            };
        }

        /// <summary>
        /// Text boxes get an inset border, where buttons get outset ones.
        /// </summary>
        private static void CreateTextBox()
        {
            TextBox = new Appearance
            {
                Control = new StyleCollection()
            };

            TextBox.Control.Default = new Style
            {
                BackColor = Color.Transparent,
                ForeColor = Color.Black,
                Font = Font,
                Skin = Skin.CreateSimpleInsetBorder(2)
            };
        }

        /// <summary>
        /// Unlike most controls here, labels get solid colors: yellow on blue, and white on red
        /// when highlighted.
        /// </summary>
        private static void CreateLabel()
        {
            Label = new Appearance
            {
                Control = new StyleCollection()
            };

            Label.Control.Default = new Style
            {
                BackColor = Color.Blue,
                ForeColor = Color.Yellow,
                Font = Font
            };

            Label.Control.Highlight = new Style()
            {
                BackColor = Color.Red,
                ForeColor = Color.White
            };
        }

        /// <summary>
        /// These are the same styles that Create(true) builds, but separate objects, so a change
        /// here does not reach RadioBox.
        /// </summary>
        private static void CreateCheckBox()
        {
            CheckBox = new Appearance
            {
                Control = new StyleCollection(),
                CheckMark = new StyleCollection()
            };

            CheckBox.Control.Default = new Style
            {
                BackColor = Color.Transparent,
                ForeColor = Color.White,
                Font = Font
            };

            CheckBox.Control.Highlight = new Style()
            {
                BackColor = Color.Black.Alpha(64)
            };

            CheckBox.Control.Disabled = new Style()
            {
                ForeColor = Color.DarkGray,
            };

            CheckBox.CheckMark.Default = new Style
            {
                Size = new Size(25, 25),
                Margin = new Padding(0, 0, 5, 0),
                Skin = Skin.CreateSimpleInsetBorder(2)
            };

            CheckBox.CheckMark.EnabledChecked = new Style()
            {
                Skin = Skin.CreateSimpleInsetBorder(2, Color.Red)
            };

            CheckBox.CheckMark.Disabled = new Style()
            {
                Size = new Size(25, 25),
                Skin = Skin.CreateSimpleInsetBorder(2, Color.DimGray)
            };

            CheckBox.CheckMark.DisabledChecked = new Style()
            {
                Size = new Size(25, 25),
                Skin = Skin.CreateSimpleInsetBorder(2, Color.DarkRed)
            };
        }

        public static Appearance TabControl;

        /// <summary>
        /// Created first in the static constructor and passed to Font.
        /// </summary>
        public static FontType FontType;

        /// <summary>
        /// Assigning a new Font to this field later leaves styles already built holding the earlier
        /// one.
        /// </summary>
        public static Font Font;

        public static Appearance FlowChart;

        public static Appearance RadioBox;

        /// <summary>
        /// Same as RadioBox except that its default control style leaves Font unset.
        /// </summary>
        public static Appearance RadioBoxWithoutFontChange;

        public static Appearance ListBox;

        public static Appearance Panel;

        /// <summary>
        /// Transparent-only appearance with a single Control slot.
        /// </summary>
        public static Appearance None;

        public static Appearance Slider;

        public static Appearance ProgressBar;

        public static Appearance ComboBox;

        /// <summary>
        /// Same as ComboBox except that Font is null in its control, container and item styles.
        /// </summary>
        public static Appearance ComboBoxWithoutFontChange;

        public static Appearance Button;

        public static Appearance ButtonSelected;

        public static Appearance ButtonError;

        public static Appearance TextBox;

        public static Appearance Label;

        public static Appearance CheckBox;
    }
}
