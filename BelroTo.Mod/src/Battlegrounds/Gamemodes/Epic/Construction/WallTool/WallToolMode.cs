/*
 * Lists the wall tool's modes, with None at 0 and the four working modes numbered 1 to 4.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction.WallTool
{
    internal enum WallToolMode
    {
        None = 0,
        PlacingCorners = 1,
        RemovingCorners = 2,
        RemovingSegments = 3,
        PlacingGates = 4
    }
}
