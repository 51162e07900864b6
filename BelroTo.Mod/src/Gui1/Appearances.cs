/*
 * Builds the mod's shared GUI look once and keeps it in public static fields that controls read.
 * The static constructor runs one builder per control family. Each builder fills Appearance or
 * Style objects with per-state styles such as Default, Highlight, Pressed, Disabled, checked and
 * selected. Those styles are made of colors, fonts, sizes, paddings and skins built from texture
 * paths or solid colors. The font types are static readonly field initializers, which C# runs
 * before the static constructor body, so every builder can call SongStd or CambriaFontType. Some
 * builders finish by passing their results to Scale with HD_DOWNSCALE, while others leave them
 * exactly as written.
 */
using System;
using BelroTo.Mod;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using Color = BelroTo.Sdk.Color;
using Font = BelroTo.Sdk.Gui.Font;
using Assets = BelroTo.Sdk.Internals.Assets;
using Material = BelroTo.Sdk.Internals.Material;

namespace BelroTo.Mod.Gui1
{
    /// <summary>
    /// The first access to any member runs the static constructor, and with it every builder below.
    /// An exception thrown by any builder would surface as a TypeInitializationException, and the
    /// class could not be used afterward.
    /// </summary>
    internal static class Appearances
    {
        /// <summary>
        /// These fields are public and not readonly. Any code can replace them after the static
        /// constructor has filled them, and later readers then get the replacement.
        /// </summary>
        public static Appearance ListBox;
        public static Appearance ComboBox;
        public static Appearance RadioBox;
        public static Appearance TextBox;
        public static Appearance TextBoxTransparent;
        public static Appearance Slider;
        public static Appearance CheckBox;
        public static Appearance TabControlLeftOnlyButtons;
        public static Appearance TabControlLeftForQuests;
        public static Appearance TabControlTopButtons;
        public static Appearance WindowHeader;
        public static Style WindowThinBorder;
        public static Style WindowThinBorderWithMinShadow;
        public static Style WindowThinBorderWithFittings;
        public static Style WindowThinBorderWithBar;
        public static Style WindowThinBorderWithBarAndRivets;
        public static Style WindowThinBorderVerticalLine;
        public static Style WindowThinBorderGridLine;
        public static Appearance WindowDefaultLabel;
        public static Appearance WindowDefaultLabelValue;
        public static Style WindowHorizontalDivider;
        public static Style WindowVerticalDivider;
        public static Appearance WindowSidePanelTopLeft;
        public static Appearance WindowSidePanelTop;
        public static Appearance TitleSection;

        /// <summary>
        /// Passed to Scale at the end of the TextBox, Slider, CheckBox, tab control, window and HUD
        /// button builders. Changing it affects all of those, but not ListBox, ComboBox, RadioBox,
        /// StandardButton, ScreenButton, the labels, the dividers or the selection styles, which
        /// are never scaled.
        /// </summary>
        public const float HD_DOWNSCALE = 0.75f;

        /// <summary>
        /// Initialized before the static constructor body runs, which the builders rely on when
        /// they call Regular or Bold on SongStd and CambriaFontType.
        /// </summary>
        public static readonly FontType GondolaFontType = new GondolaFontType();
        public static readonly FontType CambriaFontType = new CambriaFontType();
        public static readonly FontType MyriadProFontType = new MyriadProFontType();
        public static readonly FontType SongStd = new SongStdFontType();

        public static readonly float HACK_GondolaRegularFontOffset30 = 17f;
        public static readonly float HACK_GondolaRegularFontOffset25 = 13f;
        public static readonly float HACK_GondolaRegularFontOffset20 = 10f;
        public static readonly float HACK_GondolaRegularFontOffset16 = 5f;

        public static Appearance StandardButton;
        public static Appearance HudButton;
        public static Appearance HudButtonSmall;
        public static Appearance HudButtonSmallObviousDisabled;
        public static Appearance HudButtonSmallNoContentMargin;
        public static Appearance HudButtonVeryLarge;
        public static Appearance ScreenButton;

        public static Appearance ButtonPlus;
        public static Appearance ButtonMinus;
        public static Appearance ButtonUp;
        public static Appearance ButtonDown;

        public static Appearance ControlKey;
        public static Appearance FlyOutMenu;

        public static Appearance SmallHealthBar;

        public static Style SmallCornerIndicatorSelectionStyle;
        public static Style MediumCornerIndicatorSelectionStyle;
        public static Style LargeCornerIndicatorSelectionStyle;

        public static Appearance LargeCornerIndicatorSelection;
        public static Appearance MediumCornerIndicatorSelection;

        /// <summary>
        /// Each builder uses only the fields it sets itself, plus the readonly font fields, so the
        /// order of these calls does not matter. Order matters only inside single builders, for
        /// example CreateWindows cloning WindowThinBorder before it scales anything.
        /// </summary>
        static Appearances()
        {
            CreateBackgrounds();
            CreateButtons();
            CreateCheckBoxes();
            CreateSelections();
            CreateSmallHealthBar();
            CreateSliders();
            CreateTabControls();
            CreateTextBoxes();
            CreateTitles();
            CreateWindows();
            CreateComboBoxes();
            CreateRadioBoxes();
            CreateListBoxes();
        }

        /// <summary>
        /// Sets a Control collection for the list frame and an Item collection for the rows. It
        /// never calls Scale, so the 25f row height stays as written.
        /// </summary>
        private static void CreateListBoxes()
        {
            ListBox = new Appearance();

            // The frame is a 1.25f border with a Transparent fill and white text.
            ListBox.Control = new StyleCollection
            {
                Default = new Style
                {
                    ForeColor = Color.White,
                    Skin = Skin.CreateSimpleBorder(1.25f, new Color(95, 61, 40), Color.Transparent)
                }
            };

            // Rows are 25f tall on a transparent background. The Highlight entry keeps white text
            // and swaps in gray at 0.5 alpha as the background.
            ListBox.Item = new StyleCollection
            {
                Default = new Style
                {
                    ForeColor = Color.White,
                    BackColor = Color.Transparent,
                    Size = new Size(0, 25f)
                },
                [StyleState.Highlight] = new Style {ForeColor = Color.White, BackColor = Color.Gray.Alpha(0.5f)}
            };
        }

        /// <summary>
        /// Builds into a local variable and stores it in ComboBox only at the end. All four
        /// collections are created empty up front because the lines below write Default, Disabled
        /// and other entries into them. No Scale call is made.
        /// </summary>
        private static void CreateComboBoxes()
        {
            Appearance a = new Appearance
            {
                Control = new StyleCollection(),
                Handle = new StyleCollection(),
                Container = new StyleCollection(),
                Item = new StyleCollection()
            };

            // Default and Disabled use the same 2f border color. Disabled lowers the fill from 0.5
            // to 0.2 black alpha and turns the text into half-alpha black.
            a.Control.Default = new Style
            {
                ForeColor = Color.White,
                Skin = Skin.CreateSimpleBorder(2f, new Color(95, 61, 40), Color.Black.Alpha(0.5f))
            };

            a.Control.Disabled = new Style
            {
                ForeColor = Color.Black.Alpha(0.5f),
                Skin = Skin.CreateSimpleBorder(2f, new Color(95, 61, 40), Color.Black.Alpha(0.2f))
            };
            
            // The handle is 25f wide with a zero height in its Size, a 5f margin in the first
            // Padding slot, and an outset border.
            a.Handle.Default = new Style
            {
                Size = new Size(25f, 0f),
                Margin = new Padding(5f,0,0,0f),
                Skin = Skin.CreateSimpleOutsetBorder(2f, new Color(95, 61, 40))
            };

            // Disabled repeats the handle's Size and Margin instead of omitting them. It uses the
            // three-color CreateSimpleBorder overload with every color at 0.25 alpha.
            a.Handle.Disabled = new Style
            {
                Size = new Size(25f, 0f), Margin = new Padding(5f, 0, 0, 0f),
                Skin = Skin.CreateSimpleBorder(2f, Color.LightGray.Alpha(0.25f), Color.DarkGray.Alpha(0.25f), new Color(95, 61, 40).Alpha(0.25f))
            };

            // EnabledPressed sets only a Skin: an inset border of the same color in place of the
            // Default outset one. It sets no Size or Margin of its own.
            a.Handle.EnabledPressed = new Style
            {
                Skin = Skin.CreateSimpleInsetBorder(2f, new Color(95,61,40))
            };

            // The container has black text over a black fill at 0.8 alpha, so it is darker than
            // the closed control's 0.5.
            a.Container.Default = new Style
            {
                ForeColor = Color.Black,
                Skin = Skin.CreateSimpleBorder(2f, new Color(95, 61, 40), Color.Black.Alpha(0.8f))
            };

            // Items copy the ListBox row styles: 25f tall, transparent, with a half-alpha gray
            // Highlight background.
            a.Item.Default = new Style
            {
                ForeColor = Color.White,
                BackColor = Color.Transparent,
                Size = new Size(0, 25f)
            };
            a.Item[StyleState.Highlight] = new Style {ForeColor = Color.White, BackColor = Color.Gray.Alpha(0.5f)};

            ComboBox = a;
        }

        /// <summary>
        /// Control covers the whole option row and CheckMark the box drawn beside its text. Nothing
        /// here calls Scale.
        /// </summary>
        private static void CreateRadioBoxes()
        {
            Appearance appearance = new Appearance
            {
                Control = new StyleCollection(),
                CheckMark = new StyleCollection()
            };

            appearance.Control.Default = new Style
            {
                BackColor = Color.Transparent,
                ForeColor = Color.White
            };

            // Highlight sets only a background, black at alpha 64. Disabled sets only the text
            // color.
            appearance.Control.Highlight = new Style { BackColor = Color.Black.Alpha((byte)64) };
            appearance.Control.Disabled = new Style { ForeColor = Color.DarkGray };

            // The unchecked mark is a 25x25 box with a 2f border and a fully transparent fill. The
            // checked variants fill it with a solid color. The Disabled states use a darker border
            // color and repeat the 25x25 Size, while EnabledChecked sets only its Skin.
            appearance.CheckMark.Default = new Style { Size = new Size(25, 25), Margin = new Padding(0, 0, 5, 0), Skin = Skin.CreateSimpleBorder(2f, new Color(95, 61, 40), Color.Black.Alpha(0), null) };
            appearance.CheckMark.EnabledChecked = new Style { Skin = Skin.CreateSimpleBorder(2f, new Color(95, 61, 40), new Color(118, 86, 56), null) };
            appearance.CheckMark.Disabled = new Style { Size = new Size(25, 25), Skin = Skin.CreateSimpleBorder(2f, new Color(45, 30, 20), Color.Black.Alpha(0), null) };
            appearance.CheckMark.DisabledChecked = new Style { Size = new Size(25, 25), Skin = Skin.CreateSimpleBorder(2f, new Color(45, 30, 20), new Color(45, 30, 20), null) };

            RadioBox = appearance;
        }

        /// <summary>
        /// Builds two text box looks that differ only in the border's fill: black at 0.5 alpha for
        /// TextBox, Transparent for TextBoxTransparent. Each is scaled with HD_DOWNSCALE once its
        /// Default style is set.
        /// </summary>
        private static void CreateTextBoxes()
        {

            TextBox = new Appearance
            {
                Control = new StyleCollection()
            };
            // The 32f height, the 1f padding and the 28-size SongStd font are the unscaled values.
            // The Scale call right after applies HD_DOWNSCALE to this appearance.
            TextBox.Control.Default = new Style
            {
                Size = new Size(0f, 32f),
                ForeColor = Color.White,
                Padding = new Padding(1f),
                Font = SongStd.Regular(28),
                Skin = Skin.CreateSimpleBorder(2f, new Color(95, 61, 40), Color.Black.Alpha(0.5f), null),
            };
            TextBox.Scale(HD_DOWNSCALE);

            TextBoxTransparent = new Appearance
            {
                Control = new StyleCollection()
            };
            TextBoxTransparent.Control.Default = new Style
            {
                Size = new Size(0f, 32f),
                ForeColor = Color.White,
                Padding = new Padding(1f),
                Font = SongStd.Regular(28),
                Skin = Skin.CreateSimpleBorder(2f, new Color(95, 61, 40), Color.Transparent, default(Padding?)),
            };

            TextBoxTransparent.Scale(HD_DOWNSCALE);
        }

        /// <summary>
        /// A slider is built from three collections: the bar (Control), the draggable handle
        /// (Handle) and the tick marks (Tick). Scale runs once, after all three are filled.
        /// </summary>
        private static void CreateSliders()
        {

            Slider = new Appearance
            {
                Control = new StyleCollection(),
                Handle = new StyleCollection(),
                Tick = new StyleCollection()
            };
            // The bar tiles 32x32 slices taken from the slider bar folder, with 24f in the first
            // and third Padding slots.
            Slider.Control.Default = new Style
            {
                Size = new Size(0f, 32f),
                Padding = new Padding(24f, 0f, 24f, 0f),
                Skin = Skin.CreateHorizontallySlicedTiled(32f, 32f, "/mod/ui/elements/slider/bar/", false),
            };
            // Disabled uses the same tiles through the CreateHorizontallySlicedTiled overload that
            // takes a Color, tinting them white at 0.2 alpha.
            Slider.Control.Disabled = new Style
            {
                Skin = Skin.CreateHorizontallySlicedTiled(32f, 32f, "/mod/ui/elements/slider/bar/", Color.White.Alpha(0.2f), false)
            };

            // The handle is a single 32x32 texture.
            Slider.Handle.Default = new Style
            {
                Size = new Size(32f, 32f),
                Skin = Skin.CreateSimple("/mod/ui/elements/slider/handle/i")
            };
            // The skin is built by hand as a Simple skin so its Inner part can carry the 0.2-alpha
            // white tint together with the handle texture. This matches the disabled bar.
            Slider.Handle.Disabled = new Style()
            {
                Skin = new Skin()
                {
                    Type = SkinType.Simple,
                    Inner = new SkinPart(Color.White.Alpha(0.2f), "/mod/ui/elements/slider/handle/i")
                }
            };

            // Each tick is a 1x10 plain white Simple skin with no texture.
            Slider.Tick.Default = new Style
            {
                Size = new Size(1, 10),
                Skin = new Skin
                {
                    Type = SkinType.Simple,
                    Inner = new SkinPart(Color.White),
                }
            };
            Slider.Scale(HD_DOWNSCALE);
        }

        /// <summary>
        /// The check mark is texture-based, unlike RadioBox's drawn borders. Checked and unchecked
        /// differ only in which texture from the checkbox folder is used.
        /// </summary>
        private static void CreateCheckBoxes()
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
                Font = SongStd.Regular(28),

            };

            // Disabled changes only the label color, to (150, 150, 150). The disabled check marks
            // below reuse the same gray.
            CheckBox.Control.Disabled = new Style
            {
                ForeColor = new Color(150, 150, 150)
            };

            // The mark is 24x24 with 8f in the third Margin slot, before HD_DOWNSCALE is applied
            // at the end.
            CheckBox.CheckMark.Default = new Style
            {
                Size = new Size(24f, 24f),
                Margin = new Padding(0, 0, 8f, 0),
                Skin = Skin.CreateSimple("/mod/ui/elements/checkbox/default"),
            };

            // EnabledChecked swaps only the texture, so it sets no Size or Margin.
            CheckBox.CheckMark.EnabledChecked = new Style
            {
                Skin = Skin.CreateSimple("/mod/ui/elements/checkbox/checked")
            };

            // The disabled marks repeat the 24x24 Size and reuse the enabled textures. They are
            // grayed by tinting them afterward rather than by using separate images.
            CheckBox.CheckMark.Disabled = new Style
            {
                Size = new Size(24f, 24f),
                Skin = Skin.CreateSimple("/mod/ui/elements/checkbox/default")
            };

            // The tint is set through Skin.Inner after construction because the CreateSimple call
            // here takes no color.
            CheckBox.CheckMark.Disabled.Skin.Inner.Tint = new Color(150, 150, 150);

            CheckBox.CheckMark.DisabledChecked = new Style
            {
                Size = new Size(24f, 24f),
                Skin = Skin.CreateSimple("/mod/ui/elements/checkbox/checked")
            };

            CheckBox.CheckMark.DisabledChecked.Skin.Inner.Tint = new Color(150, 150, 150);

            CheckBox.Scale(HD_DOWNSCALE);

        }

        /// <summary>
        /// Builds three tab looks. Each has only an Item collection with Default and Selected
        /// styles, and every skin is HorizontalBottomAttached using the same five 8x8 edge pieces
        /// from the tabs/thin/left/active folder. In two of them the Default pieces are tinted
        /// white at alpha 128, while Selected uses the untinted SkinPart overload.
        /// </summary>
        private static void CreateTabControls()
        {
            // Unselected tabs are 200x60 with gray text on black at alpha 51, with 60f and -5f in
            // the last two Margin slots. Selected widens to 220f, brightens text and background,
            // and uses 20f of Padding instead of setting a Margin.
            Appearance appearance = new Appearance
            {
                Item = new StyleCollection
                {
                    Default = new Style
                    {
                        Size = new Size(200, 60f),
                        Font = SongStd.Regular(30f),
                        ForeColor = new Color(178, 178, 178),
                        BackColor = Color.Black.Alpha((byte)51),
                        Margin = new Padding(0f, 0f, 60f, -5f),
                        Skin = new Skin
                        {
                            Type = SkinType.HorizontalBottomAttached,
                            ContentMargin = new Padding(6f),
                            Top = new SkinPart(Color.White.Alpha((byte)128), 8f, 8f, "/mod/ui/tabs/thin/left/active/t"),
                            TopRight = new SkinPart(Color.White.Alpha((byte)128), 8f, 8f, "/mod/ui/tabs/thin/left/active/tr"),
                            Right = new SkinPart(Color.White.Alpha((byte)128), 8f, 8f, "/mod/ui/tabs/thin/left/active/r"),
                            BottomRight = new SkinPart(Color.White.Alpha((byte)128), 8f, 8f, "/mod/ui/tabs/thin/left/active/br"),
                            Bottom = new SkinPart(Color.White.Alpha((byte)128), 8f, 8f, "/mod/ui/tabs/thin/left/active/b")
                        }
                    },
                    [StyleState.Selected] = new Style
                    {
                        Size = new Size(220f, 60f),
                        Font = SongStd.Regular(30f),
                        ForeColor = Color.White,
                        BackColor = Color.Black.Alpha((byte)128),
                        Padding = new Padding(0f,0f,20f,0f),
                        Skin = new Skin
                        {
                            Type = SkinType.HorizontalBottomAttached,
                            ContentMargin = new Padding(6f),
                            Top = new SkinPart(8f, 8f, "/mod/ui/tabs/thin/left/active/t"),
                            TopRight = new SkinPart(8f, 8f, "/mod/ui/tabs/thin/left/active/tr"),
                            Right = new SkinPart(8f, 8f, "/mod/ui/tabs/thin/left/active/r"),
                            BottomRight = new SkinPart(8f, 8f, "/mod/ui/tabs/thin/left/active/br"),
                            Bottom = new SkinPart(8f, 8f, "/mod/ui/tabs/thin/left/active/b")
                        }
                    }
                }
            };

            TabControlLeftOnlyButtons = appearance;
            // Each tab appearance is scaled right after it is stored, so all three get
            // HD_DOWNSCALE exactly once.
            TabControlLeftOnlyButtons.Scale(HD_DOWNSCALE);

            // Default and Selected are nearly the same here: white text, black at alpha 128, fully
            // white edge pieces. Selected differs only by growing from 60f to 70f tall, and
            // neither state sets a Margin.
            Appearance appearance2 = new Appearance
            {
                Item = new StyleCollection
                {
                    Default = new Style
                    {
                        Size = new Size(200, 60f),
                        Font = SongStd.Regular(30f),
                        ForeColor = Color.White,
                        BackColor = Color.Black.Alpha((byte)128),
                        Padding = new Padding(0f,0f,20f,0f),
                        Skin = new Skin
                        {
                            Type = SkinType.HorizontalBottomAttached,
                            ContentMargin = new Padding(6f),
                            Top = new SkinPart(Color.White, 8f, 8f, "/mod/ui/tabs/thin/left/active/t"),
                            TopRight = new SkinPart(Color.White, 8f, 8f, "/mod/ui/tabs/thin/left/active/tr"),
                            Right = new SkinPart(Color.White, 8f, 8f, "/mod/ui/tabs/thin/left/active/r"),
                            BottomRight = new SkinPart(Color.White, 8f, 8f, "/mod/ui/tabs/thin/left/active/br"),
                            Bottom = new SkinPart(Color.White, 8f, 8f, "/mod/ui/tabs/thin/left/active/b")
                        }
                    },
                    [StyleState.Selected] = new Style
                    {
                        Size = new Size(200f, 70f),
                        Font = SongStd.Regular(30f),
                        ForeColor = Color.White,
                        BackColor = Color.Black.Alpha((byte)128),
                        Padding = new Padding(0f,0f,20f,0f),
                        Skin = new Skin
                        {
                            Type = SkinType.HorizontalBottomAttached,
                            ContentMargin = new Padding(6f),
                            Top = new SkinPart(8f, 8f, "/mod/ui/tabs/thin/left/active/t"),
                            TopRight = new SkinPart(8f, 8f, "/mod/ui/tabs/thin/left/active/tr"),
                            Right = new SkinPart(8f, 8f, "/mod/ui/tabs/thin/left/active/r"),
                            BottomRight = new SkinPart(8f, 8f, "/mod/ui/tabs/thin/left/active/br"),
                            Bottom = new SkinPart(8f, 8f, "/mod/ui/tabs/thin/left/active/b")
                        }
                    }
                }
            };

            TabControlTopButtons = appearance2;
            TabControlTopButtons.Scale(HD_DOWNSCALE);

            // This follows the TabControlLeftOnlyButtons layout but is wider (225f unselected,
            // 250f selected) and uses a 25-size font instead of 30.
            Appearance appearance3 = new Appearance
            {
                Item = new StyleCollection
                {
                    Default = new Style
                    {
                        Size = new Size(225f, 60f),
                        Font = SongStd.Regular(25f),
                        ForeColor = new Color(178, 178, 178),
                        BackColor = Color.Black.Alpha((byte)51),
                        Margin = new Padding(0f, 0f, 60f, -5f),
                        Skin = new Skin
                        {
                            Type = SkinType.HorizontalBottomAttached,
                            ContentMargin = new Padding(6f),
                            Top = new SkinPart(Color.White.Alpha((byte)128), 8f, 8f, "/mod/ui/tabs/thin/left/active/t"),
                            TopRight = new SkinPart(Color.White.Alpha((byte)128), 8f, 8f, "/mod/ui/tabs/thin/left/active/tr"),
                            Right = new SkinPart(Color.White.Alpha((byte)128), 8f, 8f, "/mod/ui/tabs/thin/left/active/r"),
                            BottomRight = new SkinPart(Color.White.Alpha((byte)128), 8f, 8f, "/mod/ui/tabs/thin/left/active/br"),
                            Bottom = new SkinPart(Color.White.Alpha((byte)128), 8f, 8f, "/mod/ui/tabs/thin/left/active/b")
                        }
                    },
                    [StyleState.Selected] = new Style
                    {
                        Size = new Size(250f, 60f),
                        Font = SongStd.Regular(25f),
                        ForeColor = Color.White,
                        BackColor = Color.Black.Alpha((byte)128),
                        Padding = new Padding(0f,0f,20f,0f),
                        Skin = new Skin
                        {
                            Type = SkinType.HorizontalBottomAttached,
                            ContentMargin = new Padding(6f),
                            Top = new SkinPart(8f, 8f, "/mod/ui/tabs/thin/left/active/t"),
                            TopRight = new SkinPart(8f, 8f, "/mod/ui/tabs/thin/left/active/tr"),
                            Right = new SkinPart(8f, 8f, "/mod/ui/tabs/thin/left/active/r"),
                            BottomRight = new SkinPart(8f, 8f, "/mod/ui/tabs/thin/left/active/br"),
                            Bottom = new SkinPart(8f, 8f, "/mod/ui/tabs/thin/left/active/b")
                        }
                    }
                }
            };

            TabControlLeftForQuests = appearance3;
            TabControlLeftForQuests.Scale(HD_DOWNSCALE);
        }

        /// <summary>
        /// Builds the window header, a family of thin borders that share slices, the label and
        /// divider styles, and two side panels. It scales only some of them at the end.
        /// </summary>
        private static void CreateWindows()
        {
            // The header is 58f tall with 12f in the last Padding slot and gray text in the
            // 28-size SongStd font.
            WindowHeader = new Appearance
            {
                Control = new StyleCollection
                {
                    Default = new Style
                    {
                        Font = SongStd.Regular(28),
                        ForeColor = new Color(189, 189, 190),
                        Size = new Size(0f, 58f),
                        Padding = new Padding(0f, 0f, 0f, 12f),
                    }
                }
            };

            // Uses 200x200 slices with -44f offsets from the default thin window folder. After
            // creation, InnerMargin is reset to 0 and ContentMargin to 6f.
            WindowThinBorder = new Style
            {
                Skin = Skin.CreateSlicedTiled(200f, 200f, "/mod/ui/windows/thin/default/", false, -44f, -44f, false)
            };
            WindowThinBorder.Skin.InnerMargin = new Padding(0f);
            WindowThinBorder.Skin.ContentMargin = new Padding(6f);

            // Uses smaller 68f slices from the min_shadow folder with the final flag set to true.
            // Its Inner part is then replaced by the texture at the default folder's i path, and
            // the same margins as WindowThinBorder are set.
            WindowThinBorderWithMinShadow = new Style { Skin = Skin.CreateSlicedTiled(68f, 68f, "/mod/ui/windows/thin/min_shadow/", false, -44f, -44f, true) };
            WindowThinBorderWithMinShadow.Skin.Inner = new SkinPart("/mod/ui/windows/thin/default/i");
            WindowThinBorderWithMinShadow.Skin.InnerMargin = new Padding(0f);
            WindowThinBorderWithMinShadow.Skin.ContentMargin = new Padding(6f);

            // Every Clone call here happens before any Scale call below, so each clone is made
            // from a style that has not been scaled yet, and each is scaled once on its own.
            WindowThinBorderWithFittings = WindowThinBorder.Clone();
            // Only the four corners are replaced with fitting textures. The edges and inner part
            // stay as they were in WindowThinBorder.
            WindowThinBorderWithFittings.Skin.TopLeft = new SkinPart(200f, 200f, -44f, -44f, "/mod/ui/windows/thin/fitting/tl");
            WindowThinBorderWithFittings.Skin.TopRight = new SkinPart(200f, 200f, -44f, -44f, "/mod/ui/windows/thin/fitting/tr");
            WindowThinBorderWithFittings.Skin.BottomLeft = new SkinPart(200f, 200f, -44f, -44f, "/mod/ui/windows/thin/fitting/bl");
            WindowThinBorderWithFittings.Skin.BottomRight = new SkinPart(200f, 200f, -44f, -44f, "/mod/ui/windows/thin/fitting/br");

            // Starts from the fittings clone, so the bottom corners keep their fitting textures
            // while TopLeft, Top and TopRight become bar pieces. Top has 0f where the corners use
            // 200f and -44f.
            WindowThinBorderWithBar = WindowThinBorderWithFittings.Clone();
            WindowThinBorderWithBar.Skin.TopLeft = new SkinPart(200f, 200f, -44f, -44f, "/mod/ui/windows/thin/bar/tl");
            WindowThinBorderWithBar.Skin.Top = new SkinPart(0f, 200f, 0f, -44f, "/mod/ui/windows/thin/bar/t");
            WindowThinBorderWithBar.Skin.TopRight = new SkinPart(200f, 200f, -44f, -44f, "/mod/ui/windows/thin/bar/tr");

            // Starts from the bar clone: it keeps the bar Top and replaces all four corners with
            // rivet variants.
            WindowThinBorderWithBarAndRivets = WindowThinBorderWithBar.Clone();
            WindowThinBorderWithBarAndRivets.Skin.TopLeft = new SkinPart(200f, 200f, -44f, -44f, "/mod/ui/windows/thin/bar_rivet/tl");
            WindowThinBorderWithBarAndRivets.Skin.TopRight = new SkinPart(200f, 200f, -44f, -44f, "/mod/ui/windows/thin/bar_rivet/tr");
            WindowThinBorderWithBarAndRivets.Skin.BottomLeft = new SkinPart(200f, 200f, -44f, -44f, "/mod/ui/windows/thin/fitting_rivet/bl");
            WindowThinBorderWithBarAndRivets.Skin.BottomRight = new SkinPart(200f, 200f, -44f, -44f, "/mod/ui/windows/thin/fitting_rivet/br");

            // The vertical line tiles 56x76 slices vertically. Size fixes the width at 56f and
            // leaves the height at 0. The grid line below is the horizontal counterpart, with its
            // height fixed at 36f.
            WindowThinBorderVerticalLine = new Style { Skin = Skin.CreateVerticallySlicedTiled(56f, 76f, "/mod/ui/windows/thin/elements/lines/vertical/", false) };
            WindowThinBorderVerticalLine.Size = new Size(56f, 0);
            WindowThinBorderGridLine = new Style { Skin = Skin.CreateHorizontallySlicedTiled(36f, 36f, "/mod/ui/windows/thin/elements/lines/grid/", false) };
            WindowThinBorderGridLine.Size = new Size(0, 36f);

            // Label and value share the 22 size and the 20f height. The label is gray regular text
            // and the value is white bold. Neither one is scaled.
            WindowDefaultLabel = new Appearance
            {
                Control = new StyleCollection
                {
                    Default = new Style()
                    {
                        ForeColor = new Color(189, 189, 190),
                        Font = SongStd.Regular(22),
                        Size = new Size(0.0f, 20f),
                    }
                }
            };

            WindowDefaultLabelValue = new Appearance
            {
                Control = new StyleCollection
                {
                    Default = new Style()
                    {
                        ForeColor = Color.White,
                        Font = SongStd.Bold(22),
                        Size = new Size(0.0f, 20f),
                    }
                }
            };

            // A 12f tall tiled line from the scoreboard texture, with 25f in the second and fourth
            // Margin slots.
            WindowHorizontalDivider = new Style()
            {
                Size = new Size(0, 12f),
                Margin = new Padding(0, 25f, 0, 25f),
                Skin = new Skin()
                {
                    Type = SkinType.Tiled,
                    Inner = new SkinPart(0, 12f, "/mod/ui/hud/scoreboard/line_horizontal")
                }
            };

            // Built with the same call as WindowThinBorderVerticalLine, but it gets no fixed Size
            // and no Scale call.
            WindowVerticalDivider = new Style { Skin = Skin.CreateVerticallySlicedTiled(56f, 76f, "/mod/ui/windows/thin/elements/lines/vertical/", false) };

            // The 64f and 60f in InnerMargin equal the width of the Right part and the height of
            // the Bottom part. ContentMargin reserves 33f in the third slot.
            WindowSidePanelTopLeft = new Appearance
            {
                Control = new StyleCollection
                {
                    Default = new Style
                    {
                        Skin = new Skin
                        {
                            Type = SkinType.HorizontalBottomAttached,
                            Inner = new SkinPart(100f, 100f, "/mod/ui/windows/thin/elements/sidepanel/i"),
                            InnerMargin = new Padding(0f, 0f, 64f, 60f),
                            Right = new SkinPart(64f, 600f, "/mod/ui/windows/thin/elements/sidepanel/topleft/r"),
                            BottomRight = new SkinPart(64f, 60f, "/mod/ui/windows/thin/elements/sidepanel/topleft/br"),
                            Bottom = new SkinPart(360f, 60f, "/mod/ui/windows/thin/elements/sidepanel/topleft/b"),
                            ContentMargin = new Padding(0, 0, 33f, 0)
                        }
                    }
                }
            };

            // The 64f in InnerMargin equals the height of the Bottom part, and ContentMargin
            // reserves 33f in the last slot. Unlike the top-left panel, this one is not passed to
            // Scale.
            WindowSidePanelTop = new Appearance
            {
                Control = new StyleCollection
                {
                    Default = new Style
                    {
                        Skin = new Skin
                        {
                            Type = SkinType.HorizontalBottomAttached,
                            Inner = new SkinPart(100f, 100f, "/mod/ui/windows/thin/elements/sidepanel/i"),
                            InnerMargin = new Padding(0f, 0f, 0f, 64f),
                            Bottom = new SkinPart(600f, 64f, "/mod/ui/windows/thin/elements/sidepanel/top/b"),
                            ContentMargin = new Padding(0f, 0f, 0f, 33f)
                        }
                    }
                }
            };


            // Scaling happens only here, after all the clones above have been taken. WindowHeader,
            // every thin-border style except the plain dividers, and WindowSidePanelTopLeft are
            // scaled.
            WindowHeader.Scale(HD_DOWNSCALE);
            WindowThinBorder.Scale(HD_DOWNSCALE);
            WindowThinBorderWithFittings.Scale(HD_DOWNSCALE);
            WindowThinBorderWithBar.Scale(HD_DOWNSCALE);
            WindowThinBorderWithBarAndRivets.Scale(HD_DOWNSCALE);
            WindowThinBorderVerticalLine.Scale(HD_DOWNSCALE);
            WindowThinBorderGridLine.Scale(HD_DOWNSCALE);

            WindowThinBorderWithMinShadow.Scale(HD_DOWNSCALE);

            WindowSidePanelTopLeft.Scale(HD_DOWNSCALE);
        }

        /// <summary>
        /// The title bar is 32f tall with a bold 22-size font and 10f in the first Padding slot.
        /// Its Simple skin tints the gray label texture white at alpha 51. It is never scaled.
        /// </summary>
        private static void CreateTitles()
        {

            TitleSection = new Appearance
            {
                Control = new StyleCollection
                {
                    Default = new Style
                    {
                        Font = SongStd.Bold(22),
                        ForeColor = Colors.White,
                        Padding = new Padding(10f, 0f, 0f, 0f),
                        Size = new Size(0f, 32f),
                        Skin = new Skin()
                        {
                            Type = SkinType.Simple,
                            Inner = new SkinPart(Color.White.Alpha((byte)51), "mod/ui/backgrounds/label/gray")
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Builds the text buttons and HUD buttons, plus the four rivet icon buttons, each of which
        /// has only a Default style.
        /// </summary>
        private static void CreateButtons()
        {
            // The standard button uses a Cambria 18 font, a 200x50 size, and a 2f border with a
            // Transparent fill. Its states differ mainly in border color, and Disabled also dims
            // the text. Nothing here is scaled.
            StandardButton = new Appearance
            {
                Control = new StyleCollection()
            };
            StandardButton.Control.Default = new Style
            {
                BackColor = Color.Transparent,
                ForeColor = new Color(255, 184, 185, 172),
                Font = CambriaFontType.Regular(18f),
                Size = new Size(200f, 50f),
                Skin = Skin.CreateSimpleBorder(2f, new Color(255, 69, 69, 63), Color.Transparent)
            };
            // ContentMargin is set after construction on the Default skin only. The state skins
            // below are created without it.
            StandardButton.Control.Default.Skin.ContentMargin = new Padding(2f);
            StandardButton.Control.Highlight = new Style
            {
                Skin = Skin.CreateSimpleBorder(2f, new Color(255, 143, 144, 133), Color.Transparent)
            };
            StandardButton.Control.Pressed = new Style
            {
                Skin = Skin.CreateSimpleBorder(2f, new Color(255, 125, 53, 53), Color.Transparent)
            };
            StandardButton.Control.Disabled = new Style
            {
                ForeColor = new Color(255, 71, 71, 71),
                Skin = Skin.CreateSimpleBorder(2f, new Color(255, 49, 49, 49), Color.Transparent)
            };

            // Builds the same Default and Disabled styles that MakeHudButtonSmall(8f, 150, false)
            // would return: the gold border slices, white 28-size text, InnerMargin 0,
            // ContentMargin 8f, and no fixed Size.
            HudButton = new Appearance
            {
                Control = new StyleCollection()
            };
            HudButton.Control.Default = new Style
            {
                Skin = Skin.CreateSlicedTiled(16f, 16f, "/mod/ui/elements/buttons/goldborder/", false, -8f, -8f, false),
                ForeColor = Color.White,
                Font = SongStd.Regular(28f)
            };
            HudButton.Control.Default.Skin.InnerMargin = new Padding(0f);
            HudButton.Control.Default.Skin.ContentMargin = new Padding(8f);
            HudButton.Control.Disabled = new Style
            {
                Skin = Skin.CreateSlicedTiled(16f, 16f, "/mod/ui/elements/buttons/goldborder/", false, -8f, -8f, false),
                ForeColor = new Color(150, 150, 150)
            };
            HudButton.Control.Disabled.Skin.InnerMargin = new Padding(0f);
            HudButton.Control.Disabled.Skin.ContentMargin = new Padding(8f);

            // Chained assignment evaluates right to left, so all nine skin parts get the same
            // (150, 150, 150) tint. Together with the gray text, this dims the entire disabled
            // button, not just its label.
            Skin hudDisabledSkin = HudButton.Control.Disabled.Skin;
            hudDisabledSkin.Left.Tint = hudDisabledSkin.TopLeft.Tint = hudDisabledSkin.Top.Tint = hudDisabledSkin.TopRight.Tint =
                hudDisabledSkin.Right.Tint = hudDisabledSkin.BottomRight.Tint = hudDisabledSkin.Bottom.Tint =
                hudDisabledSkin.BottomLeft.Tint = hudDisabledSkin.Inner.Tint = new Color(150, 150, 150);

            HudButton.Scale(HD_DOWNSCALE);

            // Three variants of the small HUD button. The first gets a 240x80 size, 8f content
            // margin and tint 150. The second keeps 8f but has no fixed size and a much darker
            // disabled tint of 50. The third gets 240x80 with only a 2f content margin.
            HudButtonSmall = MakeHudButtonSmall(8f, 150, true);
            HudButtonSmallObviousDisabled = MakeHudButtonSmall(8f, 50, false);
            HudButtonSmallNoContentMargin = MakeHudButtonSmall(2f, 150, true);

            // The very large button uses Cambria bold 25 at 250x75, with a 1f border, a fill and a
            // 2f padding argument. Highlight and Disabled change the text and border color pair.
            // There is no Pressed state and no Scale call.
            HudButtonVeryLarge = new Appearance
            {
                Control = new StyleCollection()
            };
            HudButtonVeryLarge.Control.Default = new Style
            {
                BackColor = Color.Transparent,
                ForeColor = Colors.LightGray,
                Font = CambriaFontType.Bold(25f),
                Size = new Size(250f, 75f),
                Skin = Skin.CreateSimpleBorder(1f, Colors.LightGray, Colors.DarkGray, new Padding(2f))
            };
            HudButtonVeryLarge.Control.Highlight = new Style
            {
                ForeColor = Colors.DimWhite,
                Skin = Skin.CreateSimpleBorder(1f, Colors.DimWhite, Colors.DarkRed, new Padding(2f))
            };
            HudButtonVeryLarge.Control.Disabled = new Style
            {
                ForeColor = Colors.Gray,
                Skin = Skin.CreateSimpleBorder(1f, Colors.Gray, Colors.DarkGray, new Padding(2f))
            };

            // Follows the same pattern as HudButtonVeryLarge at 150x30, with a bold 20 font and a
            // different color set.
            ScreenButton = new Appearance
            {
                Control = new StyleCollection()
            };
            ScreenButton.Control.Default = new Style
            {
                BackColor = Color.Transparent,
                ForeColor = Colors.DimWhite,
                Font = CambriaFontType.Bold(20f),
                Size = new Size(150f, 30f),
                Skin = Skin.CreateSimpleBorder(1f, Colors.DarkRed, Colors.DimRed, new Padding(2f))
            };
            ScreenButton.Control.Highlight = new Style
            {
                ForeColor = Colors.White,
                Skin = Skin.CreateSimpleBorder(1f, Colors.DimRed, Colors.Red, new Padding(2f))
            };
            ScreenButton.Control.Disabled = new Style
            {
                ForeColor = Colors.Gray,
                Skin = Skin.CreateSimpleBorder(1f, Colors.Gray, Colors.DarkGray, new Padding(2f))
            };

            // The rivet buttons are single-texture Simple skins with only a Default style and no
            // Size, so state changes do not alter their look.
            ButtonPlus = new Appearance
            {
                Control = new StyleCollection
                {
                    Default = new Style
                    {
                        Skin = new Skin
                        {
                            Type = SkinType.Simple,
                            Inner = new SkinPart("/mod/ui/windows/thin/elements/buttons/rivet/plus")
                        }
                    }
                }
            };

            // ButtonMinus is the only rivet button that gets an InnerMargin, 4f around its
            // texture.
            ButtonMinus = new Appearance
            {
                Control = new StyleCollection
                {
                    Default = new Style
                    {
                        Skin = new Skin
                        {
                            Type = SkinType.Simple,
                            Inner = new SkinPart("/mod/ui/windows/thin/elements/buttons/rivet/minus"),
                            InnerMargin = new Padding(4f)
                        }
                    }
                }
            };

            ButtonUp = new Appearance
            {
                Control = new StyleCollection
                {
                    Default = new Style
                    {
                        Skin = new Skin
                        {
                            Type = SkinType.Simple,
                            Inner = new SkinPart("/mod/ui/windows/thin/elements/buttons/rivet/up")
                        }
                    }
                }
            };

            ButtonDown = new Appearance
            {
                Control = new StyleCollection
                {
                    Default = new Style
                    {
                        Skin = new Skin
                        {
                            Type = SkinType.Simple,
                            Inner = new SkinPart("/mod/ui/windows/thin/elements/buttons/rivet/down")
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Builds a new gold-bordered HUD button appearance on each call. contentMargin goes into
        /// both the Default and Disabled skins. tint sets the disabled text color and every
        /// disabled skin part to a gray of equal components. resize controls whether Default gets a
        /// 240x80 Size. The result is scaled before it is returned.
        /// </summary>
        private static Appearance MakeHudButtonSmall(float contentMargin, byte tint = 150, bool resize = true)
        {
            Appearance appearance = new Appearance
            {
                Control = new StyleCollection()
            };
            appearance.Control.Default = new Style
            {
                Skin = Skin.CreateSlicedTiled(16f, 16f, "/mod/ui/elements/buttons/goldborder/", false, -8f, -8f, false),
                ForeColor = Color.White,
                Font = SongStd.Regular(28f)
            };
            // Only the Default style gets the fixed size. Disabled never sets a Size.
            if (resize)
            {
                appearance.Control.Default.Size = new Size(240f, 80f);
            }
            appearance.Control.Default.Skin.InnerMargin = new Padding(0f);
            appearance.Control.Default.Skin.ContentMargin = new Padding(contentMargin);

            appearance.Control.Disabled = new Style
            {
                Skin = Skin.CreateSlicedTiled(16f, 16f, "/mod/ui/elements/buttons/goldborder/", false, -8f, -8f, false),
                ForeColor = new Color(tint, tint, tint)
            };
            appearance.Control.Disabled.Skin.InnerMargin = new Padding(0f);
            appearance.Control.Disabled.Skin.ContentMargin = new Padding(contentMargin);

            Skin disabledSkin = appearance.Control.Disabled.Skin;
            // The chain gives all nine parts the same gray, for example (50, 50, 50) when
            // HudButtonSmallObviousDisabled passes tint 50.
            disabledSkin.Left.Tint = disabledSkin.TopLeft.Tint = disabledSkin.Top.Tint = disabledSkin.TopRight.Tint =
                disabledSkin.Right.Tint = disabledSkin.BottomRight.Tint = disabledSkin.Bottom.Tint =
                disabledSkin.BottomLeft.Tint = disabledSkin.Inner.Tint = new Color(tint, tint, tint);

            appearance.Scale(HD_DOWNSCALE);
            return appearance;
        }

        /// <summary>
        /// Builds two background panels: a key-cap frame sliced from 4x4 textures, and a fly-out
        /// menu frame made only of solid colors.
        /// </summary>
        private static void CreateBackgrounds()
        {
            ControlKey = new Appearance
            {
                Control = new StyleCollection()
            };
            ControlKey.Control.Default = new Style
            {
                BackColor = Color.Transparent,
                Skin = Skin.CreateSlicedSimple(4f, 4f, "mod/ui/backgrounds/controlkey/", false)
            };

            FlyOutMenu = new Appearance
            {
                Control = new StyleCollection()
            };
            // Top and Bottom are Transparent, so only the 5x5 corners and the left and right edges
            // draw the frame color over the half-alpha Inner fill. Both margins use 5f in the
            // first and third Padding slots to match the drawn edges.
            FlyOutMenu.Control.Default = new Style
            {
                BackColor = Color.Transparent,
                Skin = new Skin
                {
                    Type = SkinType.Sliced,
                    TopLeft = new SkinPart(new Color(255, 29, 29, 29), 5f, 5f),
                    Top = new SkinPart(Color.Transparent),
                    TopRight = new SkinPart(new Color(255, 29, 29, 29), 5f, 5f),
                    Right = new SkinPart(new Color(255, 29, 29, 29), 5f, 5f),
                    BottomRight = new SkinPart(new Color(255, 29, 29, 29), 5f, 5f),
                    Bottom = new SkinPart(Color.Transparent),
                    BottomLeft = new SkinPart(new Color(255, 29, 29, 29), 5f, 5f),
                    Left = new SkinPart(new Color(255, 29, 29, 29), 5f, 5f),
                    Inner = new SkinPart(new Color(128, 16, 16, 16)),
                    InnerMargin = new Padding(5f, 0f, 5f, 0f),
                    ContentMargin = new Padding(5f, 0f, 5f, 0f)
                }
            };
        }

        /// <summary>
        /// The bar is a 2f border with a Transparent fill. ForeColor is its only other color, and
        /// ContentMargin is set to 2f after construction. It is not scaled.
        /// </summary>
        private static void CreateSmallHealthBar()
        {
            SmallHealthBar = new Appearance
            {
                Control = new StyleCollection()
            };
            SmallHealthBar.Control.Default = new Style
            {
                BackColor = Color.Transparent,
                ForeColor = new Color(255, 137, 52, 52),
                Skin = Skin.CreateSimpleBorder(2f, new Color(255, 29, 29, 29), Color.Transparent)
            };
            SmallHealthBar.Control.Default.Skin.ContentMargin = new Padding(2f);
        }

        /// <summary>
        /// Corner-marker styles draw only at the four corners. Textures are loaded through
        /// Assets.Get&lt;Material&gt; while the style is built, not by path later. The Small and
        /// Large styles also set every edge and the inner part to Transparent, while the Medium
        /// style leaves them unset.
        /// </summary>
        private static void CreateSelections()
        {
            SmallCornerIndicatorSelectionStyle = new Style
            {
                Skin = new Skin
                {
                    Type = SkinType.Sliced,
                    TopLeft = new SkinPart(new Color(255, 245, 245, 245), 24f, 24f, Assets.Get<Material>("mod/ui/selections/cornerindicator/small/tl")),
                    TopRight = new SkinPart(new Color(255, 245, 245, 245), 24f, 24f, Assets.Get<Material>("mod/ui/selections/cornerindicator/small/tr")),
                    BottomLeft = new SkinPart(new Color(255, 245, 245, 245), 24f, 24f, Assets.Get<Material>("mod/ui/selections/cornerindicator/small/bl")),
                    BottomRight = new SkinPart(new Color(255, 245, 245, 245), 24f, 24f, Assets.Get<Material>("mod/ui/selections/cornerindicator/small/br")),
                    Top = new SkinPart(Color.Transparent),
                    Bottom = new SkinPart(Color.Transparent),
                    Left = new SkinPart(Color.Transparent),
                    Right = new SkinPart(Color.Transparent),
                    Inner = new SkinPart(Color.Transparent)
                }
            };

            // Medium uses 13x13 corners tinted plain White, where Small and Large use 24x24
            // corners tinted (255, 245, 245, 245).
            MediumCornerIndicatorSelectionStyle = new Style
            {
                Skin = new Skin
                {
                    Type = SkinType.Sliced,
                    TopLeft = new SkinPart(Color.White, 13f, 13f, Assets.Get<Material>("mod/ui/selections/cornerindicator/medium/tl")),
                    TopRight = new SkinPart(Color.White, 13f, 13f, Assets.Get<Material>("mod/ui/selections/cornerindicator/medium/tr")),
                    BottomLeft = new SkinPart(Color.White, 13f, 13f, Assets.Get<Material>("mod/ui/selections/cornerindicator/medium/bl")),
                    BottomRight = new SkinPart(Color.White, 13f, 13f, Assets.Get<Material>("mod/ui/selections/cornerindicator/medium/br"))
                }
            };

            LargeCornerIndicatorSelectionStyle = new Style
            {
                Skin = new Skin
                {
                    Type = SkinType.Sliced,
                    TopLeft = new SkinPart(new Color(255, 245, 245, 245), 24f, 24f, Assets.Get<Material>("mod/ui/selections/cornerindicator/large/tl")),
                    TopRight = new SkinPart(new Color(255, 245, 245, 245), 24f, 24f, Assets.Get<Material>("mod/ui/selections/cornerindicator/large/tr")),
                    BottomLeft = new SkinPart(new Color(255, 245, 245, 245), 24f, 24f, Assets.Get<Material>("mod/ui/selections/cornerindicator/large/bl")),
                    BottomRight = new SkinPart(new Color(255, 245, 245, 245), 24f, 24f, Assets.Get<Material>("mod/ui/selections/cornerindicator/large/br")),
                    Top = new SkinPart(Color.Transparent),
                    Bottom = new SkinPart(Color.Transparent),
                    Left = new SkinPart(Color.Transparent),
                    Right = new SkinPart(Color.Transparent),
                    Inner = new SkinPart(Color.Transparent)
                }
            };

            // At rest the large selection is an invisible Simple skin with no content margin. On
            // Highlight it switches to the large corner-indicator style.
            LargeCornerIndicatorSelection = new Appearance
            {
                Control = new StyleCollection()
            };
            LargeCornerIndicatorSelection.Control.Default = new Style
            {
                BackColor = Color.Transparent,
                Skin = new Skin
                {
                    Type = SkinType.Simple,
                    Inner = new SkinPart(Color.Transparent),
                    ContentMargin = new Padding(0f)
                }
            };
            LargeCornerIndicatorSelection.Control.Highlight = LargeCornerIndicatorSelectionStyle;
            // The zero ContentMargin is written through Highlight after assignment, matching the
            // 0f ContentMargin of the Default skin.
            LargeCornerIndicatorSelection.Control.Highlight.Skin.ContentMargin = new Padding(0f);

            // The medium selection has the same layout, but its Default skin sets no ContentMargin
            // and no later line adjusts its Highlight style.
            MediumCornerIndicatorSelection = new Appearance
            {
                Control = new StyleCollection()
            };
            MediumCornerIndicatorSelection.Control.Default = new Style
            {
                Skin = new Skin
                {
                    Type = SkinType.Simple,
                    Inner = new SkinPart(Color.Transparent)
                }
            };
            MediumCornerIndicatorSelection.Control.Highlight = MediumCornerIndicatorSelectionStyle;
        }
    }
}
