/*
 * Runs the server side of the lobby. It finds the spawn-point props, hooks connection, combat and
 * frame events, and manages duels kept in the shared list BelroTo.Lobby.Duels. A duel is created
 * as Proposed when one Duelist-hostility agent hits another. It becomes Accepted through
 * DuelConfirmed and Started in Update once its start time passes. It then ends as Finished in
 * OnAgentKilled, or as Declined after the proposal timeout. Only agents in a Started duel together
 * can hurt each other, and respawns place duelist bots round-robin by difficulty and everyone else
 * at their last death spot or the lobby spawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using Game = BelroTo.Sdk.Internals.Game;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    class LobbyServerController : LobbyPartServerController
    {
        /// <summary>
        /// Number of props whose name is in SPAWN_POINTS_NAMES, counted once in the constructor.
        /// </summary>
        public                                                  int                                 SpawnPointCount;
        public                  LobbyServerController_ArcheryArea ArcheryArea;

        /// <summary>
        /// Not a private copy: every add, remove or status change here is seen by anything else
        /// that reads BelroTo.Lobby.Duels.
        /// </summary>
        private                 List<DuelInstance> _duels      { get { return BelroTo.Lobby.Duels; } }
        private                 Random                          _random = new Random();

        private                 List<Prop>                      _spawnPoints;
        private                 Prop                            _playerSpawnPoint;
        private                 SpawnpointPositions             _playerSpawnPositions;

        /// <summary>
        /// Maps each spawn-point prop to the SpawnpointPositions built around it; the
        /// per-difficulty dictionaries below are filtered views of this one.
        /// </summary>
        private readonly        Dictionary<Prop, SpawnpointPositions>   _spawnPointPositions = new Dictionary<Prop, SpawnpointPositions>();

        /// <summary>
        /// Three buckets indexed by difficulty minus Bot.Difficulty.Easy; a prop named
        /// "spawn_point" belongs to every bucket.
        /// </summary>
        public                  List<Prop>[]                           _duelBotSpawnPoints = new List<Prop>[3];
        public                  Dictionary<Prop, SpawnpointPositions>[]  _duelBotSpawnPositions = new Dictionary<Prop, SpawnpointPositions>[3];
        /// <summary>
        /// Per-bucket rotating cursor for RespawnPlayer, kept below the bucket size so spawns cycle
        /// through the bucket's props in order.
        /// </summary>
        private                 int[]                                   _duelBotSpawnCount = new int[3];
        private                 int                                     _duelSpawnCount;

        /// <summary>
        /// Seconds of Engine.Time a Proposed duel may wait before Update marks it Declined.
        /// </summary>
        private const           double                                  DuelTimeout = 20.0;
        private                 double                                  _timeStart;
        /// <summary>
        /// Duelist-bot XP is only granted while the human is strictly below this level; XP for
        /// beating humans has no such cap.
        /// </summary>
        private const           int                                     MAX_LEVEL_FOR_BOT_XP = 30;


        /// <summary>
        /// Props with any of these exact names become duel spawn points; the suffixes are matched
        /// again per difficulty in the constructor.
        /// </summary>
        private static          List<string>                            SPAWN_POINTS_NAMES = new List<string>()
        {
            "spawn_point", "spawn_point_easy", "spawn_point_normal", "spawn_point_hard"
        };
        private static          string PLAYER_SPAWN_POINT_NAME = "lobby_player_spawn_point";

        public LobbyServerController() : base()
        {

            ArcheryArea             = new LobbyServerController_ArcheryArea();

            // Only a prop whose name equals the expected name matches. If no prop matches, the
            // next line throws on null.
            _playerSpawnPoint       = World.Props.FirstOrDefault(        prop   => Helper.Name(prop) == PLAYER_SPAWN_POINT_NAME);
            _playerSpawnPositions   = new SpawnpointPositions(_playerSpawnPoint.Position.Translation, 5, 3);

            // Exact name match, so a prop with any other suffix is not a spawn point at all.
            _spawnPoints            = World.Props.Where(prop => SPAWN_POINTS_NAMES.Contains(Helper.Name(prop))).ToList();
            SpawnPointCount         = _spawnPoints.Count();

            // DUEL SPAWN POINTS
            _spawnPointPositions.Clear();
            // Positions are built per prop here, so each prop keeps a single SpawnpointPositions
            // that bots of every bucket share.
            for (int i = 0; i < _spawnPoints.Count; ++i)
            {
                SpawnpointPositions positions = new SpawnpointPositions(_spawnPoints[i].Position.Translation, 5, 3);
                _spawnPointPositions.Add(_spawnPoints[i], positions);
            }

            for (int i = 0; i < _duelBotSpawnPositions.Length; ++i)
            {
                // Bucket i holds consecutive difficulty values starting at Easy; for bucket 0 the
                // lowercase name of Easy, "easy", is searched for, so "spawn_point_easy" joins it.
                Bot.Difficulty diff       = i + Bot.Difficulty.Easy;
                _duelBotSpawnPoints[i]  = _spawnPoints.Where(         arg     => Helper.Name(arg) == "spawn_point" || Helper.Name(arg).Contains(diff.ToString().ToLower())).ToList();
                // The inner lambda reads the element at i while the loop runs, so the bucket list
                // must be assigned before this filter.
                _duelBotSpawnPositions[i]  = _spawnPointPositions.Where( arg => _duelBotSpawnPoints[i].Contains(arg.Key))
                                                               .ToDictionary(arg => arg.Key, arg => arg.Value);

            }
            
            // Connection flows through three handlers in turn: the network event goes to the
            // battlegrounds controller, whose PlayerDataObtained feeds PlayersEventsManager, whose
            // PlayerInitialized finally reaches this class's OnPlayerConnected.
            BattleEvent .NetworkPlayerConnected     ( BelroTo.Game.BattlegroundsServerController.  OnPlayerConnected   , true);
            BelroTo.Game.BattlegroundsServerController. PlayerDataObtained      += BelroTo.Game.PlayersEventsManager .                         OnPlayerConnected;
            BelroTo.Game.PlayersEventsManager.PlayerInitialized      += OnPlayerConnected;


            // Disconnects come here first so duels are cancelled before PlayersEventsManager is
            // told.
            BattleEvent .NetworkPlayerDisconnected  ( OnPlayerDisconnected  , true);
            BelroTo.Game.PlayersEventsManager .PlayerDisconnected  += BelroTo.Game.BattlegroundsServerController.OnPlayerDisconnected;

            // Replaces the game mode's hit rule so lobby damage depends on duel state.
            My.Gamemode.LogicCombat.AgentCanBeHitByAgent            = AgentCanBeHitByAgent;

            // Update runs each battle frame to age proposals and start accepted duels.
            BattleEvent                             .BattleFrameStarted  ( Update, true                               );

            _timeStart = World.Time;
        }

        /// <summary>
        /// Returns true only for two agents who share a Started duel. As a side effect, a hit
        /// between two Duelist-hostility agents with no active duel counts as a challenge. For
        /// example, A hits B and a Proposed duel is created; B then hits A, which accepts it.
        /// </summary>
        private bool AgentCanBeHitByAgent(Agent victim, Agent attacker)
        {
            LobbyPlayerData victimData  = victim.GetPlayerData<LobbyPlayerData>();
            LobbyPlayerData attackerData = attacker.GetPlayerData<LobbyPlayerData>();
            bool bothAreDuelists        = victimData.Hostility == LobbyHostility.Duelist && attackerData.Hostility == LobbyHostility.Duelist;

            // Accepted counts as busy too, so agents in the countdown before their duel cannot be
            // challenged by someone else.
            bool victimInDuel           = _duels.Any(instance => instance.IsParticipant(victim)   && (instance.Status == DuelStatus.Started || instance.Status == DuelStatus.Accepted));
            bool attackerInDuel         = _duels.Any(instance => instance.IsParticipant(attacker) && (instance.Status == DuelStatus.Started || instance.Status == DuelStatus.Accepted));
            
            bool areDuellingWithEachOther = _duels.Any(instance => instance.AreParticipants(victim, attacker) && instance.Status == DuelStatus.Started);

            // An existing Proposed duel does not block this call; DuelProposed itself decides
            // whether the hit accepts it or is ignored.
            if (!areDuellingWithEachOther && !victimInDuel && !attackerInDuel && attacker != victim && bothAreDuelists)
                DuelProposed(attacker, victim); 

            return areDuellingWithEachOther;
        }

        /// <summary>
        /// Brings a newly initialized player up to date: they join Teams[1], then receive every
        /// active duel and every bot. InitFinished is sent only after all of those messages.
        /// </summary>
        private void OnPlayerConnected(Sdk.Internals.Network.Player player)
        {
            player.Get<PlayerData>().Team = My.Gamemode.Teams[1];

            foreach (DuelInstance instance in _duels.Where(instance => instance.Status == DuelStatus.Accepted || instance.Status == DuelStatus.Started))
            {
                // A duel with a stale participant is logged and skipped rather than sent with
                // invalid ids.
                if (!instance.Dueller1.Valid || !instance.Dueller2.Valid)
                {
                    Game.Message("Invalid dueller, status: " + instance.Status, uint.MaxValue);
                    continue;
                }

                LobbyNetworkMessages .AddDuel   .SendToClient(player, true, instance.Dueller1.Id, instance.Dueller2.Id, false);
            }

            foreach (DuelistBot bot in BelroTo.Lobby.LobbyAIManager.DuelBots)
            {
                SendBotInfoToNewPlayer(player, bot);
            }
            foreach (FriendlyBot bot in BelroTo.Lobby.LobbyAIManager.FriendlyBots.Values)
            {
                SendBotInfoToNewPlayer(player, bot);
            }

            LobbyNetworkMessages                .InitFinished   .SendToClient(player);
        }

        /// <summary>
        /// A live agent has its duels cancelled before it is killed. The event manager is notified
        /// in every case, even when there is no agent.
        /// </summary>
        private void OnPlayerDisconnected(Sdk.Internals.Network.Player player)
        {
            Agent agent = player.Agent;

            if (agent != null && agent.Valid && agent.IsAlive)
            {
                CancelActiveDuels(player);
                agent.Get<HumanAgentData>().Die(HitAnimations.Instance.GetFallDeathAnimation(agent, 100), true);
            }

            BelroTo.Game.PlayersEventsManager.OnPlayerDisconnected(player);
        }

        /// <summary>
        /// Sends a bot's identity, stats, weapon, difficulty, hostility and profession; the spawn
        /// message, which links the bot to its agent, follows only if the bot is alive.
        /// </summary>
        private void SendBotInfoToNewPlayer(Sdk.Internals.Network.Player player, Bot bot)
        {
            LobbyPlayerData lpd = bot.PlayerData as LobbyPlayerData;
            LobbyNetworkAiSync.BotAddedMessage.SendToClient(player, lpd.Id, lpd.Name, lpd.Team.Id, lpd.Kills, lpd.Deaths, (int)bot.WeaponType, (int)bot.SelectedDifficulty, lpd.Hostility, lpd.Profession);

            if (bot.PlayerData.IsAlive()) LobbyNetworkAiSync.BotSpawnedMessage.SendToClient(player, bot.PlayerData.Id, bot.Agent.Id);
        }

        /// <summary>
        /// Kills the agent with the same fall-death animation as a disconnect, but passes false
        /// where the disconnect path passes true.
        /// </summary>
        public void TeleportAndKill(Agent agent)
        {
            agent.Get<HumanAgentData>().Die(HitAnimations.Instance.GetFallDeathAnimation(agent, 100), false);
        }

        /// <summary>
        /// Chooses a spawn transform and queues the spawn. Duelist bots rotate through their
        /// difficulty bucket. Other players reuse their last death spot unless random is set;
        /// failing that, they get the lobby spawn facing the duel area.
        /// </summary>
        public void RespawnPlayer(LobbyPlayerData data, bool random)
        {
            Transform position = new Transform();
            DuelistBot duelistBot = data.Bot as DuelistBot;
            if (duelistBot != null)
            {
                // Turns the difficulty into a bucket index, 0 for Easy; the bucket at that index
                // must be non-empty for the modulo below.
                int diffIndex = ((int) duelistBot.SelectedDifficulty - (int) Bot.Difficulty.Easy);

                // Post-increment picks the current cursor slot and then advances it. With 3 props
                // and a cursor of 2, prop 2 is used and the cursor becomes 3; the check below then
                // brings it back to 0.
                Prop prop = _duelBotSpawnPoints[diffIndex][_duelBotSpawnCount[diffIndex]++ % _duelBotSpawnPoints[diffIndex].Count];
                SpawnpointPositions spawnpoint       = _duelBotSpawnPositions[diffIndex][prop];
                if (_duelBotSpawnCount[diffIndex] >= _duelBotSpawnPoints[diffIndex].Count)
                {
                    _duelBotSpawnCount[diffIndex] -= _duelBotSpawnPoints[diffIndex].Count;
                }

                position                      = prop.Position;
                position                      = position.ReplaceTranslation(spawnpoint.GetSpawnPosition());
                // Random X and Y with zero Z give the bot a random heading on the ground plane.
                var faceDirection           = new Vector3(_random.Next(-1000000, 1000000), _random.Next(-1000000, 1000000), 0);
                position                      = position.FaceForward(faceDirection);

                // The bot keeps its own copy of the spawn transform in addition to the queued
                // spawn below.
                duelistBot.SetSpawnPoint(position);
            }
            else
            {
                // The death position is reused only if it passes both checks, so a bad recorded
                // transform falls back to the lobby spawn.
                if (!random && data.HasDiedOnce && data.LastDeathPosition.IsSane && data.LastDeathPosition.IsFinite)
                {
                    // Use last recorded death position if player is not respawning randomly
                    position = data.LastDeathPosition;
                }
                else
                {
                    position = _playerSpawnPoint.Position;
                    position = position.ReplaceTranslation(_playerSpawnPositions.GetSpawnPosition());

                    // Averages the positions of every duel bot spawn point. Props in several
                    // buckets are counted once per bucket. For example, with a generic point at
                    // (0,0,0) and an easy one at (3,0,0), the sum is (3,0,0) over 4 entries,
                    // giving (0.75,0,0).
                    int botCount = 0;
                    Vector3 botsCenter = Vector3.Zero;
                    for(int i = 0; i < _duelBotSpawnPoints.Length; i++)
                    {
                        List<Prop> points = _duelBotSpawnPoints[i];
                        for(int j = 0; j < points.Count; j++)
                        {
                            botCount++;
                            botsCenter += points[j].Position.Translation;
                        }
                    }
                    botsCenter /= botCount;

                    // The player only turns toward the centre when there was at least one point to
                    // average.
                    if(botCount > 0)
                    {
                        position = position.LookAt(botsCenter, Vector3.Up);
                    }
                }
            }

            My.Gamemode.PlayerSpawnQueue.Spawn(data, position);
        }

        /// <summary>
        /// Closes the first duel of any status that contains the victim. The surviving opponent,
        /// held in killed, gets quest credit, XP and a full refill if they are a live human player,
        /// and a human victim gets participation XP. Every other duel the victim was in is dropped
        /// at the end.
        /// </summary>
        public void OnAgentKilled(Agent victim, Agent killer)
        {
            int duelIndex = _duels.FindIndex(instance => instance.IsParticipant(victim));

            if (duelIndex != -1)
            {
                DuelInstance instance = _duels[duelIndex];
                Agent killed = instance.GetOpponent(victim);

                if (killed.Valid && killed.IsAlive && killed.Player != null)
                {
                    BelroTo.QuestEvents?.OnPlayerKilledBot(killed, victim.GetBot<Bot>());

                    DuelistBot duelistBot = victim.GetBot<DuelistBot>();
                    if (duelistBot != null)
                    {
                        // Bot XP grows with difficulty: 25 times the difficulty value minus one,
                        // so a difficulty cast to 3 yields 50.
                        if (killed.GetPlayerData<BattlegroundsPlayerData>().Level < MAX_LEVEL_FOR_BOT_XP)
                            killed.GetPlayerData<BattlegroundsPlayerData>().EarnXp(25 * ((int)duelistBot.SelectedDifficulty - 1), Battlegrounds.Logic.Battlegrounds.XpRewards.Kill);
                    }
                    else
                    {
                        killed.GetPlayerData<BattlegroundsPlayerData>().EarnXp(50, Battlegrounds.Logic.Battlegrounds.XpRewards.Kill);
                    }

                    // The winner is healed and restocked so they can take the next duel straight
                    // away.
                    ResetHealth(killed);
                    ResetProjectiles(killed);
                }

                if (victim.Player != null)
                {
                    DuelistBot duelistBot = killed.GetBot<DuelistBot>();
                    if (duelistBot != null)
                    {
                        // Against a duelist bot, the losing human only gets participation XP if
                        // that bot made the killing blow and the human is under the level cap; the
                        // bot's acceptance flag is cleared either way.
                        if (killer == killed && victim.GetPlayerData<BattlegroundsPlayerData>().Level < MAX_LEVEL_FOR_BOT_XP)
                            victim.GetPlayerData<BattlegroundsPlayerData>().EarnXp(10, Battlegrounds.Logic.Battlegrounds.XpRewards.DuelParticipation);
                        duelistBot.DuelAccepted = false;
                    }
                    else
                    {
                        victim.GetPlayerData<BattlegroundsPlayerData>().EarnXp(25, Battlegrounds.Logic.Battlegrounds.XpRewards.DuelParticipation);
                    }
                }

                instance.Status = DuelStatus.Finished;
                _duels.RemoveAt(duelIndex);

                // Clients are told to remove the duel only when both ids still refer to valid
                // agents.
                if (instance.Dueller1.Valid && instance.Dueller2.Valid)
                    LobbyNetworkMessages .AddDuel   .SendToInitializedClientsExcludeServer(false, instance.Dueller1.Id, instance.Dueller2.Id, false);
            }
            else
            {
                Game.Message("Can't find appropriate duel, could it be suicide?", uint.MaxValue);
            }

            // Also removes any Proposed challenges the victim was part of, which the index lookup
            // above does not cover.
            _duels.RemoveAll(instance => instance.IsParticipant(victim));
        }

        /// <summary>
        /// Refills the equipped projectile pack and sends the new counts to the agent's own client;
        /// bots are refilled without a message.
        /// </summary>
        public void ResetProjectiles(Agent agent)
        {
            if (agent == null) return;

            HumanAgentData humanData = agent.Get<HumanAgentData>();
            if (humanData.Inventory.ProjectilePackEquipped != null)
            {
                humanData.Inventory.ProjectilePackEquipped.RefreshAllProjectiles();
                if(agent.Player != null)
                    Battlegrounds.Logic.Projectiles.SynchronizeProjectiles.SendToClient(agent.Player, Helper.ProjectilesIndex(humanData.Inventory.ProjectilePackEquipped, humanData), Helper.ProjectilesAmount(humanData.Inventory.ProjectilePackEquipped), true);
            }
        }
        
        /// <summary>
        /// Restores health and, when a shield is equipped, shield hit points, then sends both
        /// values to the owning client if it is a valid player.
        /// </summary>
        public void ResetHealth(Agent agent)
        {
            if (agent == null) return;

            HumanAgentData humanData = agent.Get<HumanAgentData>();
            if (humanData != null)
            {
                humanData.Health = humanData.MaxHealth;
                if (humanData.Inventory.ShieldEquipped != null)
                {
                    humanData.Inventory.ShieldEquipped.Hp = humanData.Inventory.ShieldEquipped.MaxHp;
                }

                if (agent.Player != null && agent.Player.Valid)
                    CombatNetworkMessages .SetAgentHealth.SendToClient(agent.Player, agent.Id, humanData.Health);
                if (agent.Player != null && agent.Player.Valid && humanData.Inventory.ShieldEquipped != null)
                    CombatNetworkMessages .SetAgentShield.SendToClient(agent.Player, agent.Id, humanData.Inventory.ShieldEquipped.Hp);
            }
        }

        /// <summary>
        /// Re-equips a shield only when none is equipped, using the first shield among the player's
        /// selected items, and tells combat to switch weapons; an equipped shield is left as is.
        /// </summary>
        public void ResetShield(Agent agent)
        {
            if (agent == null) return;
            HumanAgentData humanData = agent.Get<HumanAgentData>();
            BattlegroundsPlayerData playerData = agent.GetPlayerData<BattlegroundsPlayerData>();
            if (humanData != null && playerData != null)
            {
                if (humanData.Inventory.ShieldEquipped == null)
                { 
                    AbstractItemBlueprint shieldBlueprint = playerData.SelectedItems.FirstOrDefault(item => item.Type == ItemBlueprintType.Shield);
                    if (shieldBlueprint != null)
                    {
                        humanData.Inventory.AddItem(shieldBlueprint.CreateInstance(), true);
                        humanData.Combat.ReceivedWeaponSwitchMessage(true);
                    }
                }
            }
        }



        // DUELS

        public void DuelProposed(Agent initiator, Agent target)
        {
            if (initiator == null || target == null)
                return;

            PlayerData targetData = target.GetPlayerData<PlayerData>();

            DuelInstance instance = _duels.Find(duelInstance => duelInstance.AreParticipants(initiator, target));
            // Acceptance needs the roles reversed: the target must be the original proposer
            // (Dueller1), so repeated hits by the same challenger do nothing.
            if (instance != null && target == instance.Dueller1 && instance.Status == DuelStatus.Proposed)
            {
                DuelistBot initiatorBot = initiator.GetBot<DuelistBot>();
                if (initiatorBot != null)
                {
                    initiatorBot.DuelAccepted = true;
                    initiatorBot.SetDuelOfferAgent(target);
                    initiatorBot.SetBotStatus(DuelistBot.Status.LookingForDuel);
                }
                DuelistBot targetBot = target.GetBot<DuelistBot>();
                if (targetBot != null)
                {
                    targetBot.DuelAccepted = true;
                    targetBot.SetDuelOfferAgent(initiator);
                    targetBot.SetBotStatus(DuelistBot.Status.LookingForDuel);
                }

                DuelConfirmed(initiator, target);
                return;
            }
            if (instance == null)
            {
                DuelistBot initiatorBot = initiator.GetBot<DuelistBot>();
                if (initiatorBot != null)
                {
                    // Cleared first, so a bot challenger ends up flagged only if the target is
                    // also a bot and auto-accepts below.
                    initiatorBot.DuelAccepted = false;
                }

                DuelInstance duelInstance = new DuelInstance()
                {
                    Dueller1 = initiator,
                    Dueller2 = target,
                    DuelProposedTime = Engine.Time
                };
                _duels.Add(duelInstance);

                DuelistBot targetBot = target.GetBot<DuelistBot>();
                if(targetBot != null)
                {
                    targetBot.DuelAccepted = true;
                    targetBot.SetDuelOfferAgent(initiator);
                    targetBot.SetBotStatus(DuelistBot.Status.LookingForDuel);
                    if(initiatorBot != null)
                    {
                        initiatorBot.DuelAccepted = true;
                        initiatorBot.SetDuelOfferAgent(target);
                        initiatorBot.SetBotStatus(DuelistBot.Status.LookingForDuel);
                    }

                    if (initiator.Player != null)
                        LobbyNetworkMessages.DuelSuccessfullyProp.SendToClient(initiator.Player, targetData.Name);

                    DuelConfirmed(initiator, target);
                }
                else
                {
                    if (initiator.Player != null)
                        LobbyNetworkMessages.DuelSuccessfullyProp.SendToClient(initiator.Player, targetData.Name);

                    // A non-bot target is assumed to have a Player to receive the invitation.
                    LobbyNetworkMessages.InvitationToDuel.SendToClient(target.Player, initiator.Id);
                }
            }
        }

        /// <summary>
        /// Moves the pair's duel to Accepted with a start 5 time units ahead. It drops every other
        /// Proposed duel involving either agent, then heals and restocks both agents and announces
        /// the duel.
        /// </summary>
        public void DuelConfirmed(Agent initiator, Agent target)
        {
            DuelInstance instance = _duels.Find(duelInstance => duelInstance.AreParticipants(initiator, target));

            // Status must change before the RemoveAll below; while still Proposed, this duel would
            // match the filter and be deleted.
            instance.Status = DuelStatus.Accepted;
            instance.DuelStartTime = Engine.Time + 5;

            _duels.RemoveAll(duelInstance => (duelInstance.IsParticipant(initiator) || duelInstance.IsParticipant(target)) && duelInstance.Status == DuelStatus.Proposed);
            
            ResetHealth(initiator);
            ResetHealth(target);
            ResetProjectiles(initiator);
            ResetProjectiles(target);

            // The last argument is false here and in OnAgentKilled but true in CancelActiveDuels,
            // which separates a cancelled duel from a normal one on clients.
            LobbyNetworkMessages                .AddDuel        .SendToInitializedClientsExcludeServer(true, initiator.Id, target.Id, false);
            LobbyNetworkMessages                .DuelAccepted   .SendToClient(initiator.Player, target.Id);
            LobbyNetworkMessages                .DuelAccepted   .SendToClient(target.Player, initiator.Id);
        }

        /// <summary>
        /// Only acts while the player's agent is alive. It ends the first Accepted or Started duel
        /// of that agent, tells clients and frees a bot opponent, then drops every other duel the
        /// agent was in.
        /// </summary>
        public void CancelActiveDuels(Sdk.Internals.Network.Player player)
        {
            Agent agent = player.Agent;

            if (agent != null && agent.Valid && agent.IsAlive)
            {
                int duelIndex = _duels.FindIndex(instance => (instance.Status == DuelStatus.Started || instance.Status == DuelStatus.Accepted) && instance.IsParticipant(agent));

                if (duelIndex != -1)
                {
                    DuelInstance duel = _duels[duelIndex];
                    Agent opponent = duel.GetOpponent(agent);
                    if (opponent != null && opponent.Valid)
                    {
                        LobbyNetworkMessages.AddDuel.SendToInitializedClientsExcludeServer(false, agent.Id, duel.GetOpponent(agent).Id, true);
                        DuelistBot opponentBot = duel.GetOpponent(agent).GetBot<DuelistBot>();
                        if (opponentBot != null)
                        {
                            opponentBot.DuelAccepted = false;
                        }

                    }
                    _duels.RemoveAt(duelIndex);
                    _duels.RemoveAll(instance => instance.IsParticipant(agent));
                }
            }
        }

        /// <summary>
        /// Runs every frame. Proposals older than DuelTimeout are marked Declined, and accepted
        /// duels whose start time has passed become Started, with bot participants aimed at each
        /// other.
        /// </summary>
        private void Update(float time)
        {
            foreach (DuelInstance duel in _duels)
            {
                if (duel.Status == DuelStatus.Proposed && Engine.Time - duel.DuelProposedTime > DuelTimeout)
                {
                    duel.Status = DuelStatus.Declined;
                }
                if (duel.Status == DuelStatus.Accepted)
                {
                    // Strictly greater, so a duel starts on the first frame after DuelStartTime.
                    if (Engine.Time > duel.DuelStartTime)
                    {
                        duel.Status = DuelStatus.Started;
                        DuelistBot dueller1Bot = duel.Dueller1.GetBot<DuelistBot>();
                        if (dueller1Bot != null)
                        {
                            dueller1Bot.SetTargetAgent(duel.Dueller2);
                        }
                        DuelistBot dueller2Bot = duel.Dueller2.GetBot<DuelistBot>();
                        if (dueller2Bot != null)
                        {
                            dueller2Bot.SetTargetAgent(duel.Dueller1);
                        }
                    }
                }
            }

            // Removal happens after the loop because changing a List inside foreach throws; a duel
            // declined in this frame is still removed in this frame.
            _duels.RemoveAll(instance => instance.Status == DuelStatus.Declined || instance.Status == DuelStatus.Finished);
        }
    }
}
