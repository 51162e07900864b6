using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.GameModes.ConquestBattle;
using BelroTo.Mod.Trail;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    /// <summary>
    /// Server side of the conquest battle: sets the battle up from its config
    /// (ConquestBattleInitializer), runs the bots and the respawn waves, and moves the battle from
    /// not started to started to finished.
    /// </summary>
    internal class ConquestBattleServer
    {
        public static ConquestBattleServer Self;

        public readonly ConquestControllers Controllers;
        public readonly ConquestBattleAi AiManager;
        public readonly ConquestBattleInitializer Initializer;
        public readonly ConquestBattleRespawn RespawnManager;

        public List<Polygon> MapAreaPolygons;

        public ConquestBattleServer()
        {
            Self = this;
            // The controllers initialized below read the server through the gamemode.
            BelroTo.ConquestBattle.Server = this;

            Controllers = new ConquestControllers();
            AiManager = new ConquestBattleAi();
            RespawnManager = new ConquestBattleRespawn();
            MapAreaPolygons = TrailManager.AreaPolygons;

            Initializer = new ConquestBattleInitializer(this);
            Initializer.InitBattle();
            ConquestControllers.ReinforcementPoints.Initialize();
            ConquestControllers.VictoryPoints.Initialize();

            BelroTo.ConquestBattle.State.BattleStatus = ConquestBattleStatus.NotStarted;
            BattleEvent.BattleFrameStarted(Update);
        }

        private void Update(float time)
        {
            var state = BelroTo.ConquestBattle.State;
            switch (state.BattleStatus)
            {
                case ConquestBattleStatus.NotStarted:
                    if (World.Time >= state.BattleStarts)
                    {
                        state.BattleStatus = ConquestBattleStatus.Started;
                        ConquestBattleNetworkBattleEvents.BattleStarted.SendToInitializedClientsExcludeServer();
                    }
                    break;
                case ConquestBattleStatus.Started:
                    AiManager.Update(time);
                    RespawnManager.Update(time);
                    if (World.Time >= state.BattleEnds)
                    {
                        // At the end of time the team with more victory points left wins.
                        var first = BelroTo.ConquestBattle.GetTeam(1);
                        var second = BelroTo.ConquestBattle.GetTeam(2);
                        FinishBattle(first.VictoryPoints >= second.VictoryPoints ? first : second);
                    }
                    break;
            }
        }

        /// <summary>
        /// The team whose main base fell loses; the other team wins.
        /// </summary>
        public void OnTeamLost(ConquestBattleTeam team)
        {
            if (team == null || BelroTo.ConquestBattle.State.BattleStatus == ConquestBattleStatus.Finished)
                return;
            FinishBattle(team.OppositeTeam);
        }

        private void FinishBattle(ConquestBattleTeam winner)
        {
            var state = BelroTo.ConquestBattle.State;
            state.BattleStatus = ConquestBattleStatus.Finished;
            state.WinnerTeam = winner;
            ConquestBattleNetworkBattleEvents.BattleFinished.SendToInitializedClientsExcludeServer(winner?.Id ?? 0);
        }

        /// <summary>
        /// The player chose a unit and a spawnpoint: the player waits at that spawnpoint for its
        /// next wave. An unknown unit or spawnpoint id clears the choice.
        /// </summary>
        public void TroopsSelectedByPlayer(Player player, int unitId, int spawnId)
        {
            var data = player.Get<ConquestBattlePlayerData>();
            if (data == null)
                return;

            var team = data.Team as ConquestBattleTeam;
            data.SelectedUnit = team?.ConquestUnits?.FirstOrDefault(unit => unit.Id == unitId);

            data.SelectedSpawnpoint?.RemovePlayer(data);
            data.SelectedSpawnpoint = ConquestControllers.Spawnpoints.Spawnpoints.FirstOrDefault(spawnpoint => spawnpoint.Id == spawnId);
            data.SelectedSpawnpoint?.AddPlayer(data);
        }
    }

    /// <summary>
    /// Spawns the players waiting at each spawnpoint when its wave comes, one troop of the chosen
    /// unit each; a spawnpoint's next wave follows after its type's delay.
    /// </summary>
    internal class ConquestBattleRespawn
    {
        public void Update(float time)
        {
            foreach (var spawnpoint in ConquestControllers.Spawnpoints.Spawnpoints)
            {
                if (World.Time < spawnpoint.NextWave)
                    continue;

                foreach (var player in spawnpoint.PlayersToSpawn.ToList())
                {
                    if (player.IsAlive() || player.Team != spawnpoint.Team || !spawnpoint.SpawningAvailable)
                        continue;
                    if (!TakeTroop(player))
                        continue;

                    spawnpoint.RemovePlayer(player);
                    My.Gamemode.PlayerSpawnQueue.Spawn(player, spawnpoint.Position);
                }
                spawnpoint.NextWave = World.Time + spawnpoint.WaveDelay;
            }
        }

        /// <summary>
        /// Spawns the player next to its squad leader, at once, if a troop of its unit is left.
        /// </summary>
        public void RespawnPlayerOnSquadLeader(ConquestBattlePlayerData player, Transform leaderPosition)
        {
            if (player == null || player.IsAlive() || !TakeTroop(player))
                return;
            player.SelectedSpawnpoint?.RemovePlayer(player);
            My.Gamemode.PlayerSpawnQueue.Spawn(player, leaderPosition);
        }

        /// <summary>
        /// Takes one troop from the player's unit and team and tells the clients; false when none
        /// is left.
        /// </summary>
        private static bool TakeTroop(ConquestBattlePlayerData player)
        {
            var unit = player.SelectedUnit;
            var team = player.Team as ConquestBattleTeam;
            if (unit == null || unit.Count <= 0 || team == null || team.Troops <= 0)
                return false;

            unit.Count--;
            team.Troops--;
            // Unit ids are per team, so only the team's own players are told.
            ConquestBattleNetworkUnitSync.UnitSyncMessage.SendToInitializedClients(
                p => p.Get<PlayerData>()?.Team == team, unit.Id, unit.Count);
            ConquestBattleNetworkTeamSync.SynchronizeTroopsCount.SendToInitializedClientsExcludeServer(
                BelroTo.ConquestBattle.GetTeam(1).Troops, BelroTo.ConquestBattle.GetTeam(2).Troops);
            return true;
        }
    }
}
