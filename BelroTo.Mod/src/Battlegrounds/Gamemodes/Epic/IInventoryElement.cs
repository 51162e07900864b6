/*
 * Defines an inventory entry: name, description, byte quality, and checks for sameness and
 * substitution.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic
{
    internal interface IInventoryElement
    {
        string Name();
        string Description();
        bool IsSame(IInventoryElement element);

        byte GetQuality { get; }

        bool CanBeUsedAs(IInventoryElement element);
    }
}
