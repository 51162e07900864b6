/*
 * Lists the four prop grid categories, numbered 0 to 3.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid
{
    internal enum PropGridType
    {
        BigProps = 0,
        SmallProps = 1,
        Buildings = 2,
        Forest = 3
    }
}
