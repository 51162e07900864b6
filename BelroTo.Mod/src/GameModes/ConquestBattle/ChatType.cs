/*
 * Lists the conquest chat scopes: everyone, team or squad.
 */
namespace BelroTo.Mod.GameModes.ConquestBattle
{
    public enum ChatType
    {
        All,
        Team,
        Squad
    }
}
