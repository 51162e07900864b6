/*
 * Lists the Epic action categories: building, crafting and harvesting.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions
{
    internal enum ActionType
    {
        Building,
        Crafting,
        Harvesting
    }
}
