/*
 * Builds a test screen in which checkboxes and sliders drive the layout of one button inside a
 * resizable panel. The four anchor boxes combine into a flag value for the button's Anchor. The
 * six dock boxes act as a one-of-six group that sets the button's Dock. Two sliders scale the
 * panel's padding and the button's margin, and one box toggles the panel's visibility. Handlers
 * are wired after each box's starting state is set, so the starting anchor is applied by one
 * explicit call at the end, before the button joins the panel.
 */
using System;
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod.Gui1
{
    partial class GuiControlsTest
    {
		/// <summary>
		/// Reads UI.Size on every access, so each position below uses the UI size at the moment the
		/// screen is built.
		/// </summary>
		private static global::BelroTo.Sdk.Internals.Vector2Int UISize => global::BelroTo.Sdk.Internals.UI.Size;
		private void ShowDockAndAnchor()
		{
			// Removes whatever the previous test screen added, so this screen's controls do not
			// pile onto it.
			_gui.Children.Clear ();
			_showingSelection = false;

			float maxPadding = 20;
			float maxMargin = 20;

			var panel = SetupResizablePanel (null);
			var button = new Button (DefaultAppearances.Button);

			var anchorLeft = new CheckBox();
			var anchorTop = new CheckBox ();
			var anchorRight = new CheckBox ();
			var anchorBottom = new CheckBox ();

			var dockNone = new CheckBox ();
			var dockLeft = new CheckBox ();
			var dockTop = new CheckBox ();
			var dockRight = new CheckBox ();
			var dockBottom = new CheckBox ();
			var dockFill = new CheckBox ();
			// Guards against re-entry. When setDock changes the Checked state of the other dock
			// boxes, any CheckedChanged that fires calls setDock again with that box's style. The
			// guard makes those nested calls return at once. For example, checking Dock Left
			// unchecks Dock None, and the nested setDock(None) returns early, so Dock stays Left.
			bool settingDock = false;

			var containerPadding = new Slider ();
			var controlMargin = new Slider ();

			var containerVisible = new CheckBox ();

			// Rebuilds the anchor from all four boxes on every change rather than toggling one
			// flag. Left and Top checked gives Left | Top, and no box checked gives None.
			Action setAnchor = () => {
				AnchorStyle anchor = AnchorStyle.None;
				if (anchorLeft.Checked)
					anchor |= AnchorStyle.Left;
				if (anchorTop.Checked)
					anchor |= AnchorStyle.Top;
				if (anchorRight.Checked)
					anchor |= AnchorStyle.Right;
				if (anchorBottom.Checked)
					anchor |= AnchorStyle.Bottom;

				button.Anchor = anchor;
			};
			Action<DockStyle> setDock = dock => {
				if (settingDock)
					return;
				
				settingDock = true;
				// Leaves exactly the box that matches dock checked. Any change on a dock box,
				// including unchecking it, passes that box's own style.
				dockNone.Checked = dock == DockStyle.None;
				dockLeft.Checked = dock == DockStyle.Left;
				dockTop.Checked = dock == DockStyle.Top;
				dockRight.Checked = dock == DockStyle.Right;
				dockBottom.Checked = dock == DockStyle.Bottom;
				dockFill.Checked = dock == DockStyle.Fill;
				settingDock = false;

				// Only the outermost call reaches this line, because nested calls returned at the
				// guard.
				button.Dock = dock;

			};

			anchorLeft.Text = "Anchor Left";
			anchorLeft.Checked = true;
			// The anchor boxes stack upward from the bottom-left in 25-unit steps, at Y - 75
			// through Y - 150.
			anchorLeft.Position = new Point (50, UISize.Y - 75);
			anchorLeft.Size = new global::BelroTo.Sdk.Gui.Size (150, 25);
			anchorLeft.CheckedChanged += sender => setAnchor();
			_gui.Add (anchorLeft);
			anchorTop.Text = "Anchor Top";
			anchorTop.Checked = true;
			anchorTop.Position = new Point (50, UISize.Y - 100);
			anchorTop.Size = new global::BelroTo.Sdk.Gui.Size (150, 25);
			anchorTop.CheckedChanged += sender => setAnchor();
			_gui.Add (anchorTop);
			anchorRight.Text = "Anchor Right";
			anchorRight.Checked = false;
			anchorRight.Position = new Point (50, UISize.Y - 125);
			anchorRight.Size = new global::BelroTo.Sdk.Gui.Size (150, 25);
			anchorRight.CheckedChanged += sender => setAnchor();
			_gui.Add (anchorRight);
			anchorBottom.Text = "Anchor Bottom";
			anchorBottom.Checked = false;
			anchorBottom.Position = new Point (50, UISize.Y - 150);
			anchorBottom.Size = new global::BelroTo.Sdk.Gui.Size (150, 25);
			anchorBottom.CheckedChanged += sender => setAnchor();
			_gui.Add (anchorBottom);

			dockNone.Text = "Dock None";
			dockNone.Checked = true;
			// The dock boxes use the same 25-unit stacking, from X - 200, Y - 75 up to Y - 200.
			dockNone.Position = new Point (UISize.X - 200, UISize.Y - 75);
			dockNone.Size = new global::BelroTo.Sdk.Gui.Size (150, 25);
			dockNone.Anchor = AnchorStyle.Top | AnchorStyle.Right;
			dockNone.CheckedChanged += sender => setDock(DockStyle.None);
			_gui.Add (dockNone);
			dockLeft.Text = "Dock Left";
			dockLeft.Checked = false;
			dockLeft.Position = new Point (UISize.X - 200, UISize.Y - 100);
			dockLeft.Size = new global::BelroTo.Sdk.Gui.Size (150, 25);
			dockLeft.Anchor = AnchorStyle.Top | AnchorStyle.Right;
			dockLeft.CheckedChanged += sender => setDock(DockStyle.Left);
			_gui.Add (dockLeft);
			dockTop.Text = "Dock Top";
			dockTop.Checked = false;
			dockTop.Position = new Point (UISize.X - 200, UISize.Y - 125);
			dockTop.Size = new global::BelroTo.Sdk.Gui.Size (150, 25);
			dockTop.Anchor = AnchorStyle.Top | AnchorStyle.Right;
			dockTop.CheckedChanged += sender => setDock(DockStyle.Top);
			_gui.Add (dockTop);
			dockRight.Text = "Dock Right";
			dockRight.Checked = false;
			dockRight.Position = new Point (UISize.X - 200, UISize.Y - 150);
			dockRight.Size = new global::BelroTo.Sdk.Gui.Size (150, 25);
			dockRight.Anchor = AnchorStyle.Top | AnchorStyle.Right;
			dockRight.CheckedChanged += sender => setDock(DockStyle.Right);
			_gui.Add (dockRight);
			dockBottom.Text = "Dock Bottom";
			dockBottom.Checked = false;
			dockBottom.Position = new Point (UISize.X - 200, UISize.Y - 175);
			dockBottom.Size = new global::BelroTo.Sdk.Gui.Size (150, 25);
			dockBottom.Anchor = AnchorStyle.Top | AnchorStyle.Right;
			dockBottom.CheckedChanged += sender => setDock(DockStyle.Bottom);
			_gui.Add (dockBottom);
			dockFill.Text = "Dock Fill";
			dockFill.Checked = false;
			dockFill.Position = new Point (UISize.X - 200, UISize.Y - 200);
			dockFill.Size = new global::BelroTo.Sdk.Gui.Size (150, 25);
			dockFill.Anchor = AnchorStyle.Top | AnchorStyle.Right;
			dockFill.CheckedChanged += sender => setDock(DockStyle.Fill);
			_gui.Add (dockFill);

			var paddingLabel = new Label ();
			paddingLabel.Text = "Container Padding";
			paddingLabel.Size = new global::BelroTo.Sdk.Gui.Size (100, 25);
			paddingLabel.Position = new Point (UISize.X - 350, UISize.Y - 250);
			paddingLabel.Anchor = AnchorStyle.Top | AnchorStyle.Right;
			_gui.Add (paddingLabel);
			containerPadding.Size = new global::BelroTo.Sdk.Gui.Size (200, 25);
			containerPadding.Position = new Point (UISize.X - 250, UISize.Y - 250);
			containerPadding.Anchor = AnchorStyle.Top | AnchorStyle.Right;
			// The slider value is scaled by maxPadding. A Value of 0.5 gives new Padding(10).
			containerPadding.ValueChanged += sender => panel.Padding = new Padding(containerPadding.Value * maxPadding);
			_gui.Add (containerPadding);

			var marginLabel = new Label ();
			marginLabel.Text = "Control Margin";
			marginLabel.Size = new global::BelroTo.Sdk.Gui.Size (100, 25);
			marginLabel.Position = new Point (UISize.X - 350, UISize.Y - 275);
			marginLabel.Anchor = AnchorStyle.Top | AnchorStyle.Right;
			_gui.Add (marginLabel);
			controlMargin.Size = new global::BelroTo.Sdk.Gui.Size (200, 25);
			controlMargin.Position = new Point (UISize.X - 250, UISize.Y - 275);
			controlMargin.Anchor = AnchorStyle.Top | AnchorStyle.Right;
			// Scaled the same way as the padding, but the result is applied to the button's
			// Margin, not the panel.
			controlMargin.ValueChanged += sender => button.Margin = new Padding(controlMargin.Value * maxMargin);
			_gui.Add (controlMargin);

			containerVisible.Text = "Container Visible";
			containerVisible.Size = new global::BelroTo.Sdk.Gui.Size (200, 25);
			containerVisible.Position = new Point (UISize.X - 250, UISize.Y - 325);
			containerVisible.Anchor = AnchorStyle.Top | AnchorStyle.Right;
			containerVisible.Checked = true;
			// This hides or shows the panel, which holds the button.
			containerVisible.CheckedChanged += sender => panel.Visible = containerVisible.Checked;
			_gui.Add (containerVisible);

			// Checked was set before the handlers were attached, so no handler has run yet. This
			// call applies the starting Left | Top anchor. setDock is never called here, so the
			// button keeps its default Dock even though Dock None shows as checked.
			setAnchor ();
			button.Size = new global::BelroTo.Sdk.Gui.Size (100, 50);
			// Centers the button in the panel's current size. A 300 × 200 panel gives position
			// (100, 75).
			button.Position = new Point ((panel.Size.Width - button.Size.Width) / 2, (panel.Size.Height - button.Size.Height) / 2);
			// The button is added last, after its anchor, size and position are already set.
			panel.Children.Add (button);
		}
    }
}
