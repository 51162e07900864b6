/*
 * Lists the sequential-battle menu actions; 0 to 4 match the conquest menu, followed by shop,
 * inventory and scoreboard.
 */
namespace BelroTo.Mod.GameModes.SequentialBattle.Client.Gui
{
    internal enum MenuAction
    {
        Score = 0,
        Spawn = 1,
        Squad = 2,
        Map = 3,
        Close = 4,
        MagicShop = 5,
        Inventory = 6,
        Scoreboard = 7
    }
}
