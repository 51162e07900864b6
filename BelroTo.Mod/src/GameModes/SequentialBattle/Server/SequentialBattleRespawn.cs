/*
 * Spawns queued players on the server once their wait has passed. On each Update it walks every
 * spawnpoint's queue. A player spawns after the wait if their team owns the point and the point is
 * a main spawnpoint or is bound to a reinforced capture point; everyone else gets a respawn
 * cancel. Both groups leave the queue. RespawnPlayer turns the new agent toward the centre of all
 * spawnpoints, and the PlayerSpawned handler clears the player's selection and tells their client
 * the spawn succeeded.
 */
using System;
using System.Collections.Generic;
using BelroTo.Mod.GameModes.SequentialBattle.Controllers;
using BelroTo.Mod.GameModes.SequentialBattle.NetworkInteraction;
using BelroTo.Mod.GameModes.SequentialBattle.SpawnPoints;
using BelroTo.Sdk.Internals;
// ReSharper disable UnusedType.Global

namespace BelroTo.Mod.GameModes.SequentialBattle.Server
{
    internal class SequentialBattleRespawn
    {
        public static int RespawnAttackersWaveTime = 7;

        public SequentialBattleRespawn()
        {
            My.Gamemode.PlayerSpawnQueue.PlayerSpawned += PlayerSpawnQueueOnPlayerSpawned;
        }

        private void PlayerSpawnQueueOnPlayerSpawned(PlayerData player, Agent agent)
        {
            var sbPlayer = (SequentialBattlePlayerData)player;
            sbPlayer.SelectedSpawnpoint = null;

            SequentialBattleNetworkMessages.RespawnSuccess.SendToClient(player.Player);
        }

        public void Update(float time)
        {
            // No respawns happen before the battle starts or after its end time.
            if (BelroTo.SequentialBattle.State.BattleStatus != SequentialBattleStatus.Started ||
                Sdk.Internals.World.Time > BelroTo.SequentialBattle.State.BattleEnds)
                return;

            var spawnpoints = SequentialControllers.Spawnpoints.Spawnpoints;
            var currentTime = (float) Sdk.Internals.World.Time;

            foreach (var point in spawnpoints)
            {
                // Removals are collected here and applied after the inner loop, so the queue is
                // not changed while it is being enumerated.
                var playersToRemove = new List<SequentialBattlePlayerData>();

                foreach (var player in point.PlayersToSpawn)
                {
                    var isTeamDataExists = point.Team != null;
                    var isTeamEquals = isTeamDataExists && point.Team.Id == player.Team.Id;
                    var isPointAllySpawpoint = false;

                    if (point is SequentialBattleMainSpawpoint)
                    {
                        isPointAllySpawpoint = true;
                    }
                    else
                    {
                        isPointAllySpawpoint = point.BindedCapturablePoint.Reinforced;
                    }
                    
                    if (isTeamDataExists && isTeamEquals && isPointAllySpawpoint)
                    {
                        // Example: if the map UI opened at 100 and the spawn time is 10, the
                        // player spawns on the first Update at time 110 or later.
                        if (currentTime - player.MapUIShownStartTime >= point.GetTimeToSpawn(player))
                        {
                            var isTeamDefender = SequentialControllers.SequentialBattle.IsRaidMode;

                            RespawnPlayer(player, point);
                            playersToRemove.Add(player);
                        }
                    }
                    else
                    {
                        SequentialBattleNetworkPlayerSync.RespawnCancel.SendToClient(player.Player);
                        playersToRemove.Add(player);
                    }
                }

                for (var i = 0; i < playersToRemove.Count; i++)
                {
                    point.PlayersToSpawn.Remove(playersToRemove[i]);
                }
            }
        }

        private void RespawnPlayer(SequentialBattlePlayerData player, AbstractSequentialBattleSpawnpoint point)
        {
            // A player on an inactive team is not spawned, but Update still removes them from the
            // queue.
            if (!player.Team.Active)
                return;

            var position = point.SpawnPositions.GetSpawnPosition();

            var spawnpoints = SequentialControllers.Spawnpoints.Spawnpoints;

            var avgPos = Vector3.Zero;

            for (var i = 0; i < spawnpoints.Count; i++)
                avgPos += spawnpoints[i].Position.Translation;

            // Takes the XY centroid of all spawnpoints; the point being spawned at comes from the
            // same list, so the count is at least 1. Example: points at (0,0) and (20,10) give
            // (10,5), so a spawn at (0,5) faces along +X.
            avgPos = new Vector3(avgPos.XY/spawnpoints.Count, 0);
            var direction = (avgPos - new Vector3(position.XY, 0)).Normalize();

            var rotation = Quaternion.FromVectors(direction.Cross(Vector3.Up), direction, Vector3.Up);

            My.Gamemode.PlayerSpawnQueue.Spawn(player, new Transform(rotation, position));
        }
    }
}
