/*
 * Says whether a character is controlled by a player or by AI; In_Game is an alias of Player.
 */
namespace BelroTo.Common
{
    public enum ControlledState
    {
        Player,
        Ai,
        In_Game = Player,
    }
}
