/*
 * Lists the conquest client states; InGame is another name for Spawned.
 */
namespace BelroTo.Mod.GameModes.ConquestBattle
{
    public enum ConquestClientState
    {
        Spawned,
        MapMode,
        InGame = Spawned
    }
}
