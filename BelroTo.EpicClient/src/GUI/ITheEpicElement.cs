/*
 * Declares bool and control event delegates, and an interface for elements that can be recreated
 * and destroyed.
 */
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui
{
    internal delegate void BoolEventHandler(bool b);
    internal delegate void ControlEventHandler(Control item);
    public interface ITheEpicElement
    {
        void Recreate();
        void Destroy();
    }

   
}
