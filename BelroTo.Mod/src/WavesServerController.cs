/*
 * Runs a cooperative wave-defence mode on the server, where players in the mode hold off
 * successive bot waves that breach a castle. The constructor locates spawn props, wires connection
 * events, sets combat rules and registers Update to run each battle frame. Update moves between
 * Preparing and Started: a preparation timer starts a wave through WavesAIManager, and after a
 * short grace period with every bot dead it grants rewards and calls NextWave. Every player in the
 * mode dead, castle HP reaching zero, or clearing the last wave ends the run through EndWaves,
 * which resets to wave zero. Counters, player lists and CastleHp live in fields read and written
 * by all of these steps, and changes are broadcast to clients through network messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Battlegrounds.Logic;
using static BelroTo.Mod.Battlegrounds.Logic.Projectiles;
using BelroTo.Mod.Utils;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Network = BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class WavesServerController : LobbyPartServerController
    {
        public const string WAVES_TITLE_TEXT      = "Protector";
        /// <summary>
        /// Size cap of PlayersInMode; OnPlayerConnected sends anyone arriving at or above it to the
        /// spectator team.
        /// </summary>
        public const int    WAVES_MAX_PLAYERS     = 15;

        private const string WAVES_PLAYERS_SPAWN_POINTS_NAMES = "waves_mode_spawn_point_players";

        private const int   MAX_WAVE_DIFFICULTY         = 20;
        private const float PREPERATION_TIME            = 5f;
        private const float LONG_PREPERATION_TIME       = 15f;
        private const float CONDITION_GRACE_TIME        = 3f;
        /// <summary>
        /// Minimum PlayersThisRound count before an MVP is chosen at the end of a wave.
        /// </summary>
        private const int   PLAYERS_FOR_MVP             = 5;
        /// <summary>
        /// HP that every tenth cleared wave restores the castle to when it is lower.
        /// </summary>
        private const int   CASTLE_REINFORCE_HP         = 5;

        private readonly Prop wavesSpawnPointPlayer;
        private readonly SpawnpointPositions wavesPlayerSpawnPositions;

        private const string WAVES_BOTS_SPAWN_POINTS_NAMES = "waves_mode_spawn_point_bots";
        private List<Prop> wavesSpawnPointsBots = new List<Prop>();
        private List<SpawnpointPositions> wavesBotsSpawnPositions = new List<SpawnpointPositions>();

        private const string WAVES_SPECTATOR_SPAWN_POINTS_NAMES = "waves_mode_spawn_point_spectators";
        private List<Prop> wavesSpawnPointsSpectators = new List<Prop>();
        private List<SpawnpointPositions> wavesSpectatorsSpawnPositions = new List<SpawnpointPositions>();

        /// <summary>
        /// Round-robin cursor over the spectator spawn points, advanced and wrapped in
        /// RespawnPlayer.
        /// </summary>
        private int _wavesSpectatorSpawnCount;

        /// <summary>
        /// Round-robin cursor over the bot spawn points, advanced and wrapped in RespawnPlayer.
        /// </summary>
        private int _wavesBotSpawnCount;

        public int WaveNumber = 0;
        public int CastleHp;

        /// <summary>
        /// Roster of players taking part, as opposed to spectators; PlayersThisRound is the subset
        /// alive when the current wave started.
        /// </summary>
        public List<Network.Player> PlayersInMode = new List<Network.Player>();
        public List<Network.Player> PlayersThisRound = new List<Network.Player>();
        /// <summary>
        /// Players who are removed as kicked if they are dead when a preparation period ends:
        /// everyone in the mode at wave start, plus anyone joining while a wave runs.
        /// </summary>
        public List<Network.Player> ValidAFKers = new List<Network.Player>();

        /// <summary>
        /// Seconds spent in the current WaveStatus; ChangeStatus zeroes it and only UpdatePreparing
        /// advances it.
        /// </summary>
        public float TimeInStatus;
        public Status WaveStatus = Status.Preparing;

        private double _timeStart;
        /// <summary>
        /// False until a player is alive after a reset; while false the preparation timer does not
        /// advance and no wave starts.
        /// </summary>
        public bool Initialised = false;

        /// <summary>
        /// Set by any castle breach during a wave; it withholds the round XP for that wave unless
        /// it is the final one.
        /// </summary>
        private bool _castleBreachedThisWave;

        /// <summary>
        /// Grace timers that keep the victory and defeat checks in UpdateStarted from firing on a
        /// single frame.
        /// </summary>
        private float timeSinceVictory;
        private float timeSinceDefeat;

        private const int MESSAGE_FREQUENCY = 5;
        
        /// <summary>
        /// XP per cleared wave, indexed by WaveNumber - 1; its 35 entries also set the last wave,
        /// since reaching WaveNumber 35 triggers OnAllWavesComplete.
        /// </summary>
        private static int[] XP_REWARD_VALUES = {
            10, 11, 12, 13, 14, 15, 16, 17, 18, 20,
            21, 22, 24, 26, 28, 29, 31, 34, 36, 39,
            41, 43, 45, 47, 49, 52, 54, 57, 60, 63,
            66, 69, 73, 150, 300
        };

        /// <summary>
        /// Waves that grant two chests on clearing, keyed by wave number; the value is passed to
        /// RewardsManager.GenerateRarity to pick the actual rarity.
        /// </summary>
        private static Dictionary<int, Rarity> CHEST_REWARDS = new Dictionary<int, Rarity>()
        {
            { 5, Rarity.Common },
            { 10, Rarity.Rare },
            { 15, Rarity.Common },
            { 20, Rarity.Rare },
            { 25, Rarity.Common },
            { 35, Rarity.Legendary }
        };

        public enum Status
        {
            Preparing = 0,
            Started   = 1
        }

        /// <summary>
        /// Collects the player, bot and spectator spawn props by name and builds a
        /// SpawnpointPositions helper around each one. The player spawn prop must exist, because
        /// its Position is read without a null check.
        /// </summary>
        public WavesServerController()
        {
            wavesSpawnPointPlayer = World.Props.FirstOrDefault(prop => Helper.Name(prop) == WAVES_PLAYERS_SPAWN_POINTS_NAMES);
            wavesPlayerSpawnPositions = new SpawnpointPositions(wavesSpawnPointPlayer.Position.Translation, 5, 3);

            wavesSpawnPointsBots = World.Props.Where(prop => Helper.Name(prop) == WAVES_BOTS_SPAWN_POINTS_NAMES).ToList();
            foreach (var bots_spawn_point in wavesSpawnPointsBots)
            {
                wavesBotsSpawnPositions.Add(new SpawnpointPositions(bots_spawn_point.Position.Translation, 5, 3));
            }

            wavesSpawnPointsSpectators = World.Props.Where(prop => Helper.Name(prop) == WAVES_SPECTATOR_SPAWN_POINTS_NAMES).ToList();
            foreach (var spectators_spawn_point in wavesSpawnPointsSpectators)
            {
                wavesSpectatorsSpawnPositions.Add(new SpawnpointPositions(spectators_spawn_point.Position.Translation, 5, 3));
            }

            // Event subbings
            BattleEvent.NetworkPlayerConnected(BelroTo.Game.BattlegroundsServerController.OnPlayerConnected);
            // Connection chain: network connect goes to BattlegroundsServerController, its
            // PlayerDataObtained goes to PlayersEventsManager, and its PlayerInitialized reaches
            // OnPlayerConnected here, so setup here runs after the player data exists.
            BelroTo.Game.BattlegroundsServerController.PlayerDataObtained += BelroTo.Game.PlayersEventsManager.OnPlayerConnected;
            BelroTo.Game.PlayersEventsManager.PlayerInitialized           += OnPlayerConnected;

            // Disconnects pass through OnPlayerDisconnected here first, which forwards them to
            // PlayersEventsManager.
            BattleEvent.NetworkPlayerDisconnected(OnPlayerDisconnected);
            BelroTo.Game.PlayersEventsManager.PlayerDisconnected += BelroTo.Game.BattlegroundsServerController.OnPlayerDisconnected;

            // Hits are allowed only while a wave is Started and when neither agent is on the
            // spectator team, so nothing can be hit during preparation.
            My.Gamemode.LogicCombat.AgentCanBeHitByAgent = (victim, attacker) =>
                !(PlayerExtension.GetPlayerData<PlayerData>(victim).Team.Id == (int) WavesGamemode.TeamType.spectators ||
                  PlayerExtension.GetPlayerData<PlayerData>(attacker).Team.Id == (int) WavesGamemode.TeamType.spectators) && WaveStatus == Status.Started;

            // Damage needs at least one side to belong to a player, so bots cannot damage each
            // other.
            My.Gamemode.LogicCombat.AgentCanDamageAgent = (agent, agent1) =>
                agent.Player != null || agent1.Player != null;

            _timeStart = World.Time;
            BattleEvent.BattleFrameStarted(Update);

            // Puts the mode into its wave-zero, uninitialised Preparing state before the first
            // frame.
            ResetWaves();
        }

        /// <summary>
        /// Kills the target with a fall-death animation and leaves its position unchanged.
        /// </summary>
        public void TeleportAndKill(Agent target)
        {
            target.Get<HumanAgentData>().Die(HitAnimations.Instance.GetFallDeathAnimation(target), false);
        }
        
        /// <summary>
        /// Moves the agent to a position from the player spawn helper while keeping its rotation.
        /// </summary>
        public void TeleportAgentToWaves(Agent target)
        {
            var ground_pos            = wavesPlayerSpawnPositions.GetSpawnPosition();
            var new_position          = target.Position.ReplaceTranslation(ground_pos);
            target.Position = new_position;
        }

        /// <summary>
        /// Damage per breach is 1 for a Skirmisher, 5 for a Boss and 2 for any other class, and HP
        /// is clamped to 0..10. Example: CastleHp 3 with a Boss breach gives -2, clamped to 0,
        /// which ends the run.
        /// </summary>
        public void OnBotBreachedCastle(WavesClass w_class)
        {
            var damage = 0;

            if (w_class == WavesClass.Skirmisher)
            {
                damage = 1;
            }
            else if (w_class == WavesClass.Boss)
            {
                damage = 5;
            }
            else
            {
                damage = 2;
            }


            CastleHp = (int) Mathf.Clamp((CastleHp - damage), 0f, 10f);

            _castleBreachedThisWave = true;

            WavesNetworkMessages.CastleBreachedMessage.SendToInitializedClients(CastleHp, w_class, damage);

            if (CastleHp <= 0)
            {
                EndWaves();
            }
        }

        /// <summary>
        /// Kills a still-living agent of the leaving player before handing the disconnect on to
        /// PlayersEventsManager.
        /// </summary>
        private void OnPlayerDisconnected(Network.Player player)
        {
            Agent agent = player.Agent;

            if (agent != null && agent.Valid && agent.IsAlive)
            {
                agent.Get<HumanAgentData>().Die(HitAnimations.Instance.GetFallDeathAnimation(agent), true);
            }

            BelroTo.Game.PlayersEventsManager.OnPlayerDisconnected(player);
        }
        
        /// <summary>
        /// Brings a newly initialised client up to date in order: every existing wave bot, then the
        /// current roster, then its team. The mode is joined only if it has room; otherwise the
        /// player spectates. InitFinished is sent last, after all the state messages.
        /// </summary>
        private void OnPlayerConnected(Network.Player player)
        {
            foreach (var wavesBot in BelroTo.Waves.WavesAIManager.WaveBots)
            {
                SendBotInfoToNewPlayer(player, wavesBot);
            }

            OnNewPlayerJoined(player);

            if (PlayersInMode.Count >= WAVES_MAX_PLAYERS)
            {
                player.Get<PlayerData>().Team = My.Gamemode.Teams[(int) WavesGamemode.TeamType.spectators];
            }
            else
            {
                player.Get<PlayerData>().Team = My.Gamemode.Teams[(int) WavesGamemode.TeamType.waves_players];
                AddPlayer(player);
            }

            BelroTo.Game.BattlegroundsServerController.CheckPendingLowPlayerNotification(player, true, true);
            WavesNetworkMessages.InitFinished.SendToClient(player);
        }

        /// <summary>
        /// Tells one client about a bot's identity, team, stats, weapon and difficulty, and about
        /// its agent as well when the bot is alive.
        /// </summary>
        private void SendBotInfoToNewPlayer(Network.Player player, Bot bot)
        {
            var player_data = bot.PlayerData as WavesPlayerData;

            WavesNetworkAiSync.BotAddedMessage.SendToClient(player, player_data.Id, player_data.Name, player_data.Team.Id, player_data.Kills, player_data.Deaths, (int) bot.WeaponType, (int) bot.SelectedDifficulty);
            if (bot.PlayerData.IsAlive())
            {
                WavesNetworkAiSync.BotSpawnedMessage.SendToClient(player, bot.PlayerData.Id, bot.Agent.Id);
            }
        }

        public bool SpaceForNewPlayer()
        {
            return PlayersInMode.Count() < WAVES_MAX_PLAYERS;
        }

        /// <summary>
        /// A player added during a running wave goes straight into ValidAFKers. The countdown sent
        /// to clients is -1 unless the mode is preparing and initialised. WaveJoined records the
        /// wave the player joined on.
        /// </summary>
        public void AddPlayer(Network.Player player)
        {
            float timeUntilNextWave = -1f;
            if(WaveStatus == Status.Preparing && Initialised)
            {
                timeUntilNextWave = GetTimeUntilNextWave();
            }
            if (WaveStatus == Status.Started)
            {
                ValidAFKers.Add(player);
            }
            PlayersInMode.Add(player);
            player.Get<WavesPlayerData>().WaveJoined = WaveNumber;
            player.Get<PlayerData>().Team = My.Gamemode.Teams[(int) WavesGamemode.TeamType.waves_players];
            
            WavesNetworkMessages.PlayerJoinedWaves.SendToInitializedClients(player.Id, WaveNumber, timeUntilNextWave, (WaveStatus == Status.Started), CastleHp);
            WavesNetworkMessages.WavesPopulation.SendToInitializedClients(PlayersInMode.Count);
        }

        /// <summary>
        /// Removes the player from all three lists. A player whose Id is -1 gets no team change or
        /// leave broadcast, but the population count is always resent.
        /// </summary>
        public void RemovePlayer(Network.Player player, bool kicked)
        {
            PlayersInMode.Remove(player);
            PlayersThisRound.Remove(player);
            ValidAFKers.Remove(player);
            
            if (player.Id != -1)
            {
                player.Get<PlayerData>().Team = My.Gamemode.Teams[(int) WavesGamemode.TeamType.spectators];
            
                WavesNetworkMessages.PlayerLeftWaves.SendToInitializedClients(player.Id, kicked);
            }
            WavesNetworkMessages.WavesPopulation.SendToInitializedClients(PlayersInMode.Count);
        }

        /// <summary>
        /// Remaining preparation time, clamped at zero. The first wave gets the long period.
        /// Example: WaveNumber 1 and TimeInStatus 4 gives 15 - 4 = 11 seconds.
        /// </summary>
        public float GetTimeUntilNextWave()
        {
            return Mathf.Clamp((WaveNumber-1 == 0 ? LONG_PREPERATION_TIME : PREPERATION_TIME) - TimeInStatus, 0f, 1000000f);
        }

        /// <summary>
        /// TimeInStatus is zeroed before the countdown is computed, so clients get the full
        /// preparation time. Starting a wave clears CanRestartServer, and only ResetWaves sets it
        /// again.
        /// </summary>
        private void ChangeStatus(Status status)
        {
            WaveStatus = status;
            TimeInStatus = 0f;

            float timeUntilNextWave = -1f;
            if(WaveStatus == Status.Preparing && Initialised)
            {
                timeUntilNextWave = GetTimeUntilNextWave();
            }

            if (WaveStatus == Status.Started)
            {
                CanRestartServer = false;
            }

            WavesNetworkMessages.UpdateWavesStatus.SendToInitializedClients(WaveNumber, timeUntilNextWave, (WaveStatus == Status.Started), CastleHp);
        }

        /// <summary>
        /// Per-frame entry point. Before initialisation it waits for at least one living player in
        /// the mode, then starts wave 1 through NextWave and broadcasts the status. Invalid players
        /// are then pruned before the state-specific update runs.
        /// </summary>
        private void Update(float time)
        {
            var alive_players_this_round = PlayersInMode.Where(a => a.Get<PlayerData>().IsAlive()).Count();

            if (!Initialised)
            {
                // After ResetWaves, WaveNumber is 0, so in practice this waits for someone in the
                // mode to be alive.
                if (WaveNumber != 0 || alive_players_this_round > 0)
                {
                    NextWave();
                    Initialised = true;

                    float timeUntilNextWave = -1f;
                    if (WaveStatus == Status.Preparing)
                    {
                        timeUntilNextWave = GetTimeUntilNextWave();
                    }

                    WavesNetworkMessages.UpdateWavesStatus.SendToInitializedClients(WaveNumber, timeUntilNextWave, (WaveStatus == Status.Started), CastleHp);
                }
            }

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

        /// <summary>
        /// Counts up the preparation time. When the time runs out, it removes dead players listed
        /// in ValidAFKers as kicked, asks WavesAIManager for the new wave with a zero-based index
        /// and the alive count, snapshots the living players as PlayersThisRound, refills
        /// ValidAFKers with the whole roster, and starts the wave.
        /// </summary>
        private void UpdatePreparing(float time)
        {
            // Taken before any dead players are removed; removing players who are already dead
            // does not change this count.
            var alive_players_this_round = PlayersInMode.Where(a => a.Get<PlayerData>().IsAlive()).Count();

            if (Initialised)
            {
                TimeInStatus += time;
                // Uses the same threshold as GetTimeUntilNextWave: 15 seconds for wave 1 and 5
                // seconds afterwards.
                if (TimeInStatus > ((WaveNumber == 1) ? LONG_PREPERATION_TIME : PREPERATION_TIME))
                {
                    var dead_players_this_round = PlayersInMode.Where(a => !a.Get<PlayerData>().IsAlive()).ToList();
                    for (int i = 0; i < dead_players_this_round.Count; i++)
                    {
                        if (ValidAFKers.Contains(dead_players_this_round[i]))
                        {
                            RemovePlayer(dead_players_this_round[i], true);
                        }
                    }

                    BelroTo.Waves.WavesAIManager.SetNewWave(WaveNumber - 1, alive_players_this_round);

                    PlayersThisRound = PlayersInMode.Where(p => p.Get<PlayerData>().IsAlive()).ToList();
                    ValidAFKers = PlayersInMode.ToList();

                    ChangeStatus(Status.Started);
                }
            }
        }

        /// <summary>
        /// Defeat is checked before victory, so if both sides are dead the run ends. Either outcome
        /// waits until its timer has passed CONDITION_GRACE_TIME, and any frame where both sides
        /// have someone alive zeroes both timers. Example with 1-second frames: the defeat timer
        /// goes 0, 1, 2, 3, 4, and the fifth dead frame ends the run.
        /// </summary>
        private void UpdateStarted(float time)
        {
            if (PlayersAllDead())
            {
                if (timeSinceDefeat <= CONDITION_GRACE_TIME)
                {
                    timeSinceDefeat += time;
                    return;
                }

                EndWaves();
            }
            else if (BotsAllDead())
            {
                if (timeSinceVictory <= CONDITION_GRACE_TIME)
                {
                    timeSinceVictory += time;
                    return;
                }

                // With at least five players, the MVP is the one with the highest score gained
                // this wave (Score minus PreviousWaveScore). Among players tied on that gain, the
                // one with the highest total Score is chosen, and every round player is told the
                // name and the score gained.
                Network.Player mvp = null;
                if (PlayersThisRound.Count >= PLAYERS_FOR_MVP)
                {
                    var    top_scorer = PlayersThisRound.OrderBy(a   => a.Get<PlayerData>().Score - ((WavesPlayerData)a.Get<PlayerData>()).PreviousWaveScore).Reverse().FirstOrDefault();
                    var    top_score  = top_scorer.Get<PlayerData>().Score - ((WavesPlayerData)top_scorer.Get<PlayerData>()).PreviousWaveScore;
                    mvp = PlayersThisRound.Where(a => a.Get<PlayerData>().Score - ((WavesPlayerData)a.Get<PlayerData>()).PreviousWaveScore >= top_score)
                                          .OrderBy(a => a.Get<PlayerData>().Score).Reverse().FirstOrDefault();

                    for (int i = 0; i < PlayersThisRound.Count; i++)
                    {
                        WavesNetworkMessages.WavesMVPMessage.SendToClient(PlayersThisRound[i], mvp.Get<PlayerData>().GetName(Color.White, false), top_score);
                    }

                    BelroTo.QuestEvents?.OnPlayerMVPGamemode(mvp);
                }
                
                for (int i = 0; i < PlayersThisRound.Count; i++)
                {
                    var player = PlayersThisRound[i];
                    
                    // Players no longer valid are removed from the mode without being kicked, and
                    // they skip all rewards.
                    if (player != null && player.Id != -1 && player.Get<PlayerData>() != null)
                    {
                        // Round XP is paid only if no bot breached the castle this wave, or on the
                        // final wave regardless. Example: clearing wave 1 cleanly gives 10 XP, or
                        // 15 for the MVP.
                        if (!_castleBreachedThisWave || WaveNumber >= XP_REWARD_VALUES.Length)
                        {
                            if (mvp != null && mvp == player)
                            {
                                player.Get<BattlegroundsPlayerData>().EarnXp(XP_REWARD_VALUES[WaveNumber - 1] + 5, Battlegrounds.Logic.Battlegrounds.XpRewards.BotWavesMVP);
                            }
                            else
                            {
                                player.Get<BattlegroundsPlayerData>().EarnXp(XP_REWARD_VALUES[WaveNumber - 1], Battlegrounds.Logic.Battlegrounds.XpRewards.BotWavesRound);
                            }
                        }

                        // On chest waves each valid player gets two chests of the generated
                        // rarity, and the notification puts the count of 2 in the matching rarity
                        // slot.
                        if (CHEST_REWARDS.ContainsKey(WaveNumber))
                        {
                            var manager = BelroTo.Game.RewardsManager;
                            var rarity = manager.GenerateRarity(CHEST_REWARDS[WaveNumber]);
                            string reason = " for completing Wave " + WaveNumber;
                            BattlegroundsNetworkMessages.ChestsReceivedNotification.SendToClient(player,
                                rarity is Rarity.Common ? 2 : 0,
                                rarity is Rarity.Rare ? 2 : 0,
                                rarity is Rarity.Legendary ? 2 : 0,
                                0,
                                reason);
                            manager.GrantChestsAndTroopsToPlayer(player, new List<ChestCountDto>{new ChestCountDto(rarity, 2)}, false);
                        }

                        // On every tenth wave the castle is raised to CASTLE_REINFORCE_HP if it is
                        // below it. The check runs per player but only takes effect once.
                        if (WaveNumber % 10 == 0 && CastleHp < CASTLE_REINFORCE_HP)
                        {
                            CastleHp = CASTLE_REINFORCE_HP;
                            WavesNetworkMessages.CastleReinforced.SendToInitializedClients(CastleHp);
                        }
                        
                        ((WavesPlayerData)player.Get<PlayerData>()).PreviousWaveScore = player.Get<PlayerData>().Score;

                        // Survivors are refitted for the next wave: a lost shield is restored,
                        // health and shield HP are restored, and projectiles are refilled.
                        if (player.Agent != null && player.Agent.Id != -1 && player.Agent.IsAlive)
                        {
                            ResetShield(player.Agent);
                            ResetHealth(player.Agent);
                            ResetProjectiles(player.Agent);
                        }
                    }
                    else
                    {
                        RemovePlayer(player, false);
                    }
                    
                    // WaveStreak counts waves survived; it rises only for players whose agent is
                    // still alive at the end of the wave.
                    if (player.Agent != null && player.Agent.IsAlive)
                    {
                        player.Get<WavesPlayerData>().WaveStreak++;
                    }

                    BelroTo.QuestEvents?.OnHYGWaveComplete(player, WaveNumber);
                }
                
                // Clearing wave 35, the last index of XP_REWARD_VALUES, ends the run with titles
                // instead of starting another wave.
                if (WaveNumber >= XP_REWARD_VALUES.Length)
                {
                    OnAllWavesComplete();
                    return;
                }

                NextWave();
            }
            else
            {
                timeSinceVictory = 0f;
                timeSinceDefeat = 0f;
            }
        }

        /// <summary>
        /// Refills the equipped projectile pack and sends the new counts to the owning client. It
        /// does nothing for agents without a pack.
        /// </summary>
        public void ResetProjectiles(Agent agent)
        {
            if (agent == null)
            {
                return;
            }
            
            var humanData = agent.Get<HumanAgentData>();
            if (humanData.Inventory.ProjectilePackEquipped != null)
            {
                humanData.Inventory.ProjectilePackEquipped.RefreshAllProjectiles();
                if (agent.Player != null)
                {
                    SynchronizeProjectiles.SendToClient(agent.Player, Helper.ProjectilesIndex(humanData.Inventory.ProjectilePackEquipped, humanData), Helper.ProjectilesAmount(humanData.Inventory.ProjectilePackEquipped), true);
                }
            }
        }

        /// <summary>
        /// Only when no shield is equipped: re-adds the first shield in the player's selected items
        /// and triggers a weapon-switch message so the shield is set up.
        /// </summary>
        public void ResetShield(Agent agent)
        {
            if (agent == null)
            {
                return;
            }
            
            var humanData = agent.Get<HumanAgentData>();
            var battlegroundsPlayerData = PlayerExtension.GetPlayerData<BattlegroundsPlayerData>(agent);
            if (humanData != null && battlegroundsPlayerData != null && humanData.Inventory.ShieldEquipped == null)
            {
                var shield_blueprint = battlegroundsPlayerData.SelectedItems.FirstOrDefault(item => item.Type == ItemBlueprintType.Shield);
                if (shield_blueprint != null)
                {
                    humanData.Inventory.AddItem(shield_blueprint.CreateInstance(), true);
                    humanData.Combat.ReceivedWeaponSwitchMessage(true);
                }
            }
        }

        /// <summary>
        /// Restores health, and the HP of an equipped shield, to their maxima, then sends both
        /// values to the owning client if the player is valid.
        /// </summary>
        public void ResetHealth(Agent agent)
        {
            if (agent == null)
            {
                return;
            }
            
            var humanData = agent.Get<HumanAgentData>();
            if (humanData != null)
            {
                humanData.Health = humanData.MaxHealth;
                if (humanData.Inventory.ShieldEquipped != null)
                {
                    humanData.Inventory.ShieldEquipped.Hp = humanData.Inventory.ShieldEquipped.MaxHp;
                }
                
                if (agent.Player != null && agent.Player.Valid)
                {
                    CombatNetworkMessages.SetAgentHealth.SendToClient(agent.Player, agent.Id, humanData.Health);
                }
                    
                if (agent.Player != null && agent.Player.Valid && humanData.Inventory.ShieldEquipped != null)
                {
                    CombatNetworkMessages.SetAgentShield.SendToClient(agent.Player, agent.Id, humanData.Inventory.ShieldEquipped.Hp);
                }
            }
        }

        /// <summary>
        /// Collects null or Id -1 entries first and removes them afterwards, because RemovePlayer
        /// changes PlayersInMode while it is being iterated.
        /// </summary>
        private void CleanPlayersInMode()
        {
            var to_remove = new List<Network.Player>();
            for (int i = 0; i < PlayersInMode.Count; i++)
            {
                var playerInMode = PlayersInMode[i];
                if (playerInMode == null || playerInMode.Id == -1)
                {
                    to_remove.Add(playerInMode);
                }
            }
            for (int i = 0; i < to_remove.Count; i++)
            {
                RemovePlayer(to_remove[i], false);
            }
        }

        /// <summary>
        /// Returns true when the roster is empty, so a running wave with nobody in the mode ends in
        /// defeat after the grace period.
        /// </summary>
        private bool PlayersAllDead()
        {
            var    result = true;

            for (int i = 0; i < PlayersInMode.Count; i++)
            {
                if (PlayersInMode[i].Get<PlayerData>().IsAlive())
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Also returns true when WaveBots is empty.
        /// </summary>
        private bool BotsAllDead()
        {
            var result = true;
            var waveBots = BelroTo.Waves.WavesAIManager.WaveBots;

            for (int i = 0; i < waveBots.Count; i++)
            {
                if (waveBots[i].PlayerData.IsAlive())
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// The progress message goes out when the wave just finished is a multiple of five, counted
        /// before the increment, so it is sent with 0 on the first start of a run. The clear-breach
        /// flag and the grace timers are reset so the new wave starts clean.
        /// </summary>
        private void NextWave()
        {
            if (WaveNumber % MESSAGE_FREQUENCY == 0)
            {
                WavesNetworkMessages.WavesProgressMessage.SendToInitializedClients(WaveNumber);
            }
            
            _castleBreachedThisWave = false;
            
            WaveNumber++;
            
            for (int i = 0; i < PlayersInMode.Count; i++)
            {
                WavesNetworkMessages.WavesContentsMessage.SendToClient(PlayersInMode[i], WaveNumber);
            }
            
            ChangeStatus(Status.Preparing);

            timeSinceVictory = 0f;
            timeSinceDefeat = 0f;
        }

        /// <summary>
        /// Sends the existing roster to one joining client with a countdown of -1, followed by the
        /// population count.
        /// </summary>
        public void OnNewPlayerJoined(Network.Player player)
        {
            for (int i = 0; i < PlayersInMode.Count; i++)
            {
                if (PlayersInMode[i].Id != -1)
                {
                    WavesNetworkMessages.PlayerJoinedWaves.SendToClient(player, PlayersInMode[i].Id, WaveNumber, -1f, (WaveStatus == Status.Started), CastleHp);
                }
            }
            
            WavesNetworkMessages.WavesPopulation.SendToClient(player, PlayersInMode.Count);
        }

        /// <summary>
        /// Spawns a bot, player or spectator and returns nothing. Bots and spectators cycle through
        /// their spawn points in turn. Example with three bot points: the cursor goes 0, 1, 2, and
        /// after the third spawn it wraps back to 0. Their positions are snapped to the ground.
        /// Players spawn around the player spawn point. Players and spectators face the first bot
        /// spawn origin.
        /// </summary>
        public void RespawnPlayer(WavesPlayerData data)
        {
            Transform spawn_position = new Transform();

            if (data.Bot is WavesBot)
            {
                var spawning_point = wavesSpawnPointsBots[_wavesBotSpawnCount++ % wavesSpawnPointsBots.Count];
                var spawning_position = wavesBotsSpawnPositions[_wavesBotSpawnCount % wavesSpawnPointsBots.Count];
                if (_wavesBotSpawnCount >= wavesBotsSpawnPositions.Count)
                {
                    _wavesBotSpawnCount -= wavesBotsSpawnPositions.Count;
                }
                
                spawn_position                  = spawning_point.Position;
                spawn_position = spawn_position.ReplaceTranslation(spawn_position.Translation.ToGround());
            }
            else if (data.Team.Id == (int) WavesGamemode.TeamType.waves_players)
            {
                spawn_position = wavesSpawnPointPlayer.Position;
                spawn_position = spawn_position.ReplaceTranslation(wavesPlayerSpawnPositions.GetSpawnPosition());
                spawn_position = spawn_position.LookAt(wavesBotsSpawnPositions.FirstOrDefault().Origin);
            }
            else
            {
                var spawning_point = wavesSpawnPointsSpectators[_wavesSpectatorSpawnCount++ % wavesSpawnPointsSpectators.Count];
                var spawning_position = wavesSpectatorsSpawnPositions[_wavesSpectatorSpawnCount % wavesSpawnPointsSpectators.Count];
                if (_wavesSpectatorSpawnCount >= wavesSpectatorsSpawnPositions.Count)
                {
                    _wavesSpectatorSpawnCount -= wavesSpectatorsSpawnPositions.Count;
                }

                spawn_position = spawning_point.Position;
                spawn_position = spawn_position.ReplaceTranslation(spawn_position.Translation.ToGround());
                spawn_position = spawn_position.LookAt(wavesBotsSpawnPositions.FirstOrDefault().Origin);
            }

            My.Gamemode.PlayerSpawnQueue.Spawn(data, spawn_position);
        }

        /// <summary>
        /// Requests a title from the master server for each player in PlayersThisRound, broadcasts
        /// that wave 35 is complete, and then ends the run.
        /// </summary>
        private void OnAllWavesComplete()
        {
            // Grant titles
            for (int i = 0; i < PlayersThisRound.Count; i++)
            {
                var player = PlayersThisRound[i].Get<BattlegroundsPlayerData>();
                My.MasterServer.Get(
                    $"api/BattlegroundsServers/AddTitle/{player.CharacterId}?titletext={WAVES_TITLE_TEXT}&steamid={player.SteamId}");
            }
            WavesNetworkMessages.WavesProgressMessage.SendToInitializedClients(35);
            EndWaves();
        }

        /// <summary>
        /// Makes the remaining wave bots harmless before resetting the waves.
        /// </summary>
        private void EndWaves()
        {
            BelroTo.Waves.WavesAIManager.MakeWaveBotsHarmless();

            ResetWaves();
        }

        /// <summary>
        /// Restores the castle to its base HP, sets the wave to zero, kills every living player in
        /// the mode, and clears Initialised so the next run waits for a living player. Because
        /// ChangeStatus runs while Initialised is false, clients get a countdown of -1.
        /// </summary>
        private void ResetWaves()
        {
            CastleHp = WavesGamemode.CASTLE_BASE_HP;
            WaveNumber = 0;

            for (int i = 0; i < PlayersInMode.Count; i++)
            {
                PlayersInMode[i].Get<WavesPlayerData>().WaveJoined = 0;
                if (PlayersInMode[i].Agent != null && PlayersInMode[i].Agent.IsAlive)
                {
                    PlayersInMode[i].Agent.Get<HumanAgentData>().Die(HitAnimations.Instance.GetFallDeathAnimation(PlayersInMode[i].Agent), false);
                }
            }

            Initialised = false;
            CanRestartServer = true;
            
            // Tells WavesAIManager to set up wave zero with no players.
            BelroTo.Waves.WavesAIManager.SetNewWave(WaveNumber, 0);

            ChangeStatus(Status.Preparing);
        }
    }
}
