/*
 * A button driven by a single function, called with false to ask whether the action is allowed and
 * with true to perform it, always together with the stored data object. Recreate asks that
 * function again and rewires the click handler, so a click either runs the action or switches the
 * GUI window to a menu type. An optional tooltip hooks the shared EpicTooltip mouse handlers, and
 * the styling comes from one static appearance.
 */
using BelroTo.EpicClient.TheEpic.GUI.Elements;
using static BelroTo.Mod.Gui1.Appearances;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using System;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui
{
    public class TheEpicButton : Button, ITheEpicElement, IEpicTooltipControl
    {
        Func<bool, object, bool> _actionFunc;
        Type _showMenu;
        bool _hideIfDisabled;
        object _data;

        string _tooltipContent;


        public string TooltipContent
        {
            get { return _tooltipContent; }
            // Each assignment attaches the EpicTooltip enter and leave handlers.
            set
            {
                _tooltipContent = value;
                SetupTooltip();
            }
        }

        private void SetupTooltip()
        {
            MouseEnter += EpicTooltip.EnterTooltip;
            MouseLeave += EpicTooltip.LeaveTooltip;
        }

        public TheEpicButton(string text, Func<bool, object, bool> verifyOrExecute, bool hideIfDisabled = true, object data = null)
        {
            _actionFunc = verifyOrExecute;
            _hideIfDisabled = hideIfDisabled;
            _data = data;

            Text = text;
            Font = SongStd.Regular(20);
            TextAlign = Alignment.MiddleLeft;
            TextSizing = TextSizing.FitSizeToText;
            Dock = DockStyle.Left;
            Margin = new Padding();
            Padding = new Padding(2, 2, 2, 2);
            Appearance = _appearance;

            Recreate();
        }

        /// <summary>
        /// The chained constructor has already run Recreate with _showMenu still null, which wired
        /// ClickButton. The second Recreate unhooks that through Destroy and wires OpenMenu
        /// instead, so the verify function is called twice here.
        /// </summary>
        public TheEpicButton(string text, Func<bool, object, bool> verifyOrExecute, Type showMenu, bool hideIfDisabled = true, object data = null) : this(text, verifyOrExecute, hideIfDisabled, data)
        {
            _showMenu = showMenu;
            Recreate();
        }


        public void Recreate()
        {
            // Unhooking first keeps repeated Recreate calls from stacking duplicate click
            // handlers; it also removes the tooltip handlers.
            Destroy();

            if (_actionFunc(false, _data))
            {
                Visible = true;
                Enabled = true;

                if (_showMenu == null)
                    Click += ClickButton;
                else
                    Click += OpenMenu;

            }
            else
            {
                // Disabled buttons are hidden only when hideIfDisabled is true; otherwise they
                // stay visible.
                if (_hideIfDisabled)
                    Visible = false;

                Enabled = false;
                Click -= ClickButton;
                Click -= OpenMenu;
            }
        }

        private void OpenMenu(Control sender)
        {
            // Only the menu type is passed on; _data and the action function are not used on this
            // path.
            TheEpic.Self.GuiWindow.ChangeMenu(_showMenu);
        }

        public void Destroy()
        {
            Click -= ClickButton;
            Click -= OpenMenu;
            MouseEnter -= EpicTooltip.EnterTooltip;
            MouseLeave -= EpicTooltip.LeaveTooltip;
        }

        private void ClickButton(Control sender)
        {
            // The action's return value is ignored here.
            DebugMessage.Add("CLICK BUTTON " + _actionFunc.Method.Name);
            // Activate action
            _actionFunc(true, _data);
        }


        /// <summary>
        /// Shared by every button; the four states differ mainly in border colour and in the
        /// disabled text colour, and every border has width 2 over a transparent fill.
        /// </summary>
        public static Appearance _appearance = new Appearance()
        {
            Control = new StyleCollection()
            {
                Default = new Style()
                {
                    BackColor = Color.Transparent,
                    ForeColor = new Color(255, 184, 185, 172),
                    Font = SongStd.Regular(20),
                    Skin = Skin.CreateSimpleBorder(2, new Color(255, 69, 69, 63), Color.Transparent)
                },
                Highlight = new Style()
                {
                    Skin = Skin.CreateSimpleBorder(2, new Color(255, 143, 144, 133), Color.Transparent)
                },
                Pressed = new Style()
                {
                    Skin = Skin.CreateSimpleBorder(2, new Color(255, 125, 53, 53), Color.Transparent)
                },
                Disabled = new Style()
                {
                    ForeColor = new Color(255, 71, 71, 71),
                    Skin = Skin.CreateSimpleBorder(2, new Color(255, 49, 49, 49), Color.Transparent)
                }
            }
        };
    }


}
