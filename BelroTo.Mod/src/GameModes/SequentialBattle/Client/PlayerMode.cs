/*
 * Lists a player's join mode; Player is another name for Joined.
 */
namespace BelroTo.Mod.GameModes.SequentialBattle.Client
{
    public enum PlayerMode
    {
        Joined,
        Spectator,
        Player = Joined
    }
}
