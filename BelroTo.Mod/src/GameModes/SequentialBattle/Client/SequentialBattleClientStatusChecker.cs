/*
 * Drives the client's per-frame spawn flow during a sequential battle. While the shared battle
 * status is Started, a living player is marked Spawned and the respawn HUD is hidden, and a dead
 * non-spectator is marked NotSpawned and then moved to the strategic map after a kill-cam delay.
 * BattleStarted backdates the death time so the map opens at once, ProcessBattleFinish shows the
 * scoreboard and plays a round-result sound, and GetRespawnIn supplies the value the spawn hint
 * displays.
 */
using System.Linq;
using BelroTo.Mod.GameModes.SequentialBattle.Controllers;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.SequentialBattle.Client
{
    class SequentialBattleClientStatusChecker
    {
        public const double KillCamDuration = 3.0d;

        SequentialBattleClient _client;

        #region Temporary variables
        /// <summary>
        /// Holds the Engine.Time at which the current death was first seen; the kill-cam delay is
        /// measured from it.
        /// </summary>
        private double _deathTime;
        /// <summary>
        /// Set on the first dead frame and cleared while the player is alive, so the death time and
        /// label cleanup happen once per death.
        /// </summary>
        private bool _isDead;
        private int _timeOfBattleFinished;
        #endregion

        public SequentialBattleClientStatusChecker(SequentialBattleClient client)
        {
            _client = client;
        }

        public void Update(float time)
        {
            switch (BelroTo.SequentialBattle.State.BattleStatus)
            {
                case SequentialBattleStatus.Started:
                    CheckRunningBattleStatus();
                    break;

                case SequentialBattleStatus.Finished:
                    CheckFinishedBattleStatus();
                    break;

                default:
                    //Do Nothing
                    break;
            }
        }

        private void CheckRunningBattleStatus()
        {
            if (Network.MyPlayer.Get<PlayerData>().IsAlive())
            {
                // A player who is interacting with a flag keeps that state rather than being reset
                // to Spawned.
                if (BelroTo.SequentialBattle.Client.PlayerState != PlayerState.FlagInteraction)
                {
                    BelroTo.SequentialBattle.Client.PlayerState = PlayerState.Spawned;
                }
                _isDead = false;
                _client.Hud.HideRespawn();
            }
            else if (BelroTo.SequentialBattle.Client.PlayerState != PlayerState.SpawnRequested && _client.PlayerMode != PlayerMode.Spectator)
            {
                BelroTo.SequentialBattle.Client.PlayerState = PlayerState.NotSpawned;

                if (_client.PlayerMode == PlayerMode.Player)
                {
                    BelroTo.SequentialBattle.Client.StrategicMap.IsInteractable();
                }

                if (_isDead == false)
                {
                    BelroTo.SequentialBattle.Client.ShowSequentialBattleLabels.RemoveLeftoverLabel();
                    _isDead = true;
                    _deathTime = Engine.Time;
                }

                // For example, if the player died at Engine.Time 50, the map opens on the first
                // frame after 53, provided the client is initialized and the map is not already
                // active.
                if (BelroTo.SequentialBattle.Client.Initialized && BelroTo.SequentialBattle.Client.StrategicMap.isActive == false && Engine.Time > _deathTime + KillCamDuration)
                {
                    BelroTo.SequentialBattle.Client.ShowSequentialBattleLabels.RemoveLeftoverLabel();
                    BelroTo.SequentialBattle.Client.StrategicMap.SwitchToMapMode();
                }
            }
        }

        private void CheckFinishedBattleStatus()
        {
            
        }

        public void BattleStarted()
        {
            BelroTo.SequentialBattle.Client.PlayerState = PlayerState.NotSpawned;

            BelroTo.SequentialBattle.Client.ShowSequentialBattleLabels.RemoveLeftoverLabel();
            _isDead = true;
            // Backdating by KillCamDuration plus one second makes the kill-cam check true right
            // away, so players go straight to the map when the battle starts.
            _deathTime = Engine.Time - KillCamDuration - 1;
        }

        public void ProcessBattleFinish(SequentialBattleTeam winnerTeam)
        {
            // Zero marks the time as unset, so only the first finish records it.
            if (_timeOfBattleFinished == 0)
            {
                _timeOfBattleFinished = (int) World.Time;
            }

            BelroTo.SequentialBattle.Client.Menu.Show(Gui.MenuAction.Scoreboard);

            BelroTo.SequentialBattle.Client.OnRoundFinished();

            if (_client.PlayerMode == PlayerMode.Spectator)
            {
                return;
            }

            // Spectators have already returned above and hear nothing; other players hear the won
            // sound only when their team's Id matches the winner's.
            var soundRuleId = BelroTo.SequentialBattle.Client.PlayerTeam.Id == winnerTeam.Id ? "_round_won" : "_round_lost";
            SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict[soundRuleId].GetSound());
        }

        public int GetRespawnIn()
        {
            if (BelroTo.SequentialBattle.Client.SpawnId == -1)
            {
                return -1;
            }

            // First throws if no spawn point has the selected Id.
            var specialRespawnTime = SequentialControllers.Spawnpoints.Spawnpoints.First(p => p.Id == BelroTo.SequentialBattle.Client.SpawnId).NextWave;

            // Remaining whole seconds until the selected spawn point's next wave, clamped to 0 once
            // World.Time passes it.
            return World.Time > specialRespawnTime ? 0 : (int)(specialRespawnTime - World.Time);
        }

        private string FinalCountdownString()
        {
            // Counts down 10 seconds from the recorded finish: a finish at 100 with World.Time at
            // 104.5 gives (int)5.5 = 5, and after 110 the count stays at 0.
            return "The Battle ends in " + (World.Time > _timeOfBattleFinished + 10 ? 0 : (int)(_timeOfBattleFinished + 10 - World.Time)) + "...";
        }
    }
}
