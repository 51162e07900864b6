/*
 * Runs the server side of an epic battle. StartServer polls the master server until it returns a
 * battle, stores it in CurrentBattleDto and starts the multiplayer server. The constructor then
 * builds teams, spawn positions and companies from that data. Each frame, Update sends a heartbeat
 * every HeartbeatDelay seconds and steps the state from NotInitialized through Warmup to Started,
 * where spawn waves run on a timer. Agent deaths and disconnects check whether a team has run out
 * of tickets and living players, or out of active spawn positions, and either condition sets the
 * state to Finished.
 */
#region

using Newtonsoft.Json;
using BelroTo.Common;
using BelroTo.Common.Master.Dto;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod;
using static BelroTo.Mod.Utils.MasterServer;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;

#endregion

namespace BelroTo.Mod
{
    class EpicBattleServerController
    {
        /// <summary>
        /// Player slots per team, which DefineMaxPlayersForTeam divides among the team's companies
        /// that still have tickets.
        /// </summary>
        public const int MapPlayersPerTeam = 75;
        /// <summary>
        /// Battle data from the master server. StartServer sets it and InitializeServer reads it,
        /// so it must be set before a controller is constructed.
        /// </summary>
        public static BattleServerDataDto CurrentBattleDto;
        public EpicBattlePlayerInitializer PlayerInitializer;
        public const double HeartbeatDelay = 5;
        private double _lastSpawnWaves;
        private double _lastHeartbeatSent;
        private EpicBattle Battle { get { return BelroTo.EpicBattle; } }
        public List<EpicBattlePlayerData> PlayersPlayed = new List<EpicBattlePlayerData>();

        #region basic workflow

        public EpicBattleServerController()
        {
            // The battle structures are built first, so they are in place before the initializer
            // and the frame and disconnect handlers are attached.
            InitializeServer();
            PlayerInitializer = new EpicBattlePlayerInitializer();
            BattleEvent.BattleFrameStarted(Update);
            BattleEvent.NetworkPlayerDisconnected(PlayerDisconnected);

            My.Gamemode.PlayerSpawnQueue.PlayerSpawned += PlayerSpawnQueueOnPlayerSpawned;
        }

        private void PlayerSpawnQueueOnPlayerSpawned(PlayerData player, Agent agent)
        {
            // Every spawned agent gets a death handler, so the end-of-battle check runs on each
            // death.
            agent.Died += AgentOnDied;
        }

        private void AgentOnDied(Agent agent)
        {
            EpicBattleCompany battleCompany = agent.GetPlayerData<EpicBattlePlayerData>().Company;
            // The battle ends only when the dead player's company and every company in its team
            // are out of tickets, and no player of that team is alive.
            if (battleCompany.Tickets == 0)
            {
                EpicBattleTeam team = battleCompany.SpawnPosition.Team;
                if (team.Companies.All(company => company.Tickets == 0))
                {
                    if (team.Players.All(data => !data.IsAlive()))
                    {
                        Battle.State = EpicBattleState.Finished;
                    }
                }
            }
        }

        private void PlayerDisconnected(Player player)
        {
            var playerData = player.UserData as EpicBattlePlayerData;

            // A living player who leaves is treated as a death, so the team-defeat check runs
            // before PlayersEventsManager handles the disconnect.
            if (playerData != null && playerData.IsAlive())
            {
                OnPlayerDied(playerData);
            }

            My.Gamemode.PlayersEventsManager.OnPlayerDisconnected(player);
        }

        private void Update(float time)
        {
            if (World.Time > _lastHeartbeatSent + HeartbeatDelay)
            {
                SendHeartbeat();
                _lastHeartbeatSent = World.Time;
            }
            switch (Battle.State)
            {
                // NotInitialized becomes Warmup on the first frame, and UpdateNotStarted turns
                // Warmup into Started on the next frame.
                case EpicBattleState.NotInitialized:
                    Battle.State = EpicBattleState.Warmup;
                    break;
                case EpicBattleState.Warmup:
                    UpdateNotStarted();
                    break;
                case EpicBattleState.Started:
                    UpdateStarted();
                    break;
                case EpicBattleState.Finished:
                    UpdateFinished();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void UpdateNotStarted()
        {
            Battle.State = EpicBattleState.Started;
        }

        private void UpdateStarted()
        {
            // A wave spawns once more than SpawnWaveTime has passed since the last one.
            // _lastSpawnWaves starts at 0, so the first wave waits until World.Time exceeds
            // SpawnWaveTime.
            if (World.Time > _lastSpawnWaves + EpicBattle.SpawnWaveTime)
            {
                SpawnPlayers();
                _lastSpawnWaves = World.Time;
            }
        }

        private void SendHeartbeat()
        {
            My.MasterServer.Post(
                string.Format("api/EpicBattle/Heartbeat"),
                ""
            );
        }

        private void UpdateFinished()
        {

        }

        #endregion

        private void InitializeServer()
        {
            var battle = BelroTo.EpicBattle;

            // This counter keeps running across both teams, so spawn position ids, like company
            // ids, are unique and sequential. Example: with 3 attacker and 2 defender units, the
            // attackers get 0 to 2 and the defenders get 3 and 4.
            var teamOnePositionCounter = 0;
            var companyIdCounter = 0;

            battle.GetTeam(1).KingdomId = CurrentBattleDto.AttackerKingdom.Id;
            battle.GetTeam(2).KingdomId = CurrentBattleDto.DefenderKingdom.Id;
            battle.SpawnPositions = new List<EpicBattleSpawnPosition>();
            battle.Companies = new List<EpicBattleCompany>();

            foreach (BattleServerTroopsDto troopsDto in CurrentBattleDto.AttackerUnits)
            {
                CreateSpawnPosition(troopsDto, teamOnePositionCounter++, companyIdCounter++, 1);
            }

            foreach (BattleServerTroopsDto troopsDto in CurrentBattleDto.DefenderUnits)
            {
                CreateSpawnPosition(troopsDto, teamOnePositionCounter++, companyIdCounter++, 2);
            }

            // Divides by the number of companies with tickets; a team whose companies all have
            // zero tickets gets no slots.
            DefineMaxPlayersForTeam(battle.GetTeam(1));
            DefineMaxPlayersForTeam(battle.GetTeam(2));

            FillMap();
        }

        /// <summary>
        /// Splits MapPlayersPerTeam among companies with tickets and hands the remainder out one
        /// slot each to the first such companies in list order. Example: 4 such companies get 75 /
        /// 4 = 18 each, with 75 - 72 = 3 slots left over, so the first three get 19 and the fourth
        /// gets 18, for a total of 75. Companies without tickets get 0.
        /// </summary>
        public void DefineMaxPlayersForTeam(EpicBattleTeam team)
        {
            int notEmptyCompanies = team.Companies.Count(company => company.Tickets > 0);

            // The zero check prevents dividing by zero when no company has tickets. playersLeft is
            // then 75, but no company qualifies for it, so every company gets 0.
            int playersPerCompany = notEmptyCompanies > 0 ? MapPlayersPerTeam / notEmptyCompanies : 0;
            foreach (EpicBattleCompany company in team.Companies)
            {
                company.MaxPlayers = playersPerCompany;
            }

            int playersLeft = MapPlayersPerTeam - playersPerCompany * notEmptyCompanies;

            int index = 0;
            for (int i = 0; i < team.Companies.Count; i++)
            {
                if (team.Companies[i].Tickets > 0)
                {
                    team.Companies[i].MaxPlayers = playersPerCompany;

                    // index counts only companies with tickets, so empty companies do not use up
                    // remainder slots.
                    if (index++ < playersLeft)
                    {
                        team.Companies[i].MaxPlayers += 1;
                    }
                }
                else
                {
                    team.Companies[i].MaxPlayers = 0;
                }
            }
        }
        private void FillMap()
        {

        }

        public void OnPlayerDied(EpicBattlePlayerData player)
        {
            if (BelroTo.EpicBattle.State != EpicBattleState.Started)
            {
                return;
            }

            if (BelroTo.EpicBattle.State == EpicBattleState.Started)
            {
                // A team with no active spawn position left loses, and the other team wins, with 1
                // and 2 swapped.
                if (((EpicBattleTeam)player.Team).SpawnPositions.All(position => !position.Active))
                {
                    OnTeamWon(player.Team.Id == 1 ? 2 : 1);
                }
            }
        }

        private void SpawnPlayers()
        {
            foreach (EpicBattleSpawnPosition spawnPosition in BelroTo.EpicBattle.SpawnPositions.Where(position => position.Active))
            {
                foreach (EpicBattleCompany company in spawnPosition.Companies.Where(company => company.Tickets > 0))
                {
                    company.SpawnPlayers();
                }
            }

            EpicBattleTeam team1 = BelroTo.EpicBattle.GetTeam(1);
            EpicBattleTeam team2 = BelroTo.EpicBattle.GetTeam(2);
            team1.CalculateSpawnsLeft();
            team2.CalculateSpawnsLeft();
            // The cast assumes every player has EpicBattlePlayerData; a player without a company
            // is sent 0 company tickets.
            foreach (PlayerData playerData in BelroTo.Game.Players)
            {
                var battlePlayerData = (EpicBattlePlayerData)playerData;
                EpicBattleStateSyncNetworkMessages.UpdateTickets.SendToClient(playerData.Player, team1.SpawnsLeft, team2.SpawnsLeft, battlePlayerData.Company?.Tickets ?? 0);
            }
        }

        public void OnTeamWon(int teamId)
        {
            Battle.State = EpicBattleState.Finished;
        }

        #region static methods

        /// <summary>
        /// Blocks the calling thread until the master server returns a battle with an Id above -1.
        /// An attempt that ends with an error status, an empty or AuthError body, or a lower Id is
        /// followed by a 2000 ms sleep and another try.
        /// </summary>
        public static void StartServer()
        {
            BattleServerDataDto dto = null;
            var init = false;

            while (!init)
            {
                My.MasterServer.GetSyncString(
                    $"api/EpicBattle/GetEpicBattle?host={ManualConfig.MyConfig.Host}&port={BelroTo.Port}&datacenter={ManualConfig.MyConfig.Datacenter}",
                    delegate (HttpResponseMessage message)
                    {
                        if (message.IsSuccessStatusCode)
                        {
                            string content = message.Content.ReadAsStringAsync().Result;
                            if (string.IsNullOrWhiteSpace(content))
                            {
                                Sdk.Internals.Game.Message("Empty response");
                                return;
                            }
                            if (content == "AuthError")
                            {
                                Sdk.Internals.Game.Message("AuthError");
                                return;
                            }

                            // The token from the X-AUTH-TOKEN header is stored even when the body
                            // then yields no valid battle.
                            My.MasterServer.AuthToken = message.Headers.GetValues("X-AUTH-TOKEN").FirstOrDefault();

                            dto = JsonConvert.DeserializeObject<BattleServerDataDto>(content);
                            if (dto != null)
                                init = dto.Id > -1;
                        }
                    }, 10);

                if (!init)
                {
                    Thread.Sleep(2000);
                }
            }

            if (dto == null)
            {
                throw new Exception("Battle dto is null, some mistake in code");
            }

            CurrentBattleDto = dto;

            Gamemode.SetGamemode("EpicBattle");
            BelroTo.StartMultiplayerServer(BelroTo.Port, "epic");
        }


        /// <summary>
        /// Creates one spawn position holding exactly one company for a troop entry. The position
        /// is mapped by PointMapper and aligned to the ground. The company's tickets equal the
        /// troop amount, and its gear is looked up for each preset key through
        /// Items.BlueprintByKey.
        /// </summary>
        private static void CreateSpawnPosition(BattleServerTroopsDto troops, int spawnPositionId, int companyId, int teamId)
        {
            var spawnPosition = new EpicBattleSpawnPosition
            {
                Active = true,
                Id = spawnPositionId,
                Position = TransformHelper.GetAlignedToGround(new Transform(PointMapper.Map(troops.Position)), false),
                Team = BelroTo.EpicBattle.GetTeam(teamId)
            };

            var company = new EpicBattleCompany
            {
                Id = companyId,
                AssignedPlayers = new List<EpicBattlePlayerData>(),
                Tickets = troops.TroopAmount,
                SpawnPosition = spawnPosition,
                Gear = troops.TroopLoadout.Presets.Select(Items.BlueprintByKey).ToList()
            };

            BelroTo.EpicBattle.GetTeam(teamId).Companies.Add(company);
            spawnPosition.Companies = new List<EpicBattleCompany> { company };
            BelroTo.EpicBattle.SpawnPositions.Add(spawnPosition);
            // Companies are appended in id order, so on the server a company's position in
            // EpicBattle.Companies equals its Id.
            BelroTo.EpicBattle.Companies.Add(company);
        }

        #endregion
    }
}
