/*
 * Declares a callback that receives the selected IInventoryElement.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Elements
{
    internal delegate void InventoryElementEventHandler(IInventoryElement selected);
}
