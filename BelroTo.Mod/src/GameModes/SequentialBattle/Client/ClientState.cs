/*
 * Lists the sequential-battle client UI states; None is 0 and the rest follow from 1.
 */
namespace BelroTo.Mod.GameModes.SequentialBattle.Client
{
    public enum ClientState
    {
        None = 0,
        Menu,
        MapMode,
        Chat,
        ChatDeactivating,
        Scoreboard,
        Barracks,
        BarracksClosing
    }
}
