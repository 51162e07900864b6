/*
 * Lists lobby objectives; ArcheryTraining, at 0, is the only one.
 */
namespace BelroTo.Mod
{
    public enum LobbyObjective
    {
        ArcheryTraining = 0,
    }
}
