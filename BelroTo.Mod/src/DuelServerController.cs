/*
 * Runs the server side of three mini-games (one-on-one duels, waves and arena): it picks spawn
 * transforms, tracks each duel's lifecycle, awards XP and syncs duel and bot state to clients. The
 * constructor gathers spawn props from the world by name and wires connection, combat and
 * per-frame events. A hit attempt between two agents that are in no mini-game and no active duel
 * calls DuelProposed. DuelProposed records a Proposed duel, or accepts one when the original
 * target hits back; DuelConfirmed then moves it to Accepted. Update promotes Accepted duels to
 * Started after a countdown and drops expired ones. OnAgentKilled and CancelActiveDuels end duels.
 * All of them share the duel list held by BelroTo.Duel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using static BelroTo.DuelNetworkMessages;
using BelroTo.Mod;
using BelroTo.Mod.Battlegrounds.Logic;
using static BelroTo.Mod.Battlegrounds.Logic.Projectiles;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod {
    internal class DuelServerController
    {
        /// <summary>
        /// Returns the list held by BelroTo.Duel, so every add or remove here changes that same
        /// shared list rather than a copy.
        /// </summary>
        private List<DuelInstance> _duels
        {
            get
            {
                return BelroTo.Duel.Duels;
            }
        }
        
        /// <summary>
        /// Number of props whose name is in SPAWN_POINTS_NAMES, set once in the constructor.
        /// </summary>
        public int SpawnPointCount;
        /// <summary>
        /// Compared against World.Time minus _timeStart in Update; once exceeded, the server
        /// restarts as soon as the waves mode is idle.
        /// </summary>
        public const double RestartServerDelay = 5400;
        /// <summary>
        /// Extra World.Time that must pass after LastWavesEnded before the restart is triggered.
        /// </summary>
        public const double PostWavesResetDelay = 10;

        private Random _random = new Random();

        /// <summary>
        /// Duel spawn props used round-robin for agents that are not DuelistBots.
        /// </summary>
        private List<Prop> _spawnPoints;
        /// <summary>
        /// Round-robin cursor into _spawnPoints, wrapped back below the list count after each use.
        /// </summary>
        private int _duelSpawnCount;
        private static List<string> SPAWN_POINTS_NAMES = new List<string>{"spawn_point", "spawn_point_easy", "spawn_point_normal", "spawn_point_hard"};

        /// <summary>
        /// One SpawnpointPositions helper per duel spawn prop, built once so respawns reuse it
        /// instead of rebuilding it.
        /// </summary>
        private Dictionary<Prop, SpawnpointPositions> _spawnPointPositions = new Dictionary<Prop, SpawnpointPositions>();

        /// <summary>
        /// Per-difficulty spawn lists, slot 0 for Easy through slot 2 for Hard; each holds the
        /// generic "spawn_point" props plus the ones whose name contains that difficulty.
        /// </summary>
        List<Prop>[] _duelBotSpawnPoints = new List<Prop>[3];

        /// <summary>
        /// For each difficulty slot, the subset of _spawnPointPositions whose keys are that slot's
        /// props.
        /// </summary>
        Dictionary<Prop, SpawnpointPositions>[] _duelBotSpawnPositions = new Dictionary<Prop, SpawnpointPositions>[3];

        /// <summary>
        /// Round-robin cursor for each difficulty slot, wrapped the same way as _duelSpawnCount.
        /// </summary>
        int[] _duelBotSpawnCount = new int[3];
        
        private const String WAVES_PLAYERS_SPAWN_POINTS_NAMES = "waves_mode_spawn_point_players";
        private List<Prop> wavesSpawnPointsBots = new List<Prop>();
        private Prop wavesSpawnPointPlayer;
        private SpawnpointPositions wavesPlayerSpawnPositions;
        /// <summary>
        /// Round-robin cursor shared by every waves bot respawn.
        /// </summary>
        private int _wavesBotSpawnCount = 0;

        private const String WAVES_BOTS_SPAWN_POINTS_NAMES = "waves_mode_spawn_point_bots";
        private List<SpawnpointPositions> wavesBotsSpawnPositions = new List<SpawnpointPositions>();

        private const String ARENA_SPAWN_POINTS_NAMES = "arena_mode_spawn_point";
        private List<Prop> arenaSpawnPoints = new List<Prop>();
        private List<SpawnpointPositions> arenaSpawnPositions = new List<SpawnpointPositions>();
        /// <summary>
        /// Round-robin cursor shared by every arena respawn.
        /// </summary>
        private int _arenaSpawnCount = 0;

        /// <summary>
        /// Arrays indexed by ServerType; a slot left null is skipped by OnPlayerDisconnected.
        /// </summary>
        private List<Player>[] playerQueueForMode = new List<Player>[(int)ServerType.Count];
        private List<Player>[] playersJoiningMode = new List<Player>[(int)ServerType.Count];
        private int[] previousAssignedPlayersCount = new int[(int)ServerType.Count];
        /// <summary>
        /// Counts disconnections per mode since the last NotifyPlayerCounts, which zeroes it.
        /// </summary>
        private int[] numPotentiallyJoinedPlayers = new int[(int)ServerType.Count];
        
        private List<ServerTypePlayerStats> serverPlayerCountStats = new List<ServerTypePlayerStats>();
        private bool sendStatsUpdatePending = false;
        /// <summary>
        /// Last list passed to NotifyPlayerCounts; sendStatsUpdatePending is raised whenever it is
        /// replaced.
        /// </summary>
        private List<ServerTypePlayerStatsDto> latestPlayerStatsFromMaster;

        /// <summary>
        /// -1 means "not recorded yet"; Update writes the time once the restart delay has passed
        /// and the wave number is 0.
        /// </summary>
        public double LastWavesEnded = -1;

        /// <summary>
        /// Players at or above this level earn no XP from the bot-duel rewards in OnAgentKilled.
        /// </summary>
        private const int MAX_LEVEL_FOR_BOT_XP = 30;

        double timeLastEnoughPlayerCountCheck;

        public DuelServerController()
        {
            // Exact-name match, so a prop named for example "spawn_point_extra" is not a duel
            // spawn.
            _spawnPoints = World.Props.Where(prop => SPAWN_POINTS_NAMES.Contains(prop.Name())).ToList();

            SpawnPointCount = _spawnPoints.Count();
            _spawnPointPositions.Clear();
            
            for (int i = 0; i < _spawnPoints.Count; i++)
            {
                var pos = new SpawnpointPositions(_spawnPoints[i].Position.Translation);
                _spawnPointPositions.Add(_spawnPoints[i], pos);
            }

            for (int i = 0; i < _duelBotSpawnPositions.Length; i++)
            {
                // Slot 0 maps to difficulty Easy, so the three slots cover Easy, Normal and Hard,
                // the difficulties the bots are drawn from. RespawnPlayer undoes this with "- Easy".
                Bot.Difficulty diff = (Bot.Difficulty) (i + (int) Bot.Difficulty.Easy);

                // A prop qualifies for a slot if it is the generic "spawn_point" or its name
                // contains the lowercase difficulty name, so "spawn_point_normal" only lands in
                // the Normal slot.
                _duelBotSpawnPoints[i] = _spawnPoints.Where(prop => prop.Name() == "spawn_point" || 
                                                                                         prop.Name().Contains(diff.ToString().ToLower())).ToList();

                // Keys and values come from _spawnPointPositions, so each slot's dictionary reuses
                // the helpers built above instead of creating new ones.
                _duelBotSpawnPositions[i] = _spawnPointPositions.Where(ar => _duelBotSpawnPoints[i].Contains(ar.Key)).Select(ar => ar.Key).ToDictionary(key => key, key => _spawnPointPositions[key]);
            }

            // The player spawn for waves is the first prop with this exact name; its position is
            // read on the next line.
            wavesSpawnPointPlayer = World.Props.FirstOrDefault(prop => prop.Name() == WAVES_PLAYERS_SPAWN_POINTS_NAMES);
            wavesPlayerSpawnPositions = new SpawnpointPositions(wavesSpawnPointPlayer.Position.Translation);

            // Waves bot and arena spawn props get one SpawnpointPositions each, appended in the
            // same order as the props.
            wavesSpawnPointsBots = World.Props.Where(prop => prop.Name() == WAVES_BOTS_SPAWN_POINTS_NAMES).ToList();
            
            foreach (var spawn in wavesSpawnPointsBots)
            {
                wavesBotsSpawnPositions.Add(new SpawnpointPositions(spawn.Position.Translation));
            }

            arenaSpawnPoints = World.Props.Where(prop => prop.Name() == ARENA_SPAWN_POINTS_NAMES).ToList();
            foreach (var spawn in arenaSpawnPoints)
            {
                arenaSpawnPositions.Add(new SpawnpointPositions(spawn.Position.Translation));
            }

            // Connection runs through a chain: the network event reaches
            // BattlegroundsServerController, whose PlayerDataObtained feeds PlayersEventsManager,
            // whose PlayerInitialized finally calls OnPlayerConnected here, so player data exists
            // by then.
            BattleEvent.NetworkPlayerConnected(BelroTo.Game.BattlegroundsServerController.OnPlayerConnected);
            BelroTo.Game.BattlegroundsServerController.PlayerDataObtained += BelroTo.Game.PlayersEventsManager.OnPlayerConnected;
            BelroTo.Game.PlayersEventsManager.PlayerInitialized += OnPlayerConnected;
            
            // Disconnection enters OnPlayerDisconnected here first, which hands off to
            // PlayersEventsManager at its end; the battlegrounds handler is attached to that
            // manager's PlayerDisconnected event.
            BattleEvent.NetworkPlayerDisconnected(OnPlayerDisconnected);
            BelroTo.Game.PlayersEventsManager.PlayerDisconnected += BelroTo.Game.BattlegroundsServerController.OnPlayerDisconnected;

            // AgentCanBeHitByAgent decides whether a hit happens at all and may also start a duel
            // proposal as a side effect.
            My.Gamemode.LogicCombat.AgentCanBeHitByAgent = AgentCanBeHitByAgent;
            // Damage is refused only when both agents have no Player and both are in the Waves
            // mini-game, so two waves bots never hurt each other; every other pair may deal damage
            // once a hit is allowed.
            My.Gamemode.LogicCombat.AgentCanDamageAgent = (victim, attacker) =>
            {
                var bothAreWavesWizards = victim.Player == null && attacker.Player == null;
                var aWizardHit = ((DuelPlayerData)victim.GetPlayerData<PlayerData>()).CurrentMiniGame ==
                                 DuelPlayerData.MiniGameType.Waves && ((DuelPlayerData)attacker.GetPlayerData<PlayerData>()).CurrentMiniGame == DuelPlayerData.MiniGameType.Waves;
                
                return !(bothAreWavesWizards && aWizardHit);
            };
            
            // The "as" cast with "?." means only attackers whose player data is DuelPlayerData
            // earn the 15 headshot XP.
            BelroTo.Game.LogicCombat.CombatEvents.AgentPerformHeadshot += attacker =>
            {
                (attacker.Get<HumanAgentData>().PlayerData as DuelPlayerData)?.EarnXp(15, Battlegrounds.Logic.Battlegrounds.XpRewards.Headshot);
            };
            

            BattleEvent.BattleFrameStarted(Update);
            // Start of the restart countdown that Update measures with RestartServerDelay.
            _timeStart = World.Time;

            // Engine.Time and World.Time are different clocks here: duel timeouts use Engine.Time,
            // the restart countdown uses World.Time.
            timeLastEnoughPlayerCountCheck = Engine.Time;

            for (var i = 0; i < (int) ServerType.Count; i++)
            {
                // -1 can never equal a real count, so the first comparison against a real count
                // always registers as a change.
                previousAssignedPlayersCount[i] = -1; //we want to ensure first time the value is always set
            }
        }

        /// <summary>
        /// Only kills the agent via Die with the fall-death animation and false as the second
        /// argument; OnPlayerDisconnected passes true instead.
        /// </summary>
        public void TeleportAndKill(Agent target)
        {
            target.Get<HumanAgentData>().Die(HitAnimations.Instance.GetFallDeathAnimation(target), false);
        }

        /// <summary>
        /// Seconds of Engine.Time a Proposed duel waits before it is marked Declined.
        /// </summary>
        const double DuelTimeout = 20;
    
        private double _timeStart;
    
        /// <summary>
        /// Called every battle frame: advances duel states, drops dead duels, then checks whether
        /// the server should restart.
        /// </summary>
        private void Update(float time)
        {
            // Handle timeouts
            foreach( var instance in _duels )
            {
                if(instance.Status == DuelStatus.Proposed)
                {
                    // Strictly greater: a proposal made at Engine.Time 100 is declined on the
                    // first frame after 120.
                    if(Engine.Time - instance.DuelProposedTime > DuelTimeout)
                    {
                        instance.Status = DuelStatus.Declined;
                    }
                }
                if ( instance.Status == DuelStatus.Accepted )
                {
                    // DuelStartTime is set by DuelConfirmed to confirm time + 5, so Accepted lasts
                    // about five seconds; until Started, AgentCanBeHitByAgent does not treat the
                    // two as duelling.
                    if ( Engine.Time > instance.DuelStartTime )
                    {
                        instance.Status = DuelStatus.Started;
                        //Set duel reference on the bots so they can pick each other
                        var bot1 = instance.Dueller1.GetBot<DuelistBot>();
                        var bot2 = instance.Dueller2.GetBot<DuelistBot>();
                        if (bot1 != null)
                        {
                            bot1.SetTargetAgent(instance.Dueller2);
                        }
                        if (bot2 != null)
                        {
                            bot2.SetTargetAgent(instance.Dueller1);
                        }
                    }
                }
            }

            // Pruning happens after the loop because removing from _duels inside the foreach over
            // it would throw.
            _duels.RemoveAll(instance => instance.Status == DuelStatus.Declined || instance.Status == DuelStatus.Finished);

            //Duels lose time and despawn, therefore we need to restart server before that happens.
            if (World.Time > _timeStart + RestartServerDelay)
            {
                // With _timeStart 0, at World.Time 5401 an idle waves mode (wave 0) records
                // LastWavesEnded = 5401, and the restart fires on the first frame after 5411;
                // while a wave is running, recording waits until the wave number returns to 0.
                if (BelroTo.Duel.DuelWavesServerController.WaveNumber == 0 && LastWavesEnded < 0)
                {
                    LastWavesEnded = World.Time;
                }

                // Once LastWavesEnded is non-negative this fires regardless of later wave state,
                // and LastWavesEnded is public, so any caller that sets it also starts the timer.
                if(LastWavesEnded >= 0 && World.Time > LastWavesEnded + PostWavesResetDelay)
                {
                    BelroTo.Game.BattlegroundsServerController.RestartServer();
                }
            }
        }

        /// <summary>
        /// Keeps the agent's rotation and moves only its translation to a point from the waves
        /// player spawn helper.
        /// </summary>
        public void TeleportAgentToWaves(Agent target)
        {
            var position = target.Position.ReplaceTranslation(wavesPlayerSpawnPositions.GetSpawnPosition());
            target.Position = position;
        }

        /// <summary>
        /// Chooses a spawn transform for the agent's mini-game and hands it to the spawn queue; a
        /// mini-game outside the three branches sends the default Transform. Despite its name,
        /// randomLocation selects round-robin spawning, not random spawning.
        /// </summary>
        public void RespawnPlayer(DuelPlayerData data, bool randomLocation)
        {
            var position = new Transform();

            if (data.CurrentMiniGame == DuelPlayerData.MiniGameType.Duel)
            {
                // The first spawn of a duel-mode agent, or any call with randomLocation set, uses
                // a spawn point; later deaths respawn at LastDuelDeathPosition.
                if (randomLocation || !data.DiedOnce)
                {
                    if (data.Bot is DuelistBot duelistBot)
                    {
                        // Subtracting Easy maps the difficulties onto the three bot spawn slots. A
                        // difficulty below Easy would index outside the three arrays.
                        var index = (int) duelistBot.SelectedDifficulty - (int) Bot.Difficulty.Easy;

                        // Post-increment reads the cursor before advancing it: with 3 points and
                        // cursor 2, point 2 is used, the cursor becomes 3, and the check below
                        // wraps it to 0. The slot needs at least one prop, since an empty list
                        // makes the modulo divide by zero.
                        var spawn = _duelBotSpawnPoints[index][_duelBotSpawnCount[index]++ % _duelBotSpawnPoints[index].Count];
                        var currentPosition = _duelBotSpawnPositions[index][spawn];
                        
                        if (_duelBotSpawnCount[index] >= _duelBotSpawnPoints[index].Count)
                        {
                            _duelBotSpawnCount[index] -= _duelBotSpawnPoints[index].Count;
                        }

                        // The prop's rotation is kept and only the translation is taken from the
                        // positions helper.
                        position = spawn.Position;
                        position = position.ReplaceTranslation(currentPosition.GetSpawnPosition());

                        // A random target with zero height, each horizontal coordinate in
                        // [-1000000, 1000000), gives each bot a varied facing.
                        var lookTarget = new Vector3(_random.Next(-1000000, 1000000), _random.Next(-1000000, 1000000), 0);
                        position = position.FaceForward(lookTarget);

                        // The bot keeps the chosen transform as its spawn point.
                        duelistBot.SetSpawnPoint(position);
                    }
                    else
                    {
                        // Non-bot duel spawns use the same post-increment and wrap scheme over
                        // every duel spawn prop, regardless of difficulty.
                        var spawn = _spawnPoints[_duelSpawnCount++ % _spawnPoints.Count];
            
                        var currentPositions = _spawnPointPositions[spawn];
                
                        if (_duelSpawnCount >= _spawnPoints.Count)
                        {
                            _duelSpawnCount -= _spawnPoints.Count;
                        }
            
                        position = spawn.Position;
                        position = position.ReplaceTranslation(currentPositions.GetSpawnPosition());
                    }
                }
                else
                {
                    // The agent comes back where it last died in a duel.
                    position = data.LastDuelDeathPosition;
                }
            }
            else if (data.CurrentMiniGame == DuelPlayerData.MiniGameType.Waves)
            {
                if (data.Bot is WavesBot)
                {
                    // Waves bots cycle through the waves bot props with one shared cursor, wrapped
                    // at the count of position helpers, which matches the prop count because the
                    // constructor built one helper per prop.
                    var spawn = wavesSpawnPointsBots[_wavesBotSpawnCount++ % wavesSpawnPointsBots.Count];

                    var currentPositions = wavesBotsSpawnPositions[_wavesBotSpawnCount % wavesSpawnPointsBots.Count];
                    if (_wavesBotSpawnCount >= wavesBotsSpawnPositions.Count)
                    {
                        _wavesBotSpawnCount -= wavesBotsSpawnPositions.Count;
                    }

                    position = spawn.Position;
                    
                    // The final transform is the prop's own, with its translation passed through
                    // ToGround.
                    position = position.ReplaceTranslation(position.Translation.ToGround());
                }
                else
                {
                    // Every non-bot waves spawn uses the single player prop's rotation, with the
                    // translation taken from its positions helper.
                    position = wavesSpawnPointPlayer.Position;

                    position = position.ReplaceTranslation(wavesPlayerSpawnPositions.GetSpawnPosition());
                }
            }
            else if (data.CurrentMiniGame == DuelPlayerData.MiniGameType.Arena)
            {
                // Arena spawns follow the same cycle-and-ground scheme as waves bots, for bots and
                // players alike.
                var spawn = arenaSpawnPoints[_arenaSpawnCount++ % arenaSpawnPoints.Count];

                var currentPositions = arenaSpawnPositions[_arenaSpawnCount % arenaSpawnPoints.Count];
                if (_arenaSpawnCount >= arenaSpawnPositions.Count)
                {
                    _arenaSpawnCount -= arenaSpawnPositions.Count;
                }

                position = spawn.Position;
                    
                position = position.ReplaceTranslation(position.Translation.ToGround());
            }

            // The spawn is queued through the game mode rather than placed here.
            My.Gamemode.PlayerSpawnQueue.Spawn(data, position);
        }

        /// <summary>
        /// Ends the victim's duel, awards XP, restores the winner, and tells clients the pair is no
        /// longer duelling.
        /// </summary>
        public void OnAgentKilled(Agent victim, Agent killer)
        {
            // Matches the first duel containing the victim in any status, including one still
            // Proposed.
            int index = _duels.FindIndex(instance => instance.IsParticipant(victim));

            if (index != -1)
            {
                var inst = _duels[index];
                var winner = inst.GetOpponent(victim);
                // Only a valid, living, human winner is rewarded and restored.
                if (winner.Valid && winner.IsAlive && winner.Player != null)
                {
                    var bot = victim.GetBot<DuelistBot>();
                    if (bot != null)
                    {
                        if (winner.GetPlayerData<BattlegroundsPlayerData>().Level < MAX_LEVEL_FOR_BOT_XP)
                        {
                            //Increase based on bot difficulty
                            winner.GetPlayerData<BattlegroundsPlayerData>().EarnXp((25 * ((int) bot.SelectedDifficulty - 1)),
                                Battlegrounds.Logic.Battlegrounds.XpRewards.Kill);
                        }
                    }
                    else
                    {
                        winner.GetPlayerData<BattlegroundsPlayerData>().EarnXp(50, Battlegrounds.Logic.Battlegrounds.XpRewards.Kill);
                    }

                    ResetHealth(winner);
                    ResetProjectiles(winner);
                }

                // Participation XP goes to a human victim: 10 if a bot beat them (only when that
                // bot landed the kill and the victim is below the level cap), otherwise a flat 25.
                if (victim.Player != null)
                {
                    //Winning bot 
                    var victimBot = winner.GetBot<DuelistBot>();
                    if (victimBot != null)
                    {
                        if (killer == winner) //For getting killed as a bot we need to explicitly check the killer
                        {
                            if (victim.GetPlayerData<BattlegroundsPlayerData>().Level < MAX_LEVEL_FOR_BOT_XP)
                            {
                                victim.GetPlayerData<BattlegroundsPlayerData>().EarnXp(10, Battlegrounds.Logic.Battlegrounds.XpRewards.DuelParticipation);
                            }
                        }

                        // Clears the winning bot's acceptance so it is free to take a new duel.
                        victimBot.DuelAccepted = false;
                    }
                    else
                    {
                        victim.GetPlayerData<BattlegroundsPlayerData>().EarnXp(25, Battlegrounds.Logic.Battlegrounds.XpRewards.DuelParticipation);
                    }
                }

                inst.Status = DuelStatus.Finished;
                // Removed immediately rather than waiting for Update to prune Finished duels.
                _duels.RemoveAt(index);
                if (inst.Dueller1.Valid && inst.Dueller2.Valid )
                {
                    // The false first argument tells clients to drop this pair; it is sent only
                    // while both agents are still valid.
                    DuelNetworkMessages.AddDuel.SendToInitializedClientsExcludeServer(false, inst.Dueller1.Id, inst.Dueller2.Id, false);
                }
            }
            else
            {
                Sdk.Internals.Game.Message("Can't find appropriate duel, could it be suicide?");
            }

            // Also clears any other instances the victim still belongs to, such as pending
            // proposals to other agents.
            _duels.RemoveAll(instance => instance.IsParticipant(victim));
        }

        /// <summary>
        /// Handles a challenge from initiator to target: accepts an existing proposal going the
        /// other way, or records a new one, and does nothing when any other instance already exists
        /// for the pair.
        /// </summary>
        public void DuelProposed(Agent initiator, Agent target)
        {
            initiator.GetPlayerData<PlayerData>();
            target.GetPlayerData<PlayerData>();

            var instance = _duels.Find(duel => duel.AreParticipants(initiator, target));
            // Dueller1 is always the original proposer, so target == Dueller1 means the agent
            // challenged earlier is now hitting back, which accepts the duel.
            if (instance != null && target == instance.Dueller1 && instance.Status == DuelStatus.Proposed)
            {
                var initiatorBot = initiator.GetBot<DuelistBot>();
                if (initiatorBot != null)
                {
                    initiatorBot.DuelAccepted = true;
                    initiatorBot.SetDuelOfferAgent(target);
                    initiatorBot.SetBotStatus(DuelistBot.Status.LookingForDuel);
                }

                var targetBot = target.GetBot<DuelistBot>();
                if (targetBot != null)
                {
                    targetBot.DuelAccepted = true;
                    targetBot.SetDuelOfferAgent(initiator);
                    targetBot.SetBotStatus(DuelistBot.Status.LookingForDuel);
                }

                DuelConfirmed(initiator, target);
            }
            else
            {
                //if it's a new proposal
                if (instance == null)
                {
                    var initiatorBot = initiator.GetBot<DuelistBot>();
                    if (initiatorBot != null)
                    {
                        initiatorBot.DuelAccepted = false;
                    }

                    var duelInstance = new DuelInstance
                    {
                        Dueller1 = initiator,
                        Dueller2 = target,
                        DuelProposedTime = Engine.Time
                    };

                    _duels.Add(duelInstance);

                    // A bot target accepts at once, so the duel goes straight to DuelConfirmed
                    // with no invitation.
                    var botTarget = target.GetBot<DuelistBot>();
                    if (botTarget != null)
                    {
                        botTarget.DuelAccepted = true;
                        botTarget.SetDuelOfferAgent(initiator);
                        //Needs to for sure set the bot in the lookingForDuelStatus

                        botTarget.SetBotStatus(DuelistBot.Status.LookingForDuel);

                        if (initiatorBot != null)
                        {
                            initiatorBot.DuelAccepted = true;
                            initiatorBot.SetDuelOfferAgent(target);
                            //Needs to for sure set the bot in the lookingForDuelStatus
                            initiatorBot.SetBotStatus(DuelistBot.Status.LookingForDuel);
                        }

                        if (initiator.Player != null)
                        {
                            DuelSuccessfullyProp.SendToClient(initiator.Player, target.GetPlayerData<PlayerData>().Name);
                        }

                        DuelConfirmed(initiator, target);
                    }
                    else
                    {
                        if (initiator.Player != null)
                        {
                            DuelSuccessfullyProp.SendToClient(initiator.Player, target.GetPlayerData<PlayerData>().Name);
                        }

                        // A human target gets an invitation instead; the instance stays Proposed
                        // until they hit back or DuelTimeout passes.
                        InvitationToDuel.SendToClient(target.Player, initiator.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Refills the equipped projectile pack and, for a human agent, sends the new index and
        /// amount to that player's client; agents without a pack are left unchanged.
        /// </summary>
        public void ResetProjectiles(Agent agent)
        {
            if (agent == null)
                return;

            var targetHuman = agent.Get<HumanAgentData>();

            if (targetHuman.Inventory.ProjectilePackEquipped != null)
            {
                targetHuman.Inventory.ProjectilePackEquipped.RefreshAllProjectiles();

                if (agent.Player != null)
                {
                    SynchronizeProjectiles.SendToClient(agent.Player, Helper.ProjectilesIndex(targetHuman.Inventory.ProjectilePackEquipped, targetHuman), Helper.ProjectilesAmount(targetHuman.Inventory.ProjectilePackEquipped), true);
                }
            }
        }

        /// <summary>
        /// Sets health, and the equipped shield's Hp, to their maximums; only the agent's own valid
        /// player client is told, so bots get no message.
        /// </summary>
        public void ResetHealth(Agent agent)
        {
            if (agent == null)
                return;

            var targetHuman = agent.Get<HumanAgentData>();

            if (targetHuman != null)
            {
                targetHuman.Health = targetHuman.MaxHealth;

                if (targetHuman.Inventory.ShieldEquipped != null)
                {
                    targetHuman.Inventory.ShieldEquipped.Hp = targetHuman.Inventory.ShieldEquipped.MaxHp;
                }

                if (agent.Player != null && agent.Player.Valid)
                {
                    CombatNetworkMessages.SetAgentHealth.SendToClient(agent.Player, agent.Id, targetHuman.Health);
                }

                if (agent.Player != null && agent.Player.Valid && targetHuman.Inventory.ShieldEquipped != null)
                {
                    CombatNetworkMessages.SetAgentShield.SendToClient(agent.Player, agent.Id, targetHuman.Inventory.ShieldEquipped.Hp);
                }
            }
        }

        /// <summary>
        /// Only acts when no shield is equipped: equips a new instance of the first Shield-type
        /// blueprint among the player's selected items. An existing shield's Hp is not touched
        /// here.
        /// </summary>
        public void ResetShield(Agent agent)
        {
            if (agent == null)
                return;

            var targetHuman = agent.Get<HumanAgentData>();
            var targetPlayerData = agent.GetPlayerData<BattlegroundsPlayerData>();

            if (targetHuman != null && targetPlayerData != null)
            {
                if (targetHuman.Inventory.ShieldEquipped == null)
                {
                    var shieldItem = targetPlayerData.SelectedItems;
                    var shieldToEquip = shieldItem.FirstOrDefault(item => item.Type == ItemBlueprintType.Shield);

                    if (shieldToEquip != null)
                    {
                        targetHuman.Inventory.AddItem(shieldToEquip.CreateInstance(), true);
                        targetHuman.Combat.ReceivedWeaponSwitchMessage(true);
                    }
                }
            }
        }

        /// <summary>
        /// Requires an instance for the pair to exist already; both callers guarantee it by finding
        /// or creating one first.
        /// </summary>
        public void DuelConfirmed(Agent initiator, Agent target)
        {
            var instance = _duels.Find(duel => duel.AreParticipants(initiator, target));

            // The status must change before the RemoveAll below, otherwise that call would delete
            // this still-Proposed instance too.
            instance.Status = DuelStatus.Accepted;
            instance.DuelStartTime = Engine.Time + 5;

            // Drops every other pending proposal involving either agent, so each agent has at most
            // one accepted duel.
            _duels.RemoveAll(duel => (duel.IsParticipant(initiator) || duel.IsParticipant(target)) && duel.Status == DuelStatus.Proposed);

            ResetHealth(initiator);
            ResetHealth(target);

            ResetProjectiles(initiator);
            ResetProjectiles(target);

            // Broadcasts the new pair to clients and then tells each duellist who their opponent
            // is.
            AddDuel.SendToInitializedClientsExcludeServer(true, initiator.Id, target.Id, false);

            DuelNetworkMessages.DuelAccepted.SendToClient(initiator.Player, target.Id);
            DuelNetworkMessages.DuelAccepted.SendToClient(target.Player, initiator.Id);
        }

        private void OnPlayerConnected(Player player)
        {
            // Every connecting player is put on the second team in the game mode's list.
            player.Get<PlayerData>().Team = My.Gamemode.Teams[1];

            // A late joiner only needs duels that are Accepted or Started; pending proposals are
            // not sent.
            foreach(DuelInstance duel in _duels.Where(instance => instance.Status == DuelStatus.Accepted ||
                                                                   instance.Status == DuelStatus.Started))
            {
                if ( !duel.Dueller1.Valid || !duel.Dueller2.Valid )
                {

                    Sdk.Internals.Game.Message( "Invalid dueller, status: " + duel.Status );
                    continue;
                }
                
                AddDuel.SendToClient(player, true, duel.Dueller1.Id, duel.Dueller2.Id, false);
            }

            foreach (var bot in BelroTo.Duel.DuelAIManager.DuelBots)
            {
                SendBotInfoToNewPlayer(player, bot);
            }
            
            foreach (var bot in BelroTo.Duel.DuelAIManager.ArenaBots)
            {
                SendBotInfoToNewPlayer(player, bot);
            }

            foreach (var bot in BelroTo.Duel.DuelAIManager.WaveBots)
            {
                SendBotInfoToNewPlayer(player, bot);
            }
            
            BelroTo.Duel.DuelWavesServerController.OnNewPlayerJoined(player);
            
            BelroTo.Duel.DuelArenaServerController.OnNewPlayerJoined(player);

            BelroTo.Game.BattlegroundsServerController.CheckPendingLowPlayerNotification(player, true, true);

            // Sent after all the duel, bot, waves and arena state messages above.
            DuelNetworkMessages.InitFinished.SendToClient(player);
        }

        private void OnPlayerDisconnected( Player player )
        {
            Agent agent = player.Agent;

            if ( agent != null && agent.Valid && agent.IsAlive )
            {
                // CancelActiveDuels only acts on a valid living agent, so it runs before Die.
                CancelActiveDuels( player );

                agent.Get<HumanAgentData>().Die(HitAnimations.Instance.GetFallDeathAnimation(agent), true);
            }
            
            foreach (var queue in playerQueueForMode)
            {
                queue?.Remove(player);
            }

            // Each non-null joining list has the player removed and that mode's counter
            // incremented, whether or not the player was in the list.
            for (ServerType i = ServerType.First; i < ServerType.Count; i++)
            {
                var joiningQueue = playersJoiningMode[(int) i];
                if (joiningQueue != null)
                {
                    joiningQueue.Remove(player);
                    numPotentiallyJoinedPlayers[(int) i]+=1;
                }
            }

            BelroTo.Game.PlayersEventsManager.OnPlayerDisconnected(player);
        }


        /// <summary>
        /// Sends one bot's identity, score, weapon, mini-game and difficulty; a spawned message
        /// follows only if the bot is alive, linking its player data id to its agent id.
        /// </summary>
        private void SendBotInfoToNewPlayer(Player player, Bot bot)
        {
            var botPlayerEntry = bot.PlayerData as DuelPlayerData;
            DuelNetworkAiSync.BotAddedMessage.SendToClient(player, botPlayerEntry.Id, botPlayerEntry.Name, botPlayerEntry.Team.Id, botPlayerEntry.Kills, botPlayerEntry.Deaths, (int) bot.WeaponType, (int) botPlayerEntry.CurrentMiniGame, (int) bot.SelectedDifficulty);

            if (bot.PlayerData.IsAlive())
            {
                DuelNetworkAiSync.BotSpawnedMessage.SendToClient(player, bot.PlayerData.Id, bot.Agent.Id);
            }
        }

        /// <summary>
        /// Decides whether attacker may hit victim and, as a side effect, proposes a duel when
        /// neither is in arena, waves or an accepted or started duel.
        /// </summary>
        private bool AgentCanBeHitByAgent(Agent victim, Agent attacker)
        {
            bool Perform()
            {
                bool bothAreBots = victim.Player == null && attacker.Player == null;
                bool bothArePlayers = victim.Player != null && attacker.Player != null;
                bool victimInWaves = ((DuelPlayerData)victim.GetPlayerData<PlayerData>()).CurrentMiniGame == DuelPlayerData.MiniGameType.Waves;
                bool attackerInWaves = ((DuelPlayerData)attacker.GetPlayerData<PlayerData>()).CurrentMiniGame == DuelPlayerData.MiniGameType.Waves;
                bool victimInArena = ((DuelPlayerData)victim.GetPlayerData<PlayerData>()).CurrentMiniGame == DuelPlayerData.MiniGameType.Arena;
                bool attackerInArena = ((DuelPlayerData)attacker.GetPlayerData<PlayerData>()).CurrentMiniGame == DuelPlayerData.MiniGameType.Arena;
                bool victimInDuel = _duels.Any(instance => instance.IsParticipant(victim) && (instance.Status == DuelStatus.Started || instance.Status == DuelStatus.Accepted));
                bool attackerInDuel = _duels.Any(instance => instance.IsParticipant(attacker) && (instance.Status == DuelStatus.Started || instance.Status == DuelStatus.Accepted));
                bool bothWaveTargets = victimInWaves && attackerInWaves;
                bool areDuellingWithEachOther = _duels.Any(instance => instance.AreParticipants(victim, attacker) && instance.Status == DuelStatus.Started);
                
                // Arena agents may always hit each other.
                if (attackerInArena && victimInArena)
                    return true;
                
                if (bothAreBots) // Bots should be able only attack in duels
                {
                    // Two bots may hit only inside a Started duel with each other, and never when
                    // both are in waves.
                    return !bothWaveTargets && areDuellingWithEachOther;
                }

                if (bothArePlayers) // Players can always attack when Started
                {
                    // Two players may hit in a Started duel together, or in waves only while the
                    // waves status is Started.
                    return areDuellingWithEachOther || (bothWaveTargets && BelroTo.Duel.DuelWavesServerController.WaveStatus == DuelWavesServerController.Status.Started);
                }
                // Waves target could be hit during battle
                return areDuellingWithEachOther || bothWaveTargets;

            }

            // The result is computed before any proposal, so the hit that proposes a duel is
            // itself refused: two free agents are in no Started duel, and even a bot target's
            // instant acceptance only reaches Accepted.
            bool result = Perform();

            bool attackerInDuel = _duels.Any(instance => instance.IsParticipant(attacker) && (instance.Status == DuelStatus.Started || instance.Status == DuelStatus.Accepted));
            bool victimInDuel = _duels.Any(instance => instance.IsParticipant(victim) && (instance.Status == DuelStatus.Started || instance.Status == DuelStatus.Accepted));
            bool victimInWaves = ((DuelPlayerData)victim.GetPlayerData<PlayerData>()).CurrentMiniGame == DuelPlayerData.MiniGameType.Waves;
            bool attackerInWaves = ((DuelPlayerData)attacker.GetPlayerData<PlayerData>()).CurrentMiniGame == DuelPlayerData.MiniGameType.Waves;
            bool victimInArena = ((DuelPlayerData)victim.GetPlayerData<PlayerData>()).CurrentMiniGame == DuelPlayerData.MiniGameType.Arena;
            bool attackerInArena = ((DuelPlayerData)attacker.GetPlayerData<PlayerData>()).CurrentMiniGame == DuelPlayerData.MiniGameType.Arena;
            
            // Skipped for self-hits, and for agents already in arena, waves or an accepted or
            // started duel.
            if (!victimInArena && !attackerInArena && !attackerInDuel && !victimInDuel && !victimInWaves && !attackerInWaves && attacker != victim)
            {
                DuelProposed(attacker, victim);
            }

            return result;
        }

        /// <summary>
        /// Ends the living agent's first accepted or started duel, tells clients with the last flag
        /// set to true, frees an opposing bot, then removes every other instance the agent is in,
        /// pending proposals included.
        /// </summary>
        public void CancelActiveDuels(Player player)
        {
            Agent agent = player.Agent;

            if (agent != null && agent.Valid && agent.IsAlive)
            {
                //If a duel is active and the initiator is killed;
                int index = _duels.FindIndex(instance => (instance.Status == DuelStatus.Started || instance.Status == DuelStatus.Accepted) && instance.IsParticipant(agent));

                if (index != -1)
                {
                    var opp = _duels[index].GetOpponent(agent);

                    if (opp != null && opp.Valid)
                    {
                        AddDuel.SendToInitializedClientsExcludeServer(false, agent.Id, opp.Id, true);

                        var oppBot = opp.GetBot<DuelistBot>();
                        if (oppBot != null)
                        {
                            oppBot.DuelAccepted = false;
                        }
                    }

                    _duels.RemoveAt(index);
                    _duels.RemoveAll(instance => instance.IsParticipant(agent));
                }
            }
        }

        /// <summary>
        /// Stores the latest per-mode stats, marks an update as pending, and zeroes the disconnect
        /// counters so they count only since this report.
        /// </summary>
        public void NotifyPlayerCounts(List<ServerTypePlayerStatsDto> data)
        {
            latestPlayerStatsFromMaster = data;
            sendStatsUpdatePending = true;
            for (int i = 0; i < (int) ServerType.Count; i++)
            {
                numPotentiallyJoinedPlayers[i] = 0;
            }
        }
    }
}
