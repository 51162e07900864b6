/*
 * Carries the spawn point a player picked; it is fixed at construction, since only the constructor
 * sets SpawnPoint.
 */
using BelroTo.Mod.GameModes.SequentialBattle.SpawnPoints;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod.GameModes.SequentialBattle.Client.Gui
{
    class SpawnSelectedEventArgs
    {
        public SpawnSelectedEventArgs(AbstractSequentialBattleSpawnpoint spawnPoint)
        {
            SpawnPoint = spawnPoint;
        }

        public AbstractSequentialBattleSpawnpoint SpawnPoint { get; private set; }
    }
}
