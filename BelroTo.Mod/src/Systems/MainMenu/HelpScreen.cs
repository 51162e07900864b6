/*
 * Shows a full-screen image with a centred caption label on top. SetImage applies the image as the
 * skin of the _controls label, and UpdateSizeAndPosition lays it out. In normal mode, clicking the
 * image or the "Back" caption calls _system.MenuAction(false). In loading-screen mode the caption
 * reads "Loading" and no click handlers are attached.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Systems.MainMenu
{
    internal class HelpScreen : Control
    {
        private MainMenuSystem _system;
        private Label _controls;
        private Label _label;
        string currentImagePath;

        public HelpScreen(MainMenuSystem system, bool loadingScreen = false)
        {
            _system = system;

            _controls = new Label();
            _controls.ControlStyle = new Style();

            // The 16:9 ratio is divided by the screen ratio, so a 1024x768 screen gives about
            // 1.333 and an image width of 1365, while wider screens clamp to 1.
            float aspectCompensation = 1.7777778f / ((float) UI.Size.X / (float) UI.Size.Y);
            if (aspectCompensation < 1) aspectCompensation = 1;

            _controls.Size = new Size((int) ((float) UI.Size.X * aspectCompensation), UI.Size.Y);
            _controls.Position = new Point(0, 0);
            _controls.Anchor = AnchorStyle.Left | AnchorStyle.Bottom | AnchorStyle.Top | AnchorStyle.Right;
            if (!loadingScreen)
            {
                _controls.Click += (sender) => { BackClick(sender); };
            }

            _label = loadingScreen ? new Label() : new Label(Appearances.MediumCornerIndicatorSelection);
            _label.ForeColor = Sdk.Color.White;
            _label.Text = loadingScreen ? "Loading" : "Back";
            _label.Font = Appearances.SongStd.Regular(30);
            _label.Size = new Size(100, 50);
            // Centres the 100-pixel caption horizontally, so on a 1920-wide screen it sits at x
            // 910.
            _label.Position = new Point((UI.Size.X - 100) / 2, 50);
            _label.Anchor = AnchorStyle.Top;
            if (!loadingScreen)
            {
                _label.Click += (sender) => { BackClick(sender); };
            }

            Size = new Size(UI.Size.X, UI.Size.Y);
            Dock = DockStyle.Fill;
            Visible = false;

            Children.Add(_controls, _label);
        }

        private void BackClick(Control sender)
        {
            Game.Message("HelpScreen.BackClick");
            _system.MenuAction(false);
        }

	    /// <summary>
	    /// Requires SetImage to have run first, since currentImagePath is only assigned there.
	    /// </summary>
	    public void UpdateSizeAndPosition()
	    {
			float aspectCompensation = 1.7777778f / ((float)UI.Size.X / (float)UI.Size.Y);
			if (aspectCompensation < 1) aspectCompensation = 1;

			_controls.Size = new Size((int)((float)UI.Size.X * aspectCompensation), UI.Size.Y);
			if (this.currentImagePath.EndsWith("tutorial"))
			{
				// Centres the widened image by shifting it left by half its overflow: width 1365
				// on a 1024 screen gives x -170.
				_controls.Position = new Point(-(_controls.Size.Width - UI.Size.X) / 2, 0);
			}
			else
			{
				_controls.Position = new Point(0, 0);
			}
			_controls.Invalidate();
			_label.Invalidate();
	    }

        /// <summary>
        /// Stores the path before laying out, because UpdateSizeAndPosition chooses the image
        /// position from it.
        /// </summary>
        public void SetImage(string imagePath)
        {
	        currentImagePath = imagePath;
            _controls.ControlStyle = new Style { Skin = Skin.CreateSimple(imagePath) };

            UpdateSizeAndPosition();
        }
	}
}
