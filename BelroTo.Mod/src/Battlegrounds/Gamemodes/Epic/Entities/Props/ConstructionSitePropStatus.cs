/*
 * Gives a construction site's two statuses: acting as a container or being built.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props
{
    internal enum ConstructionSitePropStatus
    {
        ContainerMode = 0,
        ConstructionInProgress = 1
    }
}
