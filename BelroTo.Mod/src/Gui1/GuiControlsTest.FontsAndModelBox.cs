/*
 * Builds two test screens for the GUI controls test. Each screen empties the shared `_gui`, clears
 * `_showingSelection`, then creates controls and wires their events to closures. The fonts screen
 * has a sample label and checkbox columns that act as radio groups for font and alignment. It also
 * has sliders for size, offset and text colour, all sharing local variables captured by the
 * lambdas. The model box screen shows one model in the centre, with three buttons that rotate it
 * step by step.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Gui1 {
	partial class GuiControlsTest {
		/// <summary>
		/// Replaces whatever the GUI showed with a font playground; every control below lives only
		/// in locals captured by its event handlers.
		/// </summary>
		private void ShowFonts() {
			// Clearing first keeps controls from an earlier screen from piling up under the new
			// ones.
			_gui.Children.Clear();
			_showingSelection = false;

			Label fontTest = new Label();

			Slider fontSize = new Slider(DefaultAppearances.Slider);
			CheckBox fontDefault = new CheckBox(DefaultAppearances.CheckBox);
			CheckBox fontGondolaRegular = new CheckBox(DefaultAppearances.CheckBox);
			CheckBox fontGondolaBold = new CheckBox(DefaultAppearances.CheckBox);
			CheckBox fontCambriaRegular = new CheckBox(DefaultAppearances.CheckBox);
			CheckBox fontCambriaBold = new CheckBox(DefaultAppearances.CheckBox);
			CheckBox fontMyriadProRegular = new CheckBox(DefaultAppearances.CheckBox);
			CheckBox fontMyriadProBold = new CheckBox(DefaultAppearances.CheckBox);
			CheckBox fontSongStdRegular = new CheckBox(DefaultAppearances.CheckBox);
			CheckBox fontSongStdBold = new CheckBox(DefaultAppearances.CheckBox);
			CheckBox fontSongStdBoldItalic = new CheckBox(DefaultAppearances.CheckBox);
			// Re-entrancy flag for set_font_func: if assigning Checked on a box raises its
			// CheckedChanged, the nested call returns at once instead of recursing through the
			// whole group.
			bool set_font = false;
			CheckBox align_bottom = new CheckBox(DefaultAppearances.CheckBox);
			CheckBox align_middle = new CheckBox(DefaultAppearances.CheckBox);
			CheckBox align_top = new CheckBox(DefaultAppearances.CheckBox);
			bool set_align = false;

			// Makes the checkboxes behave like radio buttons: only boxes whose font type and style
			// match the arguments stay checked, then the sample font is rebuilt.
			var set_font_func = new System.Action<FontType, FontStyle>((fontType, fontStyle) =>
			{
				if(set_font) return;
				set_font = true;
				// The default box matches on font type alone, regardless of style.
				fontDefault.Checked = fontType == DefaultAppearances.FontType;
				fontGondolaRegular.Checked = fontType == Appearances.GondolaFontType && fontStyle == FontStyle.Regular;
				fontGondolaBold.Checked = fontType == Appearances.GondolaFontType && fontStyle == FontStyle.Bold;
				fontCambriaRegular.Checked = fontType == Appearances.CambriaFontType && fontStyle == FontStyle.Regular;
				fontCambriaBold.Checked = fontType == Appearances.CambriaFontType && fontStyle == FontStyle.Bold;
				fontMyriadProRegular.Checked = fontType == Appearances.MyriadProFontType && fontStyle == FontStyle.Regular;
				fontMyriadProBold.Checked = fontType == Appearances.MyriadProFontType && fontStyle == FontStyle.Bold;
				fontSongStdRegular.Checked = fontType == Appearances.SongStd && fontStyle == FontStyle.Regular;
				fontSongStdBold.Checked = fontType == Appearances.SongStd && fontStyle == FontStyle.Bold;
				fontSongStdBoldItalic.Checked = fontType == Appearances.SongStd && fontStyle == (FontStyle.Bold | FontStyle.Italic);
				// The new font takes the current slider size, so switching fonts keeps the chosen
				// size; for example, at slider 40, picking Cambria Bold gives a 40-sized Cambria
				// Bold.
				fontTest.Font = fontType.Create(fontSize.Value, fontStyle);
				set_font = false;
			});
			
			// Same radio pattern as set_font_func, guarded by set_align, for the three alignment
			// boxes.
			var set_alignment_func = new System.Action<Alignment>((alignment) =>
			{
				if(set_align) return;
				set_align = true;
				align_bottom.Checked = alignment == Alignment.Bottom;
				align_middle.Checked = alignment == Alignment.Middle;
				align_top.Checked = alignment == Alignment.Top;
				fontTest.TextAlign = alignment;
				set_align = false;
			});

			// Text
			fontTest.Text = "Test ghiW ,.123 Ö";
			fontTest.Size = new Sdk.Gui.Size(800, 150);
			fontTest.Position = new Sdk.Gui.Point(100, 100);
			fontTest.BackColor = Color.White;
			// Initial size 15 matches the slider's starting value and the "15" size label.
			fontTest.Font = DefaultAppearances.FontType.Regular(15);
			fontTest.TextSizing = TextSizing.Vertex;
			fontTest.TextAlign = Alignment.Bottom;

			_gui.Add(fontTest);

			float elem_width = 150;
			float elem_height = 25;

			// FontType
			fontDefault.Text = "Default";
			// Checked is set before a handler is attached, so no handler runs during setup.
			fontDefault.Checked = true;
			// Boxes stack up from the bottom edge in steps of one row height; this one sits 50
			// above UI.Size.Y, and the last, at factor 11, sits 275 above it.
			fontDefault.Position = new Sdk.Gui.Point(350, UI.Size.Y - elem_height*2);
			fontDefault.Size = new Sdk.Gui.Size(elem_width, elem_height);
			// The handler ignores the new Checked state, so unchecking a box still selects its
			// font and set_font_func marks it checked again.
			fontDefault.CheckedChanged += (sender) => set_font_func(DefaultAppearances.FontType, FontStyle.Regular);

			fontGondolaRegular.Text = "Gondola Regular";
			fontGondolaRegular.Position = new Sdk.Gui.Point(350, UI.Size.Y - elem_height*3);
			fontGondolaRegular.Size = new Sdk.Gui.Size(elem_width, elem_height);
			fontGondolaRegular.CheckedChanged += (sender) => set_font_func(Appearances.GondolaFontType, FontStyle.Regular);

			fontGondolaBold.Text = "Gondola Bold";
			fontGondolaBold.Position = new Sdk.Gui.Point(350, UI.Size.Y - elem_height*4);
			fontGondolaBold.Size = new Sdk.Gui.Size(elem_width, elem_height);
			fontGondolaBold.CheckedChanged += (sender) => set_font_func(Appearances.GondolaFontType, FontStyle.Bold);

			fontCambriaRegular.Text = "Cambria Regular";
			fontCambriaRegular.Position = new Sdk.Gui.Point(350, UI.Size.Y - elem_height*5);
			fontCambriaRegular.Size = new Sdk.Gui.Size(elem_width, elem_height);
			fontCambriaRegular.CheckedChanged += (sender) => set_font_func(Appearances.CambriaFontType, FontStyle.Regular);

			fontCambriaBold.Text = "Cambria Bold";
			fontCambriaBold.Position = new Sdk.Gui.Point(350, UI.Size.Y - elem_height*6);
			fontCambriaBold.Size = new Sdk.Gui.Size(elem_width, elem_height);
			fontCambriaBold.CheckedChanged += (sender) => set_font_func(Appearances.CambriaFontType, FontStyle.Bold);

			fontMyriadProRegular.Text = "Myriad Pro Regular";
			fontMyriadProRegular.Position = new Sdk.Gui.Point(350, UI.Size.Y - elem_height*7);
			fontMyriadProRegular.Size = new Sdk.Gui.Size(elem_width, elem_height);
			fontMyriadProRegular.CheckedChanged += (sender) => set_font_func(Appearances.MyriadProFontType, FontStyle.Regular);

			fontMyriadProBold.Text = "Myriad Pro Bold";
			fontMyriadProBold.Position = new Sdk.Gui.Point(350, UI.Size.Y - elem_height*8);
			fontMyriadProBold.Size = new Sdk.Gui.Size(elem_width, elem_height);
			fontMyriadProBold.CheckedChanged += (sender) => set_font_func(Appearances.MyriadProFontType, FontStyle.Bold);

			fontSongStdRegular.Text = "Song Std Regular";
			fontSongStdRegular.Position = new Sdk.Gui.Point(350, UI.Size.Y - elem_height*9);
			fontSongStdRegular.Size = new Sdk.Gui.Size(elem_width, elem_height);
			fontSongStdRegular.CheckedChanged += (sender) => set_font_func(Appearances.SongStd, FontStyle.Regular);

			fontSongStdBold.Text = "Song Std Bold";
			fontSongStdBold.Position = new Sdk.Gui.Point(350, UI.Size.Y - elem_height*10);
			fontSongStdBold.Size = new Sdk.Gui.Size(elem_width, elem_height);
			fontSongStdBold.CheckedChanged += (sender) => set_font_func(Appearances.SongStd, FontStyle.Bold);

			fontSongStdBoldItalic.Text = "Song Std Bold Italic";
			fontSongStdBoldItalic.Position = new Sdk.Gui.Point(350, UI.Size.Y - elem_height*11);
			fontSongStdBoldItalic.Size = new Sdk.Gui.Size(elem_width, elem_height);
			// Bold and Italic are combined as flags; set_font_func compares against the same
			// combination, so only this box matches it.
			fontSongStdBoldItalic.CheckedChanged += (sender) => set_font_func(Appearances.SongStd, FontStyle.Bold | FontStyle.Italic);

			_gui.Add(new Control[] {
				fontDefault,
				fontGondolaRegular,
				fontGondolaBold,
				fontCambriaRegular,
				fontCambriaBold,
				fontMyriadProRegular,
				fontMyriadProBold,
				fontSongStdRegular,
				fontSongStdBold,
				fontSongStdBoldItalic,
			});

			// Alignment
			align_top.Text = "Top";
			// Second column at x 550, using the same bottom-up row spacing as the font column.
			align_top.Position = new Sdk.Gui.Point(550, UI.Size.Y - elem_height*2);
			align_top.Size = new Sdk.Gui.Size(elem_width, elem_height);
			align_top.CheckedChanged += (sender) => set_alignment_func(Alignment.Top);

			align_middle.Text = "Middle";
			align_middle.Position = new Sdk.Gui.Point(550, UI.Size.Y - elem_height*3);
			align_middle.Size = new Sdk.Gui.Size(elem_width, elem_height);
			align_middle.CheckedChanged += (sender) => set_alignment_func(Alignment.Middle);

			align_bottom.Text = "Bottom";
			// Matches the label's initial Bottom alignment; it is set before the handler is
			// attached.
			align_bottom.Checked = true;
			align_bottom.Position = new Sdk.Gui.Point(550, UI.Size.Y - elem_height*4);
			align_bottom.Size = new Sdk.Gui.Size(elem_width, elem_height);
			align_bottom.CheckedChanged += (sender) => set_alignment_func(Alignment.Bottom);

			_gui.Add(new Control[] {
				align_top,
				align_middle,
				align_bottom,
			});

			// Sliders
			elem_height = 25;
			Label fontSizeLabel = new Label();
			fontSizeLabel.Text = "15";
			// A 50x25 label at x 260 sits just right of the slider, which spans x 50 to 250 (8
			// rows of 25).
			fontSizeLabel.Size = new Sdk.Gui.Size(elem_height*2, elem_height);
			fontSizeLabel.Position = new Sdk.Gui.Point(260, UI.Size.Y - elem_height*2);
			
			fontSize.Size = new Sdk.Gui.Size(elem_height*8, elem_height);
			fontSize.Position = new Sdk.Gui.Point(50, UI.Size.Y - elem_height*2);
			fontSize.Minimum = 1;
			fontSize.Maximum = 150;
			fontSize.Value = 15;
			fontSize.SmallChange = 1;
			fontSize.ValueChanged += (sender) => {
				// Resized keeps the current type and style and changes only the size, so the
				// selected font checkbox stays valid.
				fontTest.Font = fontTest.Font.Resized((sender as Slider).Value);
				fontSizeLabel.Text = (sender as Slider).Value.ToString();
			};

			Label fontOffsetHackLabel = new Label();
			fontOffsetHackLabel.Text = "0";
			fontOffsetHackLabel.Size = new Sdk.Gui.Size(elem_height*2, elem_height);
			fontOffsetHackLabel.Position = new Sdk.Gui.Point(260, UI.Size.Y - elem_height*3);

			Slider fontOffsetHack = new Slider(DefaultAppearances.Slider);
			fontOffsetHack.Size = new Sdk.Gui.Size(elem_height*8, elem_height);
			fontOffsetHack.Position = new Sdk.Gui.Point(50, UI.Size.Y - elem_height*3);
			// Symmetric range around 0, which is also the starting value shown in its label.
			fontOffsetHack.Minimum = -50;
			fontOffsetHack.Maximum = 50;
			fontOffsetHack.Value = 0;
			fontOffsetHack.SmallChange = 1;
			fontOffsetHack.ValueChanged += (sender) => {
				// Copies the slider value straight onto the label's HACK_FontOffset property.
				fontTest.HACK_FontOffset = (sender as Slider).Value;
				fontOffsetHackLabel.Text = (sender as Slider).Value.ToString();
			};
			
			Slider colorSlider = new Slider(DefaultAppearances.Slider);
			colorSlider.Size = new Sdk.Gui.Size(elem_height*8, elem_height);
			colorSlider.Position = new Sdk.Gui.Point(50, UI.Size.Y - elem_height*4);
			colorSlider.Minimum = 0;
			// The upper bound is the last valid index into Color.Colors, so the lookup in the
			// handler stays in range.
			colorSlider.Maximum = Color.Colors.Count - 1;
			// Starts at index 6, but ForeColor is only assigned from the slider once its value
			// changes.
			colorSlider.Value = 6;
			colorSlider.SmallChange = 1;
			// Snap 1 keeps the value on whole steps; the (int) cast in the handler truncates any
			// fraction.
			colorSlider.Snap = 1;
			colorSlider.ValueChanged += (sender) => fontTest.ForeColor = Color.Colors[(int) (sender as Slider).Value];

			_gui.Add(new Control[] { fontSizeLabel, fontSize, fontOffsetHackLabel, fontOffsetHack, colorSlider });
		}

		/// <summary>
		/// Swaps the screen for a ModelBox preview of one chest model with rotation buttons.
		/// </summary>
		private void ShowModelBox() {
			_gui.Children.Clear();
			_showingSelection = false;

			ModelBox modelBox = new ModelBox();
			modelBox.Size = new Sdk.Gui.Size(500, 500);
			// Loads the model by asset path; the box is 500x500 and centred by the Add overload
			// below.
			modelBox.Model = Assets.Get<Model>("/mod/props/Chests/Chest_Bronze/Chest_Bronze_Closed_01");
			_gui.Children.Add(modelBox, Alignment.Center);

			Button up = new Button(DefaultAppearances.Button);
			up.Text = "Up";
			up.Size = new Sdk.Gui.Size(100, 25);
			up.Position = new Sdk.Gui.Point(25, 25);
			up.Click += (sender) => {
				// Each click rotates by a further 0.1 on top of the current transform, and the
				// result is assigned back, so rotations accumulate.
				modelBox.Transform = modelBox.Transform.RotateUp(0.1f);
				// Posts the resulting transform as a game message after each step so its value can
				// be read.
				Game.Message(modelBox.Transform, uint.MaxValue);
			};

			Button right = new Button(DefaultAppearances.Button);
			right.Text = "Right";
			right.Size = new Sdk.Gui.Size(100, 25);
			// Buttons stack at 25-pixel steps, matching their 25 height, so they touch without
			// overlapping.
			right.Position = new Sdk.Gui.Point(25, 50);
			right.Click += (sender) => {
				modelBox.Transform = modelBox.Transform.RotateRight(0.1f);
				Game.Message(modelBox.Transform, uint.MaxValue);
			};

			Button forward = new Button(DefaultAppearances.Button);
			forward.Text = "Forward";
			forward.Size = new Sdk.Gui.Size(100, 25);
			forward.Position = new Sdk.Gui.Point(25, 75);
			forward.Click += (sender) => {
				modelBox.Transform = modelBox.Transform.RotateForward(0.1f);
				Game.Message(modelBox.Transform, uint.MaxValue);
			};

			_gui.Children.Add(new Control[] { up, right, forward });
		}
	}
}
