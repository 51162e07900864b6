/*
 * Server-side round flow for skirmish. The constructor hooks Update to every battle frame and
 * hooks each spawned agent's death to a team-elimination check. Update moves the status from
 * Preparing to Started once both teams have a living player. During Started it spawns a flag and
 * ends the round on timeout. After a win it raises Ended, and in PostBattle it hands off to the
 * post-battle controller. TeamWin is the single place where a round is decided: it awards XP and
 * stats, disables the flag and broadcasts the winner id. Status and RoundStarted live in the
 * shared BelroTo.Skirmish state, not in this object.
 */
using System;
using System.Linq;
using BelroTo.Common.Battlegrounds.Stats;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Sdk.Internals.Network;
using XpRewards = BelroTo.Mod.Battlegrounds.Logic.Battlegrounds.XpRewards;

namespace BelroTo.Mod
{
    class SkirmishRound
    {
        #region Constants

        const double DelayBeforeBattleEnd = 10;

        #endregion

        public event VoidEventHandler Started;
        public event VoidEventHandler Ended;

        public SkirmishRoundStatus Status
        {
            get { return BelroTo.Skirmish.Status; }
            set { BelroTo.Skirmish.Status = value; }
        }

        public double RoundStarted
        {
            get { return BelroTo.Skirmish.RoundStarted; }
            set { BelroTo.Skirmish.RoundStarted = value; }
        }

        double _endOfBattleTime;
        double _endOfRoundTime;
        int _lastWinnerId;

        /// <summary>
        /// Counts down 300 from RoundStarted and never goes below 0: a round started at 100 gives
        /// 250 at Engine.Time 150 and 0 from 400 on.
        /// </summary>
        public int SecsToEnd => (int)(Math.Max(0, RoundStarted + 300 - Engine.Time));

        public SkirmishTeam LastWinner => BelroTo.Skirmish.GetTeam(_lastWinnerId);

        public SkirmishRound()
        {
            Status = SkirmishRoundStatus.PreBattle;
            _lastWinnerId = 0;

            BattleEvent.BattleFrameStarted(Update);
            My.Gamemode.PlayerSpawnQueue.PlayerSpawned += delegate (PlayerData player, Agent agent)
            {
                agent.Get<HumanAgentData>()
                    .Died += delegate { this.OnAgentKilled(agent); };
            };
        }

        /// <summary>
        /// Called when all players have joined, dictating the game should be switched to the prebattle phase.
        /// </summary>
        public void StartRound()
        {
            Status = SkirmishRoundStatus.Preparing;
            Started?.Invoke();
        }

        /// <summary>
        /// Called when the server has waited long enough after the match end, swiching to the ending.
        /// </summary>
        public void SetPostBattleState()
        {
            Status = SkirmishRoundStatus.PostBattle;
            _endOfBattleTime = World.Time;
        }

        private void RoundTimeout()
        {
            // On timeout the team with more living players wins, and a tie sends id 0.
            var teamA =
                BelroTo.Skirmish.GetTeam(BelroTo.Skirmish.TEAM_A_ID).Players
                    .Count(data => data.IsAlive());

            var teamB =
                BelroTo.Skirmish.GetTeam(BelroTo.Skirmish.TEAM_B_ID).Players
                    .Count(data => data.IsAlive());

            if (teamA > teamB)
            {
                TeamWin(BelroTo.Skirmish.TEAM_A_ID);
                return;
            }
            if (teamB > teamA)
            {
                TeamWin(BelroTo.Skirmish.TEAM_B_ID);
                return;
            }
            TeamWin(0);
        }

        public void TeamWin(int winnerId)
        {
            // Leaving Started right away stops Update and CheckForCommandWin from deciding the
            // round a second time.
            Status = SkirmishRoundStatus.WaitingForRound;
            _lastWinnerId = winnerId;
            BelroTo.Skirmish.LastWinner = LastWinner;

            // Rewards are given only when GetTeam resolves the id to a team.
            if (LastWinner != null)
            {
                LastWinner.WinCount += 1;

                foreach (var player in LastWinner.Players.Cast<SkirmishPlayerData>())
                {
                    player.EarnXp(50, XpRewards.RoundWon);
                    player.Stats.RoundWins++;

                    // A winner counts as having survived if it was spawned and its Deaths has not
                    // grown since the last baseline: Deaths 4 with DeathsLastRound 4 gives 0.
                    if (player.SpawnedThisRound && (player.Deaths - player.DeathsLastRound) <= 0)
                    {
                        BelroTo.QuestEvents?.SurviveSkirmishRound(player.Player);
                    }
                    player.DeathsLastRound = player.Deaths;
                }

                foreach (var player in LastWinner.OppositeTeam.Players.Cast<SkirmishPlayerData>())
                {
                    player.EarnXp(25, XpRewards.RoundPlayed);
                    player.Stats.RoundLoses++;
                }
            }

            if (BelroTo.Skirmish.Flag != null)
                BelroTo.Skirmish.Flag.Enabled = false;

            // Clients apply the win count themselves from this message; see TeamWinNetworkAction.
            SkirmishNetworkBattleEvents.TeamWin.SendToInitializedClientsExcludeServer(_lastWinnerId);

            _endOfRoundTime = World.Time;
        }

        public void TryRespawnPlayer(PlayerData playerData)
        {
            // Respawns are allowed while Preparing, or during the first 60 after RoundStarted once
            // Started, and only for players not yet spawned this round.
            if (Status != SkirmishRoundStatus.Preparing && Status != SkirmishRoundStatus.Started)
                return;

            if (Engine.Time > RoundStarted + 60 && Status == SkirmishRoundStatus.Started)
                return;

            PlayerData player = playerData;
            // Player data of another type is not checked for SpawnedThisRound.
            if (player is SkirmishPlayerData skirmishPlayer && skirmishPlayer.SpawnedThisRound)
                return;

            My.Gamemode.PlayerSpawnQueue.Spawn(player, ((SkirmishTeam)player.Team).SpawnPoint);
        }

        /// <summary>
        /// Same rules as the PlayerData overload, with the data looked up from the Player.
        /// </summary>
        public void TryRespawnPlayer(Player player)
        {
            if (Status != SkirmishRoundStatus.Preparing && Status != SkirmishRoundStatus.Started)
                return;

            if (Engine.Time > RoundStarted + 60 && Status == SkirmishRoundStatus.Started)
                return;

            PlayerData skirmishPlayer = player.Get<PlayerData>();
            if (skirmishPlayer is SkirmishPlayerData data && data.SpawnedThisRound)
                return;

            My.Gamemode.PlayerSpawnQueue.Spawn(skirmishPlayer, ((SkirmishTeam)skirmishPlayer.Team).SpawnPoint);
        }

        void Update(float time)
        {
            if (BelroTo.Skirmish.Server.ServerStopped)
                return;

            // The round starts only when both teams have a living player; RoundStarted uses
            // Engine.Time, the clock that SecsToEnd and NeedToSpawnFlag read.
            if (Status == SkirmishRoundStatus.Preparing)
            {
                var teamA =
                    BelroTo.Skirmish.GetTeam(BelroTo.Skirmish.TEAM_A_ID).Players
                        .Count(data => data.IsAlive());

                var teamB =
                    BelroTo.Skirmish.GetTeam(BelroTo.Skirmish.TEAM_B_ID).Players
                        .Count(data => data.IsAlive());

                if (teamA > 0 && teamB > 0)
                {
                    Status = SkirmishRoundStatus.Started;
                    RoundStarted = Engine.Time;
                }
            }
            else if (Status == SkirmishRoundStatus.Started)
            {
                if (BelroTo.Skirmish.Flag == null && NeedToSpawnFlag())
                    SpawnFlag();

                // RoundTimeout sets WaitingForRound through TeamWin, so this check fires only
                // once.
                if (SecsToEnd == 0) // timeout
                    RoundTimeout();
            }
            else if (Status == SkirmishRoundStatus.WaitingForRound)
            {
                // Five after the win, Ended is raised on every frame until a handler moves the
                // status away from WaitingForRound.
                if(_endOfRoundTime + 5 < World.Time)
                    Ended?.Invoke();
            }
            else if (Status == SkirmishRoundStatus.PostBattle)
            {
                if (World.Time > _endOfBattleTime + 15)
                    BelroTo.Game.BattlegroundsServerController.GoToPostBattle();
            }
        }

        bool NeedToSpawnFlag()
        {
            // Example: for a round started at 100 with the last kill at 125, time 161 gives 61 >
            // 60 and 36 > 30, so a flag spawns.
            return Status == SkirmishRoundStatus.Started &&
                   Engine.Time - RoundStarted > 60 &&
                   Engine.Time - BelroTo.Skirmish.LastKill > 30;
        }

        void SpawnFlag()
        {
            // Picks one random world prop named skirmish_flag. The new point starts Inactive but
            // Enabled, and its Id is sent to clients so they can look it up in their own manager.
            var prop = Helper.GetRandom(World.Props.Where(worldProp => worldProp.Name() == "skirmish_flag").ToList());

            var capturablePoint = new ActivatableCapturablePoint()
            {
                ActivatingDuration = 5,
                CapturingDuration = 80,
                Enabled = true,
                PointStatus = ActivatableCapturablePoint.Status.Inactive,
                Prop = prop,
            };
            BelroTo.Game.NewCapturablePointsManager.AddNewPoint(capturablePoint);

            BelroTo.Skirmish.Flag = capturablePoint;

            SkirmishNetworkBattleEvents.FlagSpawned.SendToInitializedClientsExcludeServer(capturablePoint.Id);
        }

        void OnAgentKilled(Agent agent)
        {
            CheckForCommandWin();
        }

        void CheckForCommandWin()
        {
            if (Status != SkirmishRoundStatus.Started)
                return;

            // Only the first team found with no living members loses, and the break stops a second
            // TeamWin in the same call.
            foreach (var team in BelroTo.Skirmish.InstantTeams)
            {
                var aliveMembers = team.Players
                                       .Count(data => data.IsAlive());

                if (aliveMembers == 0)
                {
                    TeamWin(team.OppositeTeam.Id);
                    break;
                }
            }
        }

        public void Debug()
        {
            Sdk.Internals.Game.Message("End of round time: " + _endOfRoundTime);
            Sdk.Internals.Game.Message("End of battle time: " + _endOfBattleTime);
        }
    }
}
