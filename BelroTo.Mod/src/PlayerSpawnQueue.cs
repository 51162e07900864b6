/*
 * Spawns queued players at a throttled rate. Spawn stores a player, a target transform and an
 * optional callback in three parallel queues. The per-frame Update takes one entry from each queue
 * every third frame. It snaps the transform onto terrain or props found by a downward ray and
 * spawns only if the player is not already alive. After spawning it runs the callback and raises
 * PlayerSpawned.
 */
using System;
using System.Collections.Generic;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Logging;
using Environment = System.Environment;

namespace BelroTo.Mod
{
    internal class PlayerSpawnQueue
    {
        private static EpicLogger Logger = new EpicLogger(typeof(PlayerSpawnQueue));

		public delegate void SpawnQueueSpawnedHandler(PlayerData player, Agent agent);
		public event SpawnQueueSpawnedHandler PlayerSpawned;
		/// <summary>
		/// The three queues stay in step: Spawn enqueues to each and Update dequeues from each
		/// together.
		/// </summary>
		private Queue<PlayerData> _playersToSpawn;
        private Queue<Transform> _positionToSpawn;
        private Queue<Action<Agent>> _callbackQueue;
        private long _counter;

        public PlayerSpawnQueue()
        {
            _playersToSpawn = new Queue<PlayerData>();
            _positionToSpawn = new Queue<Transform>();
            _callbackQueue = new Queue<Action<Agent>>();

            BattleEvent.BattleFrameStarted(Update, true);
        }

        private void Update(float time)
        {
            _counter++;

            // At most one spawn per three frames, so five queued players take about fifteen
            // frames.
            if (_counter%3 == 0)
            {
                if (_playersToSpawn.Count > 0)
                {
                    var player = _playersToSpawn.Dequeue();
                    var position = _positionToSpawn.Dequeue();
                    var callback = _callbackQueue.Dequeue();

                    // Cleared before the alive check, so an already-alive player leaves the queue
                    // without spawning or running the callback.
                    player.InSpawnQueue = false;

                    // Casts from one unit above the target along Down*5; a hit moves the spawn 0.2
                    // above the hit point, a miss keeps the original transform and logs.
                    if (World.Scene.Raycast(position.Translation + Vector3.Up, Vector3.Down*5,
                        RaycastFlags.ClosestHit,
                        PhysicsHelper.GetQueryFilter(
                            PhysicsObjectFlags.Terrain | PhysicsObjectFlags.Prop,
                            PhysicsQueryFlags.None,
                            0u,
                            PhysicsFilterType.AlwaysHit), out var hit))
                    {
                        position = position.ReplaceTranslation(hit.Position + new Vector3(0, 0, 0.2f));
                    }
                    else
                    {
                        Sdk.Internals.Game.Message("Spawnpoint in the air?");
                    }

                    if (!player.IsAlive())
                    {
                        var agent = player.SpawnAgent(position);
                        callback?.Invoke(agent);
                        PlayerSpawned?.Invoke(player, agent);
                    }
                }
            }
        }

        /// <summary>
        /// Applies any pending team swap (-1 means none) first. A duplicate only logs a warning and
        /// is still enqueued; the later entry finds the player alive and spawns nothing.
        /// </summary>
        public void Spawn(PlayerData playerData, Transform position, Action<Agent> callback = null)
        {
            if (playerData.TeamSwapScheduled != -1)
            {
                playerData.Team = BelroTo.Game.Teams[playerData.TeamSwapScheduled];
                playerData.TeamSwapScheduled = -1;
            }
                
            if (_playersToSpawn.Contains(playerData))
            {
                Logger.Warning("PlayerSpawnQueue already contains player " + Environment.StackTrace);
            }

            playerData.InSpawnQueue = true;
            _playersToSpawn.Enqueue(playerData);
            _positionToSpawn.Enqueue(position);
            _callbackQueue.Enqueue(callback);
        }
    }
}
