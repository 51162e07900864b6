/*
 * A spawnpoint at a fixed transform. Its spawn positions are rebuilt from the translation whenever
 * the position is set, and it sends its own details to players who join.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Mod.GameModes.SequentialBattle.NetworkInteraction;
using BelroTo.Mod.GameModes.SequentialBattle.SpawnPoints;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.SequentialBattle.Spawnpoints
{
    class SequentialBattleOrdinarySpawpoint : AbstractSequentialBattleSpawnpoint
    {
        private Transform _position;

        public SequentialBattleOrdinarySpawpoint(Transform position)
        {
            _position = position;
            SpawnPositions = new SpawnpointPositions(_position.Translation, 5, 3);
        }

        /// <summary>
        /// Leaves the position and spawn positions unset until Position is assigned.
        /// </summary>
        public SequentialBattleOrdinarySpawpoint()
        {
        }

        public override Transform Position
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
                SpawnPositions = new SpawnpointPositions(_position.Translation, 5, 3);
            }
        }

        public override void SendToNewPlayer(Player player)
        {
            // Sends the whole seconds left until the next wave, or 0 once that time has passed.
            // For example, with NextWave 30.5 and a world time of 20, it sends 10.
            SequentialBattleNetworkSpawnpoints.AddOrdinarySpawnpoint.SendToClient(player, Id, this.Team.Id, _position, NextWave < Sdk.Internals.World.Time ? 0 : (int)(NextWave - Sdk.Internals.World.Time));
        }
    }
}
