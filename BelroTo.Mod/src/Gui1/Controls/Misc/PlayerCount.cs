/*
 * A GUI control subclass whose constructor is empty and which adds no members.
 */
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod.Gui1.Controls.Misc
{
    class PlayerCount : Control
    {
        public PlayerCount() {
            
        }
    }
}
