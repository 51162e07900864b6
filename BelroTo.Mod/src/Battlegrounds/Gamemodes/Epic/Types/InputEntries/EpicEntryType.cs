/*
 * Tags an Epic input entry as an item, a resource or a prop.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.InputEntries
{
    internal enum EpicEntryType
    {
        Item = 0,
        Resource = 1,
        Prop = 2,
    }
}
