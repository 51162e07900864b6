/*
 * Builds two main-menu pieces. ClientMessages downloads message text from the master server while
 * it is being constructed and lays out one label per line plus a close button. It shows itself
 * only when the text's hash differs from the one saved for the current server type; otherwise it
 * asks the main menu for the build notes button, and any exception leaves it hidden.
 * ControlsOptionsScreen fills the base options panel with toggles and sliders bound to
 * ManualConfig.MyConfig and saves the config on Back or Apply.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using BelroTo.Common;
using BelroTo.Mod;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Gui1;
using BelroTo.Mod.Systems;
using BelroTo.Mod.Systems.MainMenu;
using System.Net.Http;
using System.Net;


namespace BelroTo.Mod.Systems.MainMenu
{
    class ClientMessages : Control
    {
        /// <summary>
        /// Set only when the downloaded text's hash differs from the saved hash for this server
        /// type.
        /// </summary>
        public bool IsNewBuild = false;
        FlowLayoutPanel _content;
        Button _closeButton;
        /// <summary>
        /// True once non-empty text has been laid out; an exception later in FillContents still
        /// hides the control with this already set.
        /// </summary>
        public bool Initialized { get; private set; }
        /// <summary>
        /// Only the setter is public, so Border is 0 throughout construction, including
        /// FillContents; a value set afterwards first takes effect in GuiSizeChanged.
        /// </summary>
        public float Border { get; set; }
        public ClientMessages()
        {
            ControlStyle = Appearances.WindowThinBorderWithBar;
            Anchor = AnchorStyle.Right | AnchorStyle.Bottom;
            Size = new Size(UI.Size.X, UI.Size.Y / 2 + 100);
            // Keeps the right edge Border in from the UI's right edge and the top at Border.
            Position = new Point(UI.Size.X - Size.Width - Border, Border);
            Padding = new Padding(30, 50, 15, 25); // To suit decorative borders
            Visible = false;

            // The download here is synchronous, so the constructor waits for the reply or for the
            // timeout.
            FillContents();
        }

        public void GuiSizeChanged()
        {
            // Resizes to half the UI width and height, unlike the constructor's full width and
            // half height plus 100.
            Size = new Size(UI.Size.X / 2, UI.Size.Y / 2);
            Position = new Point(UI.Size.X - Size.Width - Border, Border);
        }

        class MyWebClient : System.Net.WebClient
        {
            protected override WebRequest GetWebRequest(Uri uri)
            {
                WebRequest w = base.GetWebRequest(uri);
                // WebRequest.Timeout is in milliseconds, so a slow or unreachable server throws
                // after about one second, and the catch in FillContents hides the control.
                w.Timeout = 1000; // 1 seconds for timeout
                return w;
            }
        }

        private void FillContents()
        {
            try
            {
                var webClient = new MyWebClient();
                webClient.Proxy = null;
                _content = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, Size = new Size(Size.Width - Border, Size.Height - (Border * 4)), WidthTransform = DimensionTransform.Set, Dock = DockStyle.Top };
                // The request URL is the master address plus the message endpoint, with the game's
                // release version as a query parameter.
                string result = webClient.DownloadString(ManualConfig.MyConfig.MasterAddress + "/api/MenuMessage/GetMessageText?version=" + Game.ReleaseVersion);
                // An empty reply adds nothing, leaves Initialized false and the control hidden,
                // and does not show the build notes button.
                if (!string.IsNullOrEmpty(result))
                {
                    string[] textArray = result.Split('\n');
                    foreach (var line in textArray)
                    {
                        // Make the label
                        Label lineLabel = new Label { Font = Appearances.SongStd.Regular(20), TextSizing = TextSizing.Grow, Text = line, Size = new Size(Size.Width - Border, 20), ForeColor = Colors.DimWhite, TextAlign = Alignment.Left };
                        // Each '\n'-separated piece becomes its own label, stacked top-down with
                        // 10 pixels above it; a trailing newline yields an empty last label.
                        _content.Children.Add(lineLabel, Alignment.Left, new Padding(0, 10, 0, 0));
                    }
                    Children.Add(_content);

                    _closeButton = new Button(Appearances.HudButtonSmall) { Text = "X", Size = new Size(50, 50), Position = new Point(Size.Width - 65, Size.Height - 75), Anchor = AnchorStyle.Right | AnchorStyle.Top };
                    _closeButton.Click += (c) =>
                    {
                        // Hide this control, and show the build notes button
                        Visible = false;
                        // Closing reaches the same end state as text that was already seen: the
                        // message is hidden and the build notes button is shown.
                        My.MainMenu.ShowBuildNotesButton();
                    };
                    Children.Add(_closeButton);

                    Initialized = true;

                    // The server type enum indexes the per-server hash array; an out-of-range
                    // value throws and lands in the catch.
                    int serverType = (int)My.MasterServer.GetServerType();
                    // Only one int hash per server type is kept. New text is marked, its hash is
                    // saved at once so later comparisons match, and the message is shown.
                    if (ManualConfig.MyConfig.LastBuildNotesHashByServer[serverType] != result.GetHashCode())
                    {
                        IsNewBuild = true;
                        ManualConfig.MyConfig.LastBuildNotesHashByServer[serverType] = result.GetHashCode();
                        ManualConfig.SaveConfig();
                        Visible = true;
                    }
                    else
                        My.MainMenu.ShowBuildNotesButton();
                }
            }
            catch
            {
                // Fail silently and don't display 
                Visible = false;
            }
        }
    }

    /// <summary>
    /// The options page for input and camera settings. Each row writes into MyConfig, and this
    /// screen calls SaveConfig on Back or Apply.
    /// </summary>
    class ControlsOptionsScreen : BaseOptionsScreen
    {
        public ControlsOptionsScreen(MainMenuSystem system)
            : base(system, "Controls")
        {
        }

        protected override void AddOptions()
        {
            // Each row gets a label, a lambda that writes the new value into MyConfig and a lambda
            // that reads the current value back.
            Panel.Children.Add(CreateBoolOptionPanel("Stance lock toggle", (b) => ManualConfig.MyConfig.StanceLockToggle = b, () => ManualConfig.MyConfig.StanceLockToggle));
            Panel.Children.Add(CreateBoolOptionPanel("Stance locked by default", (b) => ManualConfig.MyConfig.StanceLockedDefault = b, () => ManualConfig.MyConfig.StanceLockedDefault));
            // In every slider call the numbers come low, high, a value between them, then a small
            // increment, for example 1, 100, 15 and 1 for the dead zone.
            Panel.Children.Add(CreateFloatSliderPanel("Stance dead zone", 1.0f, 100.0f, 15.0f, (f) => ManualConfig.MyConfig.StanceChangeDeadZone = f, () => ManualConfig.MyConfig.StanceChangeDeadZone, 1f));
            Panel.Children.Add(CreateBoolOptionPanel("Invert lmb action X", (b) => ManualConfig.MyConfig.InvertAttackDirectionX = b, () => ManualConfig.MyConfig.InvertAttackDirectionX));
            Panel.Children.Add(CreateBoolOptionPanel("Invert lmb action Y", (b) => ManualConfig.MyConfig.InvertAttackDirectionY = b, () => ManualConfig.MyConfig.InvertAttackDirectionY));
            Panel.Children.Add(CreateBoolOptionPanel("Invert rmb action X", (b) => ManualConfig.MyConfig.InvertBlockDirectionX = b, () => ManualConfig.MyConfig.InvertBlockDirectionX));
            Panel.Children.Add(CreateBoolOptionPanel("Invert rmb action Y", (b) => ManualConfig.MyConfig.InvertBlockDirectionY = b, () => ManualConfig.MyConfig.InvertBlockDirectionY));
            Panel.Children.Add(CreateFloatSliderPanel("Camera sensitivity", 0.1f, 0.6f, 0.3f, (f) => ManualConfig.MyConfig.CameraSensitivity = f, () => ManualConfig.MyConfig.CameraSensitivity, 0.01f));
            Panel.Children.Add(CreateFloatSliderPanel("Aiming Camera sensitivity", 0.0f, 1.5f, 0.75f, (f) => ManualConfig.MyConfig.AimingCameraSensitivity = f, () => ManualConfig.MyConfig.AimingCameraSensitivity, 0.01f));
            // Distance, offsets and tilt are written through MyConfig setter methods instead of
            // direct field writes; the offsets read back the X and Y parts of CameraOffset.
            Panel.Children.Add(CreateFloatSliderPanel("Camera Distance", 1.0f, 5.0f, 2.0f, (f) => ManualConfig.MyConfig.SetCameraDistance(f), () => ManualConfig.MyConfig.CameraDistance, 0.1f));
            Panel.Children.Add(CreateFloatSliderPanel("Camera offset X", -1.0f, 1.0f, 0.0f, (f) => ManualConfig.MyConfig.SetCameraOffsetX(f), () => ManualConfig.MyConfig.CameraOffset.X, 0.02f));
            Panel.Children.Add(CreateFloatSliderPanel("Camera offset Y", 0.0f, 1.5f, 0.35f, (f) => ManualConfig.MyConfig.SetCameraOffsetY(f), () => ManualConfig.MyConfig.CameraOffset.Y, 0.02f));
            Panel.Children.Add(CreateFloatSliderPanel("Camera Tilt", -15.0f, 15.0f, 0.0f, (f) => ManualConfig.MyConfig.SetCameraTilt(f), () => ManualConfig.MyConfig.CameraTilt, 1f));
            Panel.Children.Add(CreateBoolOptionPanel("Invert camera horizontally", (b) => ManualConfig.MyConfig.InvertCameraDirectionX = b, () => ManualConfig.MyConfig.InvertCameraDirectionX));
            Panel.Children.Add(CreateBoolOptionPanel("Invert camera vertically", (b) => ManualConfig.MyConfig.InvertCameraDirectionY = b, () => ManualConfig.MyConfig.InvertCameraDirectionY));
            Panel.Children.Add(CreateBoolOptionPanel("Sprint Toggle", (b) => ManualConfig.MyConfig.SprintToggle = b, () => ManualConfig.MyConfig.SprintToggle));
            Panel.Children.Add(CreateFloatSliderPanel("FOV (Field of View)", 45.0f, 90.0f, 75.0f, val => ManualConfig.MyConfig.CameraFieldOfView = val, () => ManualConfig.MyConfig.CameraFieldOfView, 1.0f));
            Panel.Children.Add(CreateFloatSliderPanel("First Person FOV", 50.0f, 120.0f, 75.0f, val => ManualConfig.MyConfig.FirstPersonFieldOfView = val, () => ManualConfig.MyConfig.FirstPersonFieldOfView, 1.0f));
        }

        protected override void BackClick(Control sender)
        {
            // Saves before handing control to the owning system's OptionsAction.
            ManualConfig.SaveConfig();
            System.OptionsAction();
        }

        protected override void ApplyClick(Control sender)
        {
            // Apply only saves.
            ManualConfig.SaveConfig();
        }
    }

}
