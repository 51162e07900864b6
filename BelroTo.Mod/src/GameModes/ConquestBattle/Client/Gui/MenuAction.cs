/*
 * Lists the conquest menu's actions, numbered 0 to 4.
 */
namespace BelroTo.Mod.GameModes.ConquestBattle.Client.Gui
{
    internal enum MenuAction
    {
        Score = 0,
        Spawn = 1,
        Squad = 2,
        Map = 3,
        Close = 4,
    }
}
