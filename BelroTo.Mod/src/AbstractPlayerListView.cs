/*
 * Base control for a player list, with a visibility check and an OK-button handler hook.
 */
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod
{
    public abstract class AbstractPlayerListView : Control
    {
        /// <summary>
        /// Returns false when Manager or Window is null, because null never equals true.
        /// </summary>
        public bool IsVisible() => Visible && Manager?.Window?.OnTop == true;

        public abstract void SetOnOKButton(ControlEventHandler handler);
    }
}
