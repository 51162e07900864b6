/*
 * Gives a squad player's rank: leader or member.
 */
namespace BelroTo.Mod.GameModes.ConquestBattle
{
    public enum SquadPlayerRank
    {
        Leader,
        Member
    }
}
