/*
 * Keeps the list of battle spawnpoints and hands out their ids from one running counter. Each add
 * creates a main or ordinary spawnpoint bound to a team and an optional capture point, stores it,
 * and broadcasts it to initialized clients other than the server. Players who join later get the
 * whole list replayed through each spawnpoint's own send method.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.GameModes.SequentialBattle.NetworkInteraction;
using BelroTo.Mod.GameModes.SequentialBattle.SpawnPoints;
using BelroTo.Mod.Battlegrounds.Gamemodes.SequentialBattle.Spawnpoints;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.SequentialBattle.Controllers
{
    class SequentialSpawnPointsController
    {
        /// <summary>
        /// Ids are pre-incremented from this value, so the first spawnpoint gets 201. The counter
        /// never goes down, so ids stay unique within one controller.
        /// </summary>
        private int _maxId = 200;
        public List<AbstractSequentialBattleSpawnpoint> Spawnpoints = new List<AbstractSequentialBattleSpawnpoint>();

        /// <summary>
        /// The capture point defaults to null, so a main spawnpoint can exist without a bound
        /// point.
        /// </summary>
        public SequentialBattleMainSpawpoint AddMainSpawnpointForTeam(SequentialBattleTeam team, Transform position,SequentialBattlePoint point = null)
        {
            var mainSpawnpoint = new SequentialBattleMainSpawpoint(position) {Team = team,Id = ++_maxId,BindedCapturablePoint = point};
            Spawnpoints.Add(mainSpawnpoint);
            SequentialBattleNetworkSpawnpoints.AddMainSpawnpoint.SendToInitializedClientsExcludeServer(mainSpawnpoint.Id,
                team.Id, position, 0);
            return mainSpawnpoint;
        }

        public SequentialBattleOrdinarySpawpoint AddOrdinarySpawnPoint(SequentialBattleTeam team, Transform position,SequentialBattlePoint point)
        {
            var mainSpawnpoint = new SequentialBattleOrdinarySpawpoint(position){Team = team, Id = ++_maxId, BindedCapturablePoint = point};
            Spawnpoints.Add(mainSpawnpoint);

            SequentialBattleNetworkSpawnpoints.AddOrdinarySpawnpoint.SendToInitializedClientsExcludeServer(
                mainSpawnpoint.Id, team.Id, position, 0);
            return mainSpawnpoint;
        }

        /// <summary>
        /// Searches in insertion order and returns the first main spawnpoint whose team id matches,
        /// or null if there is none. Spawnpoints with no team are skipped. Example: if team 2 has
        /// main spawnpoints with ids 203 and 207, 203 is returned.
        /// </summary>
        public SequentialBattleMainSpawpoint GetTeamMainSpawpoint(int teamId)
        {
            return Spawnpoints.FirstOrDefault(
                point => point.Team != null && point.Team.Id == teamId && point is SequentialBattleMainSpawpoint) as
                       SequentialBattleMainSpawpoint;
        }

        /// <summary>
        /// Each spawnpoint sends itself to the player, in the order it was added.
        /// </summary>
        public void SendInfoToNewPlayer(Player player)
        {
            foreach (var spawnpoint in Spawnpoints)
            {
                spawnpoint.SendToNewPlayer(player);
            }
        }
    }
}
