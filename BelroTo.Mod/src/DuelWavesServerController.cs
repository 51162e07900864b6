/*
 * Runs a server-side co-op minigame in which players in a shared pool fight escalating waves of
 * bots. Update runs every battle frame and alternates two states. In Preparing, a countdown runs
 * until bots spawn, scaled by wave number and by the number of alive players. In Started, it
 * watches for all players dead or all bots dead, each held through a grace period. Clearing a wave
 * grants XP, occasional chests and an MVP award, then advances. Defeat, or clearing wave 35,
 * resets to wave 0. Clients are updated by network messages on each join, leave and status change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Mod.Battlegrounds.Logic.Battlegrounds;
using BelroTo.Mod.Utils;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    public class DuelWavesServerController
    {
        /// <summary>
        /// Preparing counts TimeInStatus toward the next wave; Started means the bots are spawned
        /// and the win and loss checks run each frame.
        /// </summary>
        public enum Status
        {
            Preparing,
            Started
        }

        /// <summary>
        /// Waves that give a chest to each player who clears them; the value is the base rarity
        /// handed to the rewards manager, and other waves give XP only.
        /// </summary>
        static Dictionary<int, Rarity> CHEST_REWARDS = new Dictionary<int, Rarity>()
        {
            { 10, Rarity.Bronze },
            { 20, Rarity.Silver },
            { 35, Rarity.Gold },
        };
        
        
        /// <summary>
        /// The three tables are indexed by WaveNumber - 1, so all must keep the same length (35),
        /// and that length is also the final wave. These are the XP for clearing a wave: wave 3
        /// gives 12, or 17 to the MVP.
        /// </summary>
        static int[] XP_REWARD_VALUES = { 10, 11, 12, 13, 14, 15, 16, 17, 18, 20, 21, 22, 24, 26, 28, 29, 31, 34, 36, 39, 41, 43, 45, 47, 49, 52, 54, 57, 60, 63, 66, 69, 73, 150, 300};
        /// <summary>
        /// Bots per alive player at wave start: wave 9 with 4 players alive spawns 3 * 4 = 12 bots.
        /// </summary>
        static int[] BOT_NUMBER_VALUES = { 1, 2, 1, 2, 1, 2, 1, 2, 3, 4, 3, 4, 3, 4, 3, 4, 5, 6, 5, 6, 5, 6, 5, 6, 7, 8, 7, 8, 7, 8, 7, 8, 10, 15, 30 };
        /// <summary>
        /// Difficulty rises through four levels every eight waves, then restarts at Very_Easy,
        /// except the last three waves are all Hard.
        /// </summary>
        static Bot.Difficulty[] BOT_DIFFICULTY_VALUES = { Bot.Difficulty.Very_Easy, Bot.Difficulty.Very_Easy, Bot.Difficulty.Easy, Bot.Difficulty.Easy, Bot.Difficulty.Normal, Bot.Difficulty.Normal, Bot.Difficulty.Hard, Bot.Difficulty.Hard, Bot.Difficulty.Very_Easy, Bot.Difficulty.Very_Easy, Bot.Difficulty.Easy, Bot.Difficulty.Easy, Bot.Difficulty.Normal, Bot.Difficulty.Normal, Bot.Difficulty.Hard, Bot.Difficulty.Hard, Bot.Difficulty.Very_Easy, Bot.Difficulty.Very_Easy, Bot.Difficulty.Easy, Bot.Difficulty.Easy, Bot.Difficulty.Normal, Bot.Difficulty.Normal, Bot.Difficulty.Hard, Bot.Difficulty.Hard, Bot.Difficulty.Very_Easy, Bot.Difficulty.Very_Easy, Bot.Difficulty.Easy, Bot.Difficulty.Easy, Bot.Difficulty.Normal, Bot.Difficulty.Normal, Bot.Difficulty.Hard, Bot.Difficulty.Hard, Bot.Difficulty.Hard, Bot.Difficulty.Hard, Bot.Difficulty.Hard };
        public List<Player> PlayersInMode = new List<Player>();
        /// <summary>
        /// Only players alive when the current wave began; these alone get XP, chests and MVP
        /// consideration.
        /// </summary>
        public List<Player> PlayersThisRound = new List<Player>();
        /// <summary>
        /// Players in this list are removed as kicked if they are dead when the next wave starts;
        /// it holds mid-wave joiners and is rebuilt at each wave start.
        /// </summary>
        public List<Player> ValidAFKers = new List<Player>();

        public const string WAVES_TITLE_TEXT = "Protector";
        public const int WAVES_MAX_PLAYERS = 15;
        const int MAX_WAVE_DIFFICULTY = 20;

        const float PREPERATION_TIME = 10f;
        const float LONG_PREPERATION_TIME = 20f;
        /// <summary>
        /// Seconds that a win or a loss must hold before it is acted on.
        /// </summary>
        const float CONDITION_GRACE_TIME = 3f;

        public int WaveNumber;
        public float TimeInStatus;
        public Status WaveStatus;

        /// <summary>
        /// Grace accumulators, cleared whenever neither end condition holds and on each new wave.
        /// </summary>
        private float timeSinceVictory;
        private float timeSinceDefeat;

        /// <summary>
        /// A progress message goes out when the wave just finished is a multiple of this.
        /// </summary>
        const int MESSAGE_FREQUENCY = 5;
        const int PLAYERS_FOR_MVP = 5;
        /// <summary>
        /// False until the first wave is set up; while false the preparation timer does not run and
        /// countdowns are sent as -1.
        /// </summary>
        public bool Initialised = false;

        public DuelWavesServerController()
        {
            // Update is hooked to every battle frame; ResetWaves then starts at wave 0 in
            // Preparing and tells clients.
            BattleEvent.BattleFrameStarted(Update);
            ResetWaves();
        }

        public bool SpaceForNewPlayer()
        {
            return PlayersInMode.Count() < WAVES_MAX_PLAYERS;
        }

        public void AddPlayer(Player player)
        {
            
            // -1 tells clients there is no countdown to show, either because a wave is running or
            // because waves have not started.
            var timeUntilWave = -1f;

            if (WaveStatus == Status.Preparing && Initialised)
            {
                timeUntilWave = GetTimeUntilNextWave();
            }

            // A player joining mid-wave goes on the AFK list, so if they are still dead when the
            // next wave begins they are removed.
            if (WaveStatus == Status.Started)
            {
                ValidAFKers.Add(player);
            }

            PlayersInMode.Add(player);

            ((DuelPlayerData)player.Get<PlayerData>()).OnMiniGameSwitched(DuelPlayerData.MiniGameType.Waves);

            DuelWavesNetworkMessages.PlayerJoinedWaves.SendToInitializedClients(player.Id, WaveNumber, timeUntilWave, WaveStatus == Status.Started);
            DuelWavesNetworkMessages.WavesPopulation.SendToInitializedClients(PlayersInMode.Count);
        }

        public void RemovePlayer(Player player, bool kicked)
        {
            // Dropping the player from all three lists keeps them out of rewards, MVP scoring and
            // AFK removal.
            PlayersInMode.Remove(player);
            PlayersThisRound.Remove(player);
            ValidAFKers.Remove(player);
            // An Id of -1 marks a player who is no longer valid; for those, only the lists and the
            // population count are updated.
            if (player.Id != -1)
            {
                ((DuelPlayerData)player.Get<PlayerData>()).OnMiniGameSwitched(DuelPlayerData.MiniGameType.Duel);
                BelroTo.Duel.DuelServerController.RespawnPlayer((DuelPlayerData)player.Get<PlayerData>(), false);
                DuelWavesNetworkMessages.PlayerLeftWaves.SendToInitializedClients(player.Id, kicked);
            }
            DuelWavesNetworkMessages.WavesPopulation.SendToInitializedClients(PlayersInMode.Count);
        }

        public float GetTimeUntilNextWave()
        {
            // Wave 1 waits 20 seconds and later waves 10. For example, on wave 1 with TimeInStatus
            // 7.5 this returns 12.5, and the clamp keeps it from going negative once time runs
            // out.
            return Mathf.Clamp((WaveNumber - 1 == 0 ? LONG_PREPERATION_TIME : PREPERATION_TIME) - TimeInStatus, 0, 1000000);
        }

        void ChangeStatus(Status status)
        {
            WaveStatus = status;
            // Resetting the timer here restarts the countdown for every status change.
            TimeInStatus = 0;

            var timeUntilWave = -1f;

            if (WaveStatus == Status.Preparing && Initialised)
            {
                timeUntilWave = GetTimeUntilNextWave();
            }

            DuelWavesNetworkMessages.UpdateWavesStatus.SendToInitializedClients(WaveNumber, timeUntilWave, WaveStatus == Status.Started);
        }

        void Update(float time)
        {
            var playersAlive = PlayersInMode.Where(a => a.Get<PlayerData>().IsAlive()).Count();
            
            if (!Initialised)
            {
                // Waves start only once there is a wave already or someone in the mode is alive.
                if (WaveNumber != 0 || playersAlive > 0)
                {
                    //We have been welcomed to the party...
                    NextWave();
                    // NextWave's own status message was sent while Initialised was still false, so
                    // it carried -1; the status is sent again below with the real countdown.
                    Initialised = true;
                    var timeUntilWave = -1f;

                    if (WaveStatus == Status.Preparing)
                    {
                        timeUntilWave = GetTimeUntilNextWave();
                    }

                    DuelWavesNetworkMessages.UpdateWavesStatus.SendToInitializedClients(WaveNumber, timeUntilWave, WaveStatus == Status.Started);
                }
            }
            
            // Players with an Id of -1 are dropped before the state handlers run.
            CleanPlayersInMode();

            if (WaveStatus == Status.Preparing)
            {
                UpdatePreparing(time);
            }
            else if (WaveStatus == Status.Started)
            {
                UpdateStarted(time);
            }
        }

        void UpdatePreparing(float time)
        {
            // Counted before the AFK removals; only dead players are removed, so the count stays
            // correct.
            int playersAlive = PlayersInMode.Where(a => a.Get<PlayerData>().IsAlive()).Count();
            
            if (Initialised == true)
            {
                TimeInStatus += time;
                
                // The comparison is strict, so the wave begins on the first frame after 20 seconds
                // (wave 1) or 10 seconds.
                if (TimeInStatus > (WaveNumber == 1 ? LONG_PREPERATION_TIME : PREPERATION_TIME))
                {
                    // Copied to a list first because RemovePlayer changes PlayersInMode.
                    var deadPlayers = PlayersInMode.Where(a => !a.Get<PlayerData>().IsAlive()).ToList();
                    for (int i = 0; i < deadPlayers.Count; i++)
                    {
                        if (ValidAFKers.Contains(deadPlayers[i]))
                        {
                            RemovePlayer(deadPlayers[i], true);
                        }
                    } 
                    
                    // With no one alive the multiplier is zero, so no bots are spawned.
                    BelroTo.Duel.DuelAIManager.SetNewWave(BOT_NUMBER_VALUES[WaveNumber - 1] * playersAlive, BOT_DIFFICULTY_VALUES[WaveNumber - 1]);
                    // Dead players are left out, so they earn nothing for this wave.
                    PlayersThisRound = PlayersInMode.Where(p => p.Get<PlayerData>().IsAlive()).ToList();
                    ValidAFKers = PlayersInMode.ToList();
                    ChangeStatus(Status.Started);
                }
            }
        }

        void UpdateStarted(float time)
        {
            // Defeat is checked first, so if players and bots are all dead at the same time, the
            // waves end. An empty pool also counts as all dead.
            if (PlayersAllDead())
            {
                // The counter is checked before it grows, so the condition must hold for a little
                // over 3 seconds of frame time.
                if (timeSinceDefeat > CONDITION_GRACE_TIME)
                {
                    EndWaves();
                }
                else
                {
                    timeSinceDefeat += time;
                }
            }
            else if (BotsAllDead())
            {
                if (timeSinceVictory > CONDITION_GRACE_TIME)
                {
                    // Process MVP Score
                    Player duelWavesMVP = null;
                    // An MVP is chosen only when at least 5 players began the round.
                    if (PlayersThisRound.Count >= PLAYERS_FOR_MVP)
                    {
                        // Each player's gain is Score - PreviousWaveScore, sorted highest first.
                        var PlayersThisRound_sorted = PlayersThisRound.OrderBy(a => a.Get<PlayerData>().Score - ((DuelPlayerData)a.Get<PlayerData>()).PreviousWaveScore).Reverse();
                        var top_score = PlayersThisRound_sorted.FirstOrDefault().Get<PlayerData>().Score -
                                        ((DuelPlayerData)PlayersThisRound_sorted.FirstOrDefault().Get<PlayerData>()).PreviousWaveScore;
                        // Ties on gain go to the higher total score. For example, if A and B both
                        // gained 40 but B has 150 in total and A has 100, B is MVP.
                        duelWavesMVP = (PlayersThisRound.Where(a => a.Get<PlayerData>().Score - ((DuelPlayerData)a.Get<PlayerData>()).PreviousWaveScore >= top_score).ToList()).
                            OrderBy(a => a.Get<PlayerData>().Score).Reverse().FirstOrDefault();

                        for (int i = 0; i < PlayersThisRound.Count; i++)
                        {
                            DuelWavesNetworkMessages.WavesMVPMessage.SendToClient(
                                PlayersThisRound[i],
                                duelWavesMVP.Get<PlayerData>().GetName(Sdk.Color.White),
                                top_score
                            );
                        }

                        BelroTo.QuestEvents?.OnPlayerMVPGamemode(duelWavesMVP);
                    }
                    
                    for (int i = 0; i < PlayersThisRound.Count; i++)
                    {
                        var player = PlayersThisRound[i];
                        if (player != null && player.Id != -1 && player.Get<PlayerData>() != null)
                        {
                            if (duelWavesMVP != null && duelWavesMVP == player)
                            {
                                // The MVP gets 5 XP above the wave's normal value.
                                player.Get<BattlegroundsPlayerData>().EarnXp(XP_REWARD_VALUES[WaveNumber - 1] + 5, XpRewards.BotWavesMVP);
                            }
                            else
                            {
                                player.Get<BattlegroundsPlayerData>().EarnXp(XP_REWARD_VALUES[WaveNumber - 1], XpRewards.BotWavesRound);
                            }

                            if (CHEST_REWARDS.ContainsKey(WaveNumber))
                            {
                                var chestControl = BelroTo.Game.RewardsManager;
                                // The rarity actually granted comes from GenerateRarity, seeded
                                // with the table's base rarity.
                                var rarity = chestControl.GenerateRarity(CHEST_REWARDS[WaveNumber]);
                                var reason = $" for reaching Wave {WaveNumber}";

                                BattlegroundsNetworkMessages.ChestReceivedNotification.SendToClient(player, rarity, reason);
                                chestControl.GrantChestToPlayer(player, rarity);
                            }

                            ((DuelPlayerData)player.Get<PlayerData>()).PreviousWaveScore = player.Get<PlayerData>().Score;

                            // Shield, health and projectiles are reset only for live agents, so
                            // survivors start the next wave fresh.
                            if (player.Agent != null && player.Agent.Id != -1 && player.Agent.IsAlive)
                            {
                                BelroTo.Duel.DuelServerController.ResetShield(player.Agent);
                                BelroTo.Duel.DuelServerController.ResetHealth(player.Agent);
                                BelroTo.Duel.DuelServerController.ResetProjectiles(player.Agent);
                            }
                        }
                        else
                        {
                            RemovePlayer(player, false);
                        }
                    }

                    // After wave 35 (the table length), the title award runs instead of another
                    // wave.
                    if (WaveNumber >= XP_REWARD_VALUES.Length)
                    {
                        OnAllWavesComplete();   
                    }
                    else
                    {
                        NextWave();
                    }
                }
                else
                {
                    timeSinceVictory += time;
                }
            }
            else
            {
                // Breaking either condition clears both timers, so the grace period must be
                // unbroken.
                timeSinceVictory = 0;
                timeSinceDefeat = 0;
            }
        }

        // Removes nulls from playersInMode
        void CleanPlayersInMode()
        {
            // Removals are collected first because RemovePlayer changes PlayersInMode.
            List<Player> playersToRemove = new List<Player>();

            for (int i = 0; i < PlayersInMode.Count; i++) {
                var player = PlayersInMode[i];
                if (player == null || player.Id == -1) {
                    playersToRemove.Add(player);
                }
            }

            for (int i = 0; i < playersToRemove.Count; i++) {
                RemovePlayer(playersToRemove[i], false);
            }
        }

        bool PlayersAllDead()
        {
            // Returns true for an empty list.
            bool victory = true;

            for (int i = 0; i < PlayersInMode.Count; i++)
            {
                if ((PlayersInMode[i].Get<PlayerData>().IsAlive()) == true)
                {
                    victory = false;
                }
            }

            return victory;
        }

        bool BotsAllDead()
        {
            // Returns true when there are no wave bots.
            bool victory = true;
            var bots = BelroTo.Duel.DuelAIManager.WaveBots;

            for (int i = 0; i < bots.Count; i++)
            {
                if (bots[i].PlayerData.IsAlive() == true)
                {
                    victory = false;
                }
            }

            return victory;
        }
        
        void NextWave()
        {
            // The check runs before the increment. The first start from wave 0 sends progress 0,
            // and later messages follow waves 5, 10 and so on.
            if (WaveNumber % MESSAGE_FREQUENCY == 0)
            {
                DuelWavesNetworkMessages.WavesProgressMessage.SendToInitializedClients(WaveNumber);   
            }
            
            WaveNumber++;
            

            for (int i = 0; i < PlayersInMode.Count; i++)
            {
                // The difficulty is sent with underscores turned into spaces, so Very_Easy becomes
                // "Very Easy". The count sent is the per-player multiplier, not the total.
                DuelWavesNetworkMessages.WavesContentsMessage.SendToClient(PlayersInMode[i], WaveNumber, BOT_DIFFICULTY_VALUES[WaveNumber - 1].ToString().Replace("_", " "), BOT_NUMBER_VALUES[WaveNumber - 1]);
            }

            ChangeStatus(Status.Preparing);
            
            timeSinceVictory = 0;
            timeSinceDefeat = 0;
        }

        public void OnNewPlayerJoined(Player player)
        {
            // Replays each current member to the newcomer, always without a countdown.
            for (int i = 0; i < PlayersInMode.Count; i++)
            {
                if (PlayersInMode[i].Id != -1)
                {
                    if (WaveNumber > 0)
                    {
                        DuelWavesNetworkMessages.PlayerJoinedWaves.SendToClient(
                            player, 
                            PlayersInMode[i].Id, 
                            WaveNumber, 
                            -1f, 
                            WaveStatus == Status.Started
                        );
                    }
                    else
                    {
                        DuelWavesNetworkMessages.PlayerJoinedWaves.SendToClient(
                            player, 
                            PlayersInMode[i].Id, 
                            WaveNumber, 
                            -1f, 
                            WaveStatus == Status.Started
                        );
                    }
                }
            }
            DuelWavesNetworkMessages.WavesPopulation.SendToClient(player, PlayersInMode.Count);
        }

        private void OnAllWavesComplete()
        {
            // Only players alive at the start of the final wave get the title.
            for (int i = 0; i < PlayersThisRound.Count; i++)
            {
                var player = PlayersThisRound[i];
                var playerData = player.Get<BattlegroundsPlayerData>();
                My.MasterServer.Get($"api/BattlegroundsServers/AddTitle/{playerData.CharacterId}?titletext={WAVES_TITLE_TEXT}&steamid={playerData.SteamId}");
            }
            
            // 35 matches the length of the wave tables.
            DuelWavesNetworkMessages.WavesProgressMessage.SendToInitializedClients(35);
            EndWaves();
        }

        private void EndWaves()
        {
            // Leftover bots are made harmless, then the state returns to wave 0 and not
            // initialised, so a new run starts once someone is alive.
            BelroTo.Duel.DuelAIManager.MakeWaveBotsHarmless();
            ResetWaves();
        }

        private void ResetWaves()
        {
            WaveNumber = 0;
            Initialised = false;
            // Zero bots clears the previous wave's settings.
            BelroTo.Duel.DuelAIManager.SetNewWave(0, Bot.Difficulty.Very_Easy);
            ChangeStatus(Status.Preparing);
        }
    }
}
