/*
 * Sets up a plain GUI control with no control style, a fixed 497.676 by 640 size, zero content
 * margin, and left and top anchoring.
 */
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod
{
    public class ClanEmblemContainerView : Control
    {
        public ClanEmblemContainerView()
        {
            this.ControlStyle = null;
            this.Size = new global::BelroTo.Sdk.Gui.Size(497.676f, 640f);
            this.ContentMargin = new global::BelroTo.Sdk.Gui.Padding(0f);
            this.Anchor = global::BelroTo.Sdk.Gui.AnchorStyle.Left | global::BelroTo.Sdk.Gui.AnchorStyle.Top;
        }
    }
}
