/*
 * Says whether a spawner exclusion targets a single player or a group.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.RandomPropsSpawner
{
    internal enum ExcludeType
    {
        Player,
        Group
    }
}
