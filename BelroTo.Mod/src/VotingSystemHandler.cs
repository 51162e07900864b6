/*
 * Declares a callback that receives a player id and a Steam id.
 */
namespace BelroTo.Mod
{
    public delegate void VotingSystemHandler(int playerId, ulong steamId);
}
