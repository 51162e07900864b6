/*
 * Builds an interactive test page for a flow layout panel and fills it with sample children so
 * that changes to the layout can be seen. Eight checkboxes choose the flow direction through a
 * shared setFlow lambda and a settingFlow flag, which together keep exactly one box checked. Two
 * groups of radio boxes set the panel's WidthTransform and HeightTransform. Four sliders all call
 * adjustMargin, which writes one margin to every child. All state is held in locals captured by
 * the lambdas, so each call to ShowFlowLayout builds the page again from nothing.
 */
using System;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Gui1
{
    partial class GuiControlsTest
    {
        /// <summary>
        /// Clears the GUI first and then rebuilds it, so any controls from the previously shown
        /// page are discarded before this page's controls are added.
        /// </summary>
        private void ShowFlowLayout()
        {
            _gui.Children.Clear();
            _showingSelection = false;
            // Scale for the margin sliders: a side's margin is its slider Value times 20, so a
            // slider at 0.5 gives a margin of 10.
            const float maxMargin = 20.0f;
            // The panel starts in LeftToRight, which matches the checkbox that is checked first
            // below.
            var panel = SetupResizableFlowLayoutPanel(FlowDirection.LeftToRight);

            // Declared before setFlow so the lambda can capture them; their text, position and
            // handlers are set further down.
            var flowLeftToRight = new CheckBox();
            var flowRightToLeft = new CheckBox();
            var flowTopDown = new CheckBox();
            var flowBottomUp = new CheckBox();
            var flowLeftToRightNoWrap = new CheckBox();
            var flowRightToLeftNoWrap = new CheckBox();
            var flowTopDownNoWrap = new CheckBox();
            var flowBottomUpNoWrap = new CheckBox();

            // Re-entrancy guard for setFlow, captured by the lambda and shared across all eight
            // checkbox handlers.
            var settingFlow = false;
            var marginTop = new Slider();
            var marginBottom = new Slider();
            var marginLeft = new Slider();
            var marginRight = new Slider();

            // Sets Checked on all eight boxes so only the one matching flow stays on. If setting
            // Checked raises CheckedChanged, each nested setFlow call sees settingFlow true and
            // returns, so only the outer call's direction is applied. FlowDirection is assigned
            // last, after the guard is cleared.
            Action<FlowDirection> setFlow = flow =>
            {
                if (settingFlow)
                    return;
                settingFlow = true;
                flowLeftToRight.Checked = flow == FlowDirection.LeftToRight;
                flowRightToLeft.Checked = flow == FlowDirection.RightToLeft;
                flowTopDown.Checked = flow == FlowDirection.TopDown;
                flowBottomUp.Checked = flow == FlowDirection.BottomUp;
                flowLeftToRightNoWrap.Checked = flow == FlowDirection.LeftToRightNoWrap;
                flowRightToLeftNoWrap.Checked = flow == FlowDirection.RightToLeftNoWrap;
                flowTopDownNoWrap.Checked = flow == FlowDirection.TopDownNoWrap;
                flowBottomUpNoWrap.Checked = flow == FlowDirection.BottomUpNoWrap;
                settingFlow = false;
                panel.FlowDirection = flow;
            };

            Action<DimensionTransform> setWidthTransform = transform =>
            {
                panel.WidthTransform = transform;
            };

            Action<DimensionTransform> setHeightTransform = transform =>
            {
                panel.HeightTransform = transform;
            };

            // Reads all four sliders on every call, so moving one slider also rewrites the other
            // three sides. The same Padding is applied to whichever children are in the panel at
            // that moment, labels included. For example, left 0.25 and the others 0 gives
            // Padding(5, 0, 0, 0).
            Action adjustMargin = () =>
            {
                foreach (var child in panel.Children)
                {
                    // Arguments go in the order left, top, right, bottom, following the slider
                    // each one reads.
                    child.Margin = new Padding(
                        marginLeft.Value * maxMargin,
                        marginTop.Value * maxMargin,
                        marginRight.Value * maxMargin,
                        marginBottom.Value * maxMargin
                    );
                }
            };

            flowLeftToRight.Text = "Flow LeftToRight";
            // Checked is set before the handler is attached, so this initial state does not call
            // setFlow.
            flowLeftToRight.Checked = true;
            // The checkboxes stack upward from 75 above the bottom edge in steps of 25, equal to
            // their height. The last one sits at Y - 250.
            flowLeftToRight.Position = new Point(50, UI.Size.Y - 75);
            flowLeftToRight.Size = new Size(150, 25);
            // The handler ignores the sender's new state, so even unchecking this box calls
            // setFlow(LeftToRight). That checks it again, which stops the user from leaving no
            // direction selected.
            flowLeftToRight.CheckedChanged += sender =>
            {
                setFlow(FlowDirection.LeftToRight);
            };
            _gui.Add(flowLeftToRight);

            flowRightToLeft.Text = "Flow RightToLeft";
            // Cleared before the handler is attached, so no setFlow call happens during setup.
            flowRightToLeft.Checked = false;
            flowRightToLeft.Position = new Point(50, UI.Size.Y - 100);
            flowRightToLeft.Size = new Size(150, 25);

            flowRightToLeft.CheckedChanged += sender =>
            {
                setFlow(FlowDirection.RightToLeft);
            };
            _gui.Add(flowRightToLeft);

            flowTopDown.Text = "Flow TopDown";
            flowTopDown.Checked = false;
            flowTopDown.Position = new Point(50, UI.Size.Y - 125);
            flowTopDown.Size = new Size(150, 25);
            flowTopDown.CheckedChanged += sender =>
            {
                setFlow(FlowDirection.TopDown);
            };
            _gui.Add(flowTopDown);

            flowBottomUp.Text = "Flow BottomUp";
            flowBottomUp.Checked = false;
            flowBottomUp.Position = new Point(50, UI.Size.Y - 150);
            flowBottomUp.Size = new Size(150, 25);
            flowBottomUp.CheckedChanged += sender =>
            {
                setFlow(FlowDirection.BottomUp);
            };
            _gui.Add(flowBottomUp);

            flowLeftToRightNoWrap.Text = "Flow LeftToRightNoWrap";
            flowLeftToRightNoWrap.Checked = false;
            flowLeftToRightNoWrap.Position = new Point(50, UI.Size.Y - 175);
            flowLeftToRightNoWrap.Size = new Size(150, 25);
            flowLeftToRightNoWrap.CheckedChanged += sender =>
            {
                setFlow(FlowDirection.LeftToRightNoWrap);
            };
            _gui.Add(flowLeftToRightNoWrap);

            flowRightToLeftNoWrap.Text = "Flow RightToLeftNoWrap";
            flowRightToLeftNoWrap.Checked = false;
            flowRightToLeftNoWrap.Position = new Point(50, UI.Size.Y - 200);
            flowRightToLeftNoWrap.Size = new Size(150, 25);
            flowRightToLeftNoWrap.CheckedChanged += sender =>
            {
                setFlow(FlowDirection.RightToLeftNoWrap);
            };
            _gui.Add(flowRightToLeftNoWrap);

            flowTopDownNoWrap.Text = "Flow TopDownNoWrap";
            flowTopDownNoWrap.Checked = false;
            flowTopDownNoWrap.Position = new Point(50, UI.Size.Y - 225);
            flowTopDownNoWrap.Size = new Size(150, 25);
            flowTopDownNoWrap.CheckedChanged += sender =>
            {
                setFlow(FlowDirection.TopDownNoWrap);
            };
            _gui.Add(flowTopDownNoWrap);

            flowBottomUpNoWrap.Text = "Flow BottomUpNoWrap";
            flowBottomUpNoWrap.Checked = false;
            flowBottomUpNoWrap.Position = new Point(50, UI.Size.Y - 250);
            flowBottomUpNoWrap.Size = new Size(150, 25);
            flowBottomUpNoWrap.CheckedChanged += sender =>
            {
                setFlow(FlowDirection.BottomUpNoWrap);
            };
            _gui.Add(flowBottomUpNoWrap);

            // Radio boxes that share the Group string "widthtransform" form one set, so checking
            // one affects the others in the set.
            var widthTransformNone = new RadioBox();
            widthTransformNone.Text = "WidthTransform None";
            // Checked is set before the handler is added, so no transform is assigned to the panel
            // at startup.
            widthTransformNone.Checked = true;
            widthTransformNone.Group = "widthtransform";
            widthTransformNone.Position = new Point(200, UI.Size.Y - 75);
            widthTransformNone.Size = new Size(150, 25);
            // The Checked test means only a box that turns on calls setWidthTransform. A box in
            // the group that turns off is ignored.
            widthTransformNone.CheckedChanged += sender =>
            {
                if (((RadioBox)sender).Checked)
                    setWidthTransform(DimensionTransform.None);
            };
            _gui.Add(widthTransformNone);

            var widthTransformDistribute = new RadioBox();
            widthTransformDistribute.Text = "WidthTransform Distribute";
            widthTransformDistribute.Group = "widthtransform";
            widthTransformDistribute.Position = new Point(200, UI.Size.Y - 100);
            widthTransformDistribute.Size = new Size(150, 25);
            widthTransformDistribute.CheckedChanged += sender =>
            {
                if (((RadioBox)sender).Checked)
                    setWidthTransform(DimensionTransform.Distribute);
            };
            _gui.Add(widthTransformDistribute);

            var widthTransformFull = new RadioBox();
            widthTransformFull.Text = "WidthTransform Full";
            widthTransformFull.Group = "widthtransform";
            widthTransformFull.Position = new Point(200, UI.Size.Y - 125);
            widthTransformFull.Size = new Size(150, 25);
            widthTransformFull.CheckedChanged += sender =>
            {
                if (((RadioBox)sender).Checked)
                    setWidthTransform(DimensionTransform.Full);
            };
            _gui.Add(widthTransformFull);

            // The height group starts at Y - 175, leaving a one-row gap below the width group,
            // which ends at Y - 125.
            var heightTransformNone = new RadioBox();
            heightTransformNone.Text = "heightTransform None";
            heightTransformNone.Checked = true;
            // Uses a separate Group string, so the height choice is independent of the width
            // choice.
            heightTransformNone.Group = "heighttransform";
            heightTransformNone.Position = new Point(200, UI.Size.Y - 175);
            heightTransformNone.Size = new Size(150, 25);
            heightTransformNone.CheckedChanged += sender => {
                if (((RadioBox)sender).Checked)
                    setHeightTransform(DimensionTransform.None);
            };
            _gui.Add(heightTransformNone);

            var heightTransformDistribute = new RadioBox();
            heightTransformDistribute.Text = "heightTransform Distribute";
            heightTransformDistribute.Group = "heighttransform";
            heightTransformDistribute.Position = new Point(200, UI.Size.Y - 200);
            heightTransformDistribute.Size = new Size(150, 25);
            heightTransformDistribute.CheckedChanged += sender =>
            {
                if (((RadioBox)sender).Checked)
                    setHeightTransform(DimensionTransform.Distribute);
            };
            _gui.Add(heightTransformDistribute);

            var heightTransformFull = new RadioBox();
            heightTransformFull.Text = "heightTransform Full";
            heightTransformFull.Group = "heighttransform";
            heightTransformFull.Position = new Point(200, UI.Size.Y - 225);
            heightTransformFull.Size = new Size(150, 25);
            heightTransformFull.CheckedChanged += sender =>
            {
                if (((RadioBox)sender).Checked)
                    setHeightTransform(DimensionTransform.Full);
            };
            _gui.Add(heightTransformFull);

            // Labels sit at X - 350 with a width of 100, directly left of their sliders at X -
            // 250. Each row is 35 apart, which is 5 more than the control height.
            var marginLeftLabel = new Label();
            marginLeftLabel.Text = "Margin Left";
            marginLeftLabel.Size = new Size(100, 30);
            marginLeftLabel.Position = new Point(UI.Size.X - 350, UI.Size.Y - 75);
            // Anchored to the left and bottom, the same as its slider, so a label and its slider
            // keep their relative placement.
            marginLeftLabel.Anchor = AnchorStyle.Left | AnchorStyle.Bottom;
            _gui.Add(marginLeftLabel);

            marginLeft.Size = new Size(200, 30);
            // The slider is 200 wide starting at X - 250, so it ends 50 short of the right edge.
            marginLeft.Position = new Point(UI.Size.X - 250, UI.Size.Y - 75);
            marginLeft.Anchor = AnchorStyle.Left | AnchorStyle.Bottom;
            // All four sliders share the same adjustMargin, so the handler does not need to know
            // which side changed.
            marginLeft.ValueChanged += sender =>
            {
                adjustMargin();
            };
            _gui.Add(marginLeft);

            var marginTopLabel = new Label();
            marginTopLabel.Text = "Margin Top";
            marginTopLabel.Size = new Size(100, 30);
            marginTopLabel.Position = new Point(UI.Size.X - 350, UI.Size.Y - 110);
            marginTopLabel.Anchor = AnchorStyle.Left | AnchorStyle.Bottom;
            _gui.Add(marginTopLabel);

            marginTop.Size = new Size(200, 30);
            marginTop.Position = new Point(UI.Size.X - 250, UI.Size.Y - 110);
            marginTop.Anchor = AnchorStyle.Left | AnchorStyle.Bottom;

            marginTop.ValueChanged += sender =>
            {
                adjustMargin();
            };
            _gui.Add(marginTop);

            var marginRightLabel = new Label();
            marginRightLabel.Text = "Margin Right";
            marginRightLabel.Size = new Size(100, 30);
            marginRightLabel.Position = new Point(UI.Size.X - 350, UI.Size.Y - 145);
            marginRightLabel.Anchor = AnchorStyle.Left | AnchorStyle.Bottom;
            _gui.Add(marginRightLabel);

            marginRight.Size = new Size(200, 30);
            marginRight.Position = new Point(UI.Size.X - 250, UI.Size.Y - 145);
            marginRight.Anchor = AnchorStyle.Left | AnchorStyle.Bottom;
            marginRight.ValueChanged += sender =>
            {
                adjustMargin();
            };
            _gui.Add(marginRight);

            var marginBottomLabel = new Label();
            marginBottomLabel.Text = "Margin Bottom";
            marginBottomLabel.Size = new Size(100, 30);
            marginBottomLabel.Position = new Point(UI.Size.X - 350, UI.Size.Y - 180);
            marginBottomLabel.Anchor = AnchorStyle.Left | AnchorStyle.Bottom;
            _gui.Add(marginBottomLabel);

            marginBottom.Size = new Size(200, 30);
            marginBottom.Position = new Point(UI.Size.X - 250, UI.Size.Y - 180);
            marginBottom.Anchor = AnchorStyle.Left | AnchorStyle.Bottom;
            marginBottom.ValueChanged += sender =>
            {
                adjustMargin();
            };
            _gui.Add(marginBottom);

            // The toggle only flips panel.Visible. The panel's children and settings are kept, so
            // showing the panel again restores the same layout.
            var toggle = new Button(DefaultAppearances.Button);
            toggle.Text = "Show/Hide";
            toggle.Size = new Size(120, 30);
            toggle.Position = new Point(50, 50);
            // Anchored Top | Right even though it is placed at (50, 50) from the origin.
            toggle.Anchor = AnchorStyle.Top | AnchorStyle.Right;
            toggle.Click += sender =>
            {
                panel.Visible = !panel.Visible;
            };
            _gui.Add(toggle);

            // Thirty square buttons that grow by 1 each: i = 0 gives 20x20 and i = 29 gives 49x49.
            // The uneven sizes make line breaks and distribution visible in every flow direction.
            for (var i = 0; i < 30; i++)
            {
                var child = new Button(DefaultAppearances.Button);
                // Children start with no margin set here, so a margin is applied only after a
                // slider's ValueChanged fires.
                child.Size = new Size(20 + i, 20 + i);
                child.Text = i.ToString();
                panel.Children.Add(child);
            }

            // Wide labels of 320 and thin ones of 120, with different heights and colors. They
            // show how the panel handles items much larger or smaller than the buttons.
            var label1 = new Label();
            label1.Size = new Size(320, 30);
            label1.Text = "1";
            label1.BackColor = Color.Red;

            var label2 = new Label();
            label2.Size = new Size(320, 40);
            label2.Text = "2";
            label2.BackColor = Color.Blue;

            var label3 = new Label();
            label3.Size = new Size(120, 20);
            label3.Text = "3";
            label3.BackColor = Color.Green;

            var label4 = new Label();
            label4.Size = new Size(120, 20);
            label4.Text = "4";
            label4.BackColor = Color.Green;

            // Added after the buttons, so the labels come last in the panel's child order.
            // adjustMargin walks this same collection, so the labels also receive margins.
            panel.Children.Add(label1);
            panel.Children.Add(label2);
            panel.Children.Add(label3);
            panel.Children.Add(label4);
        }
    }
}
