/*
 * Builds a fixed-size window for choosing a clan emblem: a colour-name label between previous/next
 * buttons, a square panel holding the emblem image between its own previous/next buttons, a title
 * and a request-link label. The view keeps no selection state of its own. Callers attach click
 * handlers through the four SetOn...Clicked methods, and those handlers push the chosen colour or
 * emblem back through SetColour and SetEmblem. SetColour writes a tint into the emblem's current
 * skin, and SetEmblem carries that tint onto each new style, so the colour survives emblem
 * changes.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace BelroTo.Mod
{
    public class ClanEmblemEditorView : Control
    {
        /// <summary>
        /// Creates and places every child control at fixed coordinates. It attaches no handlers, so
        /// the buttons do nothing until the SetOn...Clicked methods run, and the link label stays
        /// plain text until SetupLink is called.
        /// </summary>
        public ClanEmblemEditorView()
        {
            ControlStyle = Gui1.Appearances.WindowThinBorderWithBar;

            Size = new Size(497.676f, 640);
            ContentMargin = new Padding(0);
            Anchor = AnchorStyle.BOTTOM | AnchorStyle.LEFT;


            // Shows the current colour name; it starts with placeholder text that SetColour
            // replaces.
            BackgroundColourLabel = new Label()
            {
                Size = new Size(160, 75),
                Position = new Point(171.088f, 73.5f),
                Anchor = AnchorStyle.TOP,
                Text = "RED",
                Font = Gui1.Appearances.SongStd.Regular(20),
                ForeColor = new Color(255, 255, 255, 255),
                TextSizing = TextSizing.FIXED,
                TextAlign = Alignment.MIDDLE_CENTER
            };
            Children.Add(BackgroundColourLabel);



            // The two background buttons sit on either side of BackgroundColourLabel. This one
            // spans x 120.676 to 170.676, just left of the label's start at 171.088, and the next
            // button starts at 330.676, at the label's right edge of 331.088.
            BackgroundPreviousButton = new Button(Gui1.Appearances.HudButtonSmall)
            {
                Size = new Size(50, 61),
                Position = new Point(120.676f, 82.5f),
                Anchor = AnchorStyle.TOP | AnchorStyle.LEFT,
                Text = "<",
                Font = Gui1.Appearances.SongStd.Regular(30),
                ForeColor = new Color(255, 255, 255, 255),
                TextSizing = TextSizing.FIXED,
                TextAlign = Alignment.MIDDLE_CENTER
            };
            Children.Add(BackgroundPreviousButton);


            BackgroundNextButton = new Button(Gui1.Appearances.HudButtonSmall)
            {
                Size = new Size(50, 61),
                Position = new Point(330.676f, 82.5f),
                Anchor = AnchorStyle.TOP | AnchorStyle.LEFT,
                Text = ">",
                Font = Gui1.Appearances.SongStd.Regular(30),
                ForeColor = new Color(255, 255, 255, 255),
                TextSizing = TextSizing.FIXED,
                TextAlign = Alignment.MIDDLE_CENTER
            };
            Children.Add(BackgroundNextButton);


            // Square panel the emblem is drawn on; with empty text, only its background and its
            // child show.
            BackgroundColour = new Label()
            {
                Size = new Size(331, 331),
                Position = new Point(85.088f, 217.5f),
                Anchor = AnchorStyle.TOP,
                
                Text = "",
                Font = Gui1.Appearances.SongStd.Regular(12),
                ForeColor = new Color(255, 0, 0, 0),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.FIXED,
                TextAlign = Alignment.TOP_LEFT
            };
            Children.Add(BackgroundColour);

            // The emblem is a child of the square panel, so its position is relative to that
            // panel: the same 331 by 331 size, shifted up by 5. Its initial style supplies the
            // skin whose tint SetColour later changes.
            Emblem = new Label()
            {
                Size = new Size(331, 331),
                Position = new Point(0, -5),
                Anchor = AnchorStyle.TOP,
                ControlStyle = new Style() { Skin = Skin.CreateSimple("/mod/ui/heraldry/emblems/crest_1_a") },
            };
            BackgroundColour.Children.Add(Emblem);

            // The emblem buttons sit outside the square: this one spans 29.676 to 79.676 and the
            // next button starts at 420.676, around the panel's span of 85.088 to 416.088.
            EmblemPreviousButton = new Button(Gui1.Appearances.HudButtonSmall)
            {
                Size = new Size(50, 60),
                Position = new Point(29.676f, 367.5f),
                Anchor = AnchorStyle.TOP | AnchorStyle.LEFT,
                Text = "<",
                Font = Gui1.Appearances.SongStd.Regular(30),
                ForeColor = new Color(255, 255, 255, 255),
                TextSizing = TextSizing.FIXED,
                TextAlign = Alignment.MIDDLE_CENTER
            };
            Children.Add(EmblemPreviousButton);


            EmblemNextButton = new Button(Gui1.Appearances.HudButtonSmall)
            {
                Size = new Size(50, 60),
                Position = new Point(420.676f, 367.5f),
                Anchor = AnchorStyle.TOP | AnchorStyle.LEFT,
                Text = ">",
                Font = Gui1.Appearances.SongStd.Regular(30),
                ForeColor = new Color(255, 255, 255, 255),
                TextSizing = TextSizing.FIXED,
                TextAlign = Alignment.MIDDLE_CENTER
            };
            Children.Add(EmblemNextButton);

            Title = new Label() 
            {
                Size = new Size(200, 23),
                Position = new Point(151.088f, 602.5f),
                Anchor = AnchorStyle.TOP,
                Text = "CLAN EMBLEM",
                Font = Gui1.Appearances.SongStd.Regular(20),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.FIXED,
                TextAlign = Alignment.MIDDLE_LEFT
            };
            Children.Add(Title);

            // Starts with plain wording; SetupLink later rewrites the "click here" part and adds
            // the click action.
            CustomEmblemLink = new Label()
            {
                Size = new Size(331, 23),
                Position = new Point(85.088f, 31.5f),
                Anchor = AnchorStyle.TOP,
                Text = "To request emblems, please click here",
                Font = Gui1.Appearances.SongStd.Regular(20),
                ForeColor = new Color(255, 255, 255, 255),
                BackColor = new Color(0, 255, 255, 255),
                TextSizing = TextSizing.FIXED,
                TextAlign = Alignment.MIDDLE_LEFT
            };
            Children.Add(CustomEmblemLink);
        }

        /// <summary>
        /// Kept as fields so the setter and update methods below can reach the controls after
        /// construction.
        /// </summary>
        private Label BackgroundColourLabel;
        private Button BackgroundPreviousButton;
        private Button BackgroundNextButton;

        private Label BackgroundColour;
        private Label Emblem;

        private Button EmblemPreviousButton;
        private Button EmblemNextButton;

        private Label Title;
        private Label CustomEmblemLink;

        /// <summary>
        /// Records the handlers attached to this button's Click. An event cannot be enumerated from
        /// outside its owner, so this list is what lets the setter detach exactly what it attached.
        /// </summary>
        private List<ControlEventHandler> BackgroundPreviousButtonEventHandlers = new List<ControlEventHandler>();
        /// <summary>
        /// With removeAllExisting true (the default), every tracked handler is detached before the
        /// new one is added, so passing null clears the button. With false, only an earlier copy of
        /// the same handler is detached, so it is never attached twice. Example: set a, then add b
        /// with false, then add a again with false; a is removed and re-added, so it now runs after
        /// b.
        /// </summary>
        public void SetOnBackgroundPreviousButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var existing in BackgroundPreviousButtonEventHandlers)
                    BackgroundPreviousButton.Click -= existing;

                BackgroundPreviousButtonEventHandlers.Clear();
            }
            else
            {
                if (BackgroundPreviousButtonEventHandlers.Contains(handler))
                {
                    BackgroundPreviousButton.Click -= handler;
                    BackgroundPreviousButtonEventHandlers.Remove(handler);
                }
            }

            // Null is never stored, so the Contains check above can never match null.
            if (handler != null)
            {
                BackgroundPreviousButton.Click += handler;
                BackgroundPreviousButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Same rules as the background previous setter, applied to the background next button.
        /// </summary>
        private List<ControlEventHandler> BackgroundNextButtonEventHandlers = new List<ControlEventHandler>();
        public void SetOnBackgroundNextButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var existing in BackgroundNextButtonEventHandlers)
                    BackgroundNextButton.Click -= existing;

                BackgroundNextButtonEventHandlers.Clear();
            }
            else
            {
                if (BackgroundNextButtonEventHandlers.Contains(handler))
                {
                    BackgroundNextButton.Click -= handler;
                    BackgroundNextButtonEventHandlers.Remove(handler);
                }
            }

            if (handler != null)
            {
                BackgroundNextButton.Click += handler;
                BackgroundNextButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Same rules as the background previous setter, applied to the emblem previous button.
        /// </summary>
        private List<ControlEventHandler> EmblemPreviousButtonEventHandlers = new List<ControlEventHandler>();
        public void SetOnEmblemPreviousButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var existing in EmblemPreviousButtonEventHandlers)
                    EmblemPreviousButton.Click -= existing;

                EmblemPreviousButtonEventHandlers.Clear();
            }
            else
            {
                if (EmblemPreviousButtonEventHandlers.Contains(handler))
                {
                    EmblemPreviousButton.Click -= handler;
                    EmblemPreviousButtonEventHandlers.Remove(handler);
                }
            }

            if (handler != null)
            {
                EmblemPreviousButton.Click += handler;
                EmblemPreviousButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Same rules as the background previous setter, applied to the emblem next button.
        /// </summary>
        private List<ControlEventHandler> EmblemNextButtonEventHandlers = new List<ControlEventHandler>();
        public void SetOnEmblemNextButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var existing in EmblemNextButtonEventHandlers)
                    EmblemNextButton.Click -= existing;

                EmblemNextButtonEventHandlers.Clear();
            }
            else
            {
                if (EmblemNextButtonEventHandlers.Contains(handler))
                {
                    EmblemNextButton.Click -= handler;
                    EmblemNextButtonEventHandlers.Remove(handler);
                }
            }

            if (handler != null)
            {
                EmblemNextButton.Click += handler;
                EmblemNextButtonEventHandlers.Add(handler);
            }
        }

        public void SetupLink()
        {
            // Inserts a marker character, the colour's value in hex and a second marker before
            // "click here", leaving those words in place. Because "click here" remains, each
            // further call inserts the prefix again and adds one more click handler.
            CustomEmblemLink.Text = CustomEmblemLink.Text.Replace("click here", "\uE000" + new Color(51, 102, 187).Value.ToString("X") + "\uE000" + "click here");
            // A click anywhere on the label opens the request address with shell execution, so the
            // system's default handler for that address receives it.
            CustomEmblemLink.Click += (c) =>
            {
                var process = new System.Diagnostics.Process();
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.FileName = "https://emblems.example/request";
                process.Start();
            };
        }

        public void SetColour(Color c, string name)
        {
            // The name changes only the label text. The colour is applied to the emblem's skin
            // tint, not to the square panel's background.
            BackgroundColourLabel.Text = name;
            Emblem.ControlStyle.Skin.Inner.Tint = c.Alpha(1);

            // this forces a re-render
            var cs = Emblem.ControlStyle;
            Emblem.ControlStyle = null;
            Emblem.ControlStyle = cs;
        }

        public void SetEmblem(Style s)
        {
            // A null style hides the emblem but keeps its previous style. SetColour still tints
            // that hidden style, and a later non-null call makes the emblem visible again.
            if (s == null)
            {
                Emblem.Visible = false;
                return;
            }

            // The tint is read before the style swap and written into the new style's skin. This
            // keeps the last colour from SetColour across emblem changes, and the skin that gets
            // modified is the one reached through the passed Style.
            var tint = Emblem.ControlStyle.Skin.Inner.Tint;
            Emblem.ControlStyle = s;
            Emblem.ControlStyle.Skin.Inner.Tint = tint;   
            Emblem.Visible = true;
        }
    }
}
