/*
 * Runs one battle on the server. The constructor builds the respawn, AI, status and controller
 * parts, initializes the battle and hooks connection, combat and frame events. Update then drives
 * respawns, the status check and the AI, in that order. OnTeamWin, OnTeamLost and OnTeamsDraw set
 * the shared status to Finished, grant XP, chests and stats, and end the battle.
 * TroopsSelectedByPlayer queues a dead player at a chosen spawnpoint and replies with their
 * elapsed wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Battlegrounds.Logic.Battlegrounds;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Mod.GameModes.SequentialBattle.Controllers;
using BelroTo.Mod.GameModes.SequentialBattle.NetworkInteraction;
using BelroTo.Mod.Trail;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.SequentialBattle.Server
{
    internal class SequentialBattleServer
    {
        /// <summary>
        /// Assigned first in the constructor, so it already refers to this instance while the
        /// members below are being built.
        /// </summary>
        public static SequentialBattleServer Self;

        public readonly SequentialControllers _controllers;
        public readonly SequentialBattleAi AiManager;
        public readonly SequentialBattleInitializer Initializer;
        public readonly SequentialBattlePlayerInitializerServer PlayerInitializer;
        public readonly SequentialBattleRespawn RespawnManager;
        public readonly SequentialBattleStatusChecker StatusChecker;

        public List<Polygon> MapAreaPolygons;

        /// <summary>
        /// Set only inside OnTeamsDraw. While it is set, the loss half of a raid draw neither sends
        /// a second finished message nor ends the battle again.
        /// </summary>
        private bool _skipBattleEndOnLoss;

        public SequentialBattleServer()
        {
            Self = this;

            RespawnManager = new SequentialBattleRespawn();
            AiManager = new SequentialBattleAi();
            StatusChecker = new SequentialBattleStatusChecker();

            MapAreaPolygons = TrailManager.AreaPolygons;

            _controllers = new SequentialControllers();

            PlayerInitializer = new SequentialBattlePlayerInitializerServer();
            // The initializer gets this server and runs InitBattle only after the controllers and
            // the player initializer exist.
            Initializer = new SequentialBattleInitializer(this);
            Initializer.InitBattle();

            BelroTo.SequentialBattle.State.BattleStatus = SequentialBattleStatus.NotStarted;

            BattleEvent.BattleFrameStarted(Update);

            // Connections flow from the network event to the battlegrounds controller. Its
            // PlayerDataObtained feeds the player events manager, whose PlayerInitialized reaches
            // PlayerEventsInitialized here. Disconnects pass through the same two objects in the
            // reverse order.
            BattleEvent.NetworkPlayerConnected(BelroTo.Game.BattlegroundsServerController.OnPlayerConnected);
            BelroTo.Game.BattlegroundsServerController.PlayerDataObtained += BelroTo.Game.PlayersEventsManager.OnPlayerConnected;

            BelroTo.Game.PlayersEventsManager.PlayerInitialized += PlayerEventsInitialized;

            BattleEvent.NetworkPlayerDisconnected(BelroTo.Game.PlayersEventsManager.OnPlayerDisconnected);
            BelroTo.Game.PlayersEventsManager.PlayerDisconnected += BelroTo.Game.BattlegroundsServerController.OnPlayerDisconnected;

            // Neither agent can hit the other until both were spawned more than 2 time units ago.
            // Example: an agent spawned at 50 can't hit or be hit at 51.5, but can at 52.1.
            BelroTo.Game.LogicCombat.AgentCanBeHitByAgent = (agent, agent1) =>
                    Sdk.Internals.World.Time - agent.Get<HumanAgentData>().SpawnedTime > 2 &&
                    Sdk.Internals.World.Time - agent1.Get<HumanAgentData>().SpawnedTime > 2;

            BelroTo.Game.LogicCombat.CombatEvents.AgentBrokeShield += delegate(HumanAgentData blocker, HumanAgentData attacker)
            {
                // Breaking a teammate's shield earns nothing. The as cast skips player data that
                // isn't battlegrounds data.
                if (attacker.PlayerData.Team != blocker.PlayerData.Team)
                {
                    (attacker.PlayerData as BattlegroundsPlayerData)?.EarnXp(10,
                        XpRewards.ShieldBreaker);
                }
            };

            BelroTo.Game.LogicCombat.CombatEvents.AgentPerformHeadshot += delegate (Agent attacker)
            {
                (attacker.Get<HumanAgentData>().PlayerData as BattlegroundsPlayerData)?.EarnXp(
                    15,
                    XpRewards.Headshot);
            };
        }

        private void PlayerEventsInitialized(Sdk.Internals.Network.Player player)
        {
            PlayerInitializer.OnPlayerConnected(player);
            // The finished message is sent only after the player initializer has run for this
            // player.
            SequentialBattleNetworkPlayerInitialization.SynchronizingFinishedMessage.SendToClient(player);
        }

        public void OnTeamLost(SequentialBattleTeam team)
        {
            BelroTo.SequentialBattle.State.BattleStatus = SequentialBattleStatus.Finished;

            // Only players who joined at least 300 time units before the result count. Example: a
            // player who joined at 100 in a battle lost at 350 has 250, so gets nothing.
            var players = team.Players.Where(p => Engine.Time - p.TimeJoined >= 300);

            foreach (var player in players)
            {
                var sbPlayer = (SequentialBattlePlayerData) player;

                // Each eligible loser gets 150 XP with a third argument of 1, one chest of
                // generated rarity (the notice is sent before the grant), a quest event and one
                // added loss.
                sbPlayer.EarnXpAndCp(150, XpRewards.BattlePlayed,
                    1, CpRewards.BattlePlayed);

                // Chest
                var rarity = BelroTo.Game.RewardsManager.GenerateRarity(Rarity.Common, 0);
                var messageText = " for participating in a battle!";

                BattlegroundsNetworkMessages.ChestReceivedNotification.SendToClient(player.Player, rarity, messageText);
                BelroTo.Game.RewardsManager.GrantChestToPlayer(player.Player, rarity);
                    
                BelroTo.QuestEvents?.OnPlayerPlayedGamemode(player.Player);

                sbPlayer.Stats.Loses++;
            }

            // OnTeamsDraw sets the flag so that only its OnTeamWin call ends the battle. Here the
            // message sends 0 instead of a team id.
            if (!_skipBattleEndOnLoss)
            {
                SequentialBattleState.BattleFinishedMessage
                    .SendToInitializedClientsExcludeServer(0);
                My.Gamemode.BattlegroundsServerController.OnBattleEnd();
            }
        }

        public void OnTeamWin(SequentialBattleTeam team)
        {
            BelroTo.SequentialBattle.State.BattleStatus = SequentialBattleStatus.Finished;
            BelroTo.SequentialBattle.State.WinnerTeam = team;

            var players = team.Players.Where(p => Engine.Time - p.TimeJoined >= 300);

            foreach (var player in players)
            {
                var sbPlayer = (SequentialBattlePlayerData) player;

                // A win gives 300 XP with multiplier 2. If a daily win is available, it adds 300
                // XP and 1 to the multiplier and switches both reward types to DailyWin, giving
                // 600 XP with multiplier 3.
                var xp = 300;
                var xpMultiplier = 2;
                var xpReward = XpRewards.BattleWon;
                var cpReward = CpRewards.BattleWon;
                var isDailyWin = false;
                

                if (My.Gamemode.BattlegroundsServerController.DailyWinAvailable(player.Player))
                {
                    xp += 300;
                    xpMultiplier += 1;
                    xpReward = XpRewards.DailyWin;
                    cpReward = CpRewards.DailyWin;
                    isDailyWin = true;
                }

                sbPlayer.EarnXpAndCp(xp, xpReward,xpMultiplier, cpReward);

                // Chests
                var rewardsManager = BelroTo.Game.RewardsManager;
                var messageText = " for winning a battle!";

                const int commonChestsCount = 3;
                    
                // Winners always get 3 common chests and 1 rare chest, plus one extra chest from
                // this roll. A Rare result makes it 2 rare chests; any other result counts as 1
                // epic.
                var epicChestRarity = rewardsManager.GenerateRarity(Rarity.Legendary, 85);

                int epicChestsCount = 0;
                int rareChestsCount = 1;

                if (epicChestRarity == Rarity.Rare)
                    rareChestsCount++;
                else
                    epicChestsCount++;

                BattlegroundsNetworkMessages.ChestsReceivedNotification.SendToClient(player.Player,
                    commonChestsCount, rareChestsCount, epicChestsCount, 0, messageText);

                // Bots never get the troops notice, but the grant below still receives isDailyWin
                // for every player.
                if (isDailyWin && !player.IsBot)
                {
                    BattlegroundsNetworkMessages.TroopsRecieved.SendToClient(player.Player,
                        BattlegroundsConstants.DailyWinTroops);
                }

                rewardsManager.GrantChestsAndTroopsToPlayer(player.Player, new List<ChestCountDto>
                {
                    new ChestCountDto(Rarity.Common, commonChestsCount),
                    new ChestCountDto(Rarity.Rare, rareChestsCount),
                    new ChestCountDto(Rarity.Epic, epicChestsCount)
                }, isDailyWin);

                BelroTo.QuestEvents?.OnPlayerWonGamemode(player.Player);

                sbPlayer.Stats.Wins++;
            }

            // Ascending order reversed puts the highest score first, so among equal scores the
            // later player in team order wins. The MVP comes from all team players, not only the
            // 300-unit filter, and is null for an empty team.
            Player battleMVP = team.Players.OrderBy(a => a.Score).Reverse().FirstOrDefault()
                ?.Player;

            BelroTo.QuestEvents?.OnPlayerMVPGamemode(battleMVP);

            // Sends the winning team's id. Unlike OnTeamLost, this path always ends the battle.
            SequentialBattleState.BattleFinishedMessage
                .SendToInitializedClientsExcludeServer(team.Id);
            My.Gamemode.BattlegroundsServerController.OnBattleEnd();
        }

        /// <summary>
        /// In raid mode a draw counts as a defender win: team 1 wins and team 2 loses, and the
        /// battle ends once, with team 1 as the winner.
        /// </summary>
        public void OnTeamsDraw(List<SequentialBattleTeam> teams)
        {
            if (SequentialControllers.SequentialBattle.IsRaidMode)
            {
                OnTeamWin(BelroTo.SequentialBattle.GetTeam(1)); //Defender
                _skipBattleEndOnLoss = true;
                // The finally block clears the flag even if the loss handling throws, so later
                // OnTeamLost calls still end the battle.
                try
                {
                    OnTeamLost(BelroTo.SequentialBattle.GetTeam(2)); //Attacker
                }
                finally
                {
                    _skipBattleEndOnLoss = false;
                }
                return;
            }

            BelroTo.SequentialBattle.State.BattleStatus = SequentialBattleStatus.Finished;

            foreach (var team in teams)
            {
                // Draws use a 1-unit join threshold instead of 300 and change neither wins nor
                // losses.
                var players = team.Players.Where(p => Engine.Time - p.TimeJoined >= 1);
                
                foreach (var player in players)
                {
                    var sbPlayer = (SequentialBattlePlayerData) player;

                    sbPlayer.EarnXpAndCp(150, XpRewards.BattlePlayed,
                        1, CpRewards.BattlePlayed);

                    // Chests
                    const int commonChestsCount = 2;

                    var rewardsManager = BelroTo.Game.RewardsManager;
                    rewardsManager.GenerateRarity(Rarity.Common, 0);
                    var messageText = " for participating in a battle!";

                    const int epicChestsCount = 0;
                    const int rareChestsCount = 0;

                    BattlegroundsNetworkMessages.ChestsReceivedNotification.SendToClient(player.Player,
                        commonChestsCount, rareChestsCount, epicChestsCount, 0, messageText);
                    rewardsManager.GrantChestsAndTroopsToPlayer(player.Player, new List<ChestCountDto>
                    {
                        new ChestCountDto(Rarity.Common, commonChestsCount),
                    }, false);
                }
            }
            SequentialBattleState.BattleFinishedMessage
                .SendToInitializedClientsExcludeServer(0);
            My.Gamemode.BattlegroundsServerController.OnBattleEnd();
        }
        
        private void Update(float time)
        {
            // Respawns run before the status check, so in each Update they see the status as it
            // was before that check.
            RespawnManager.Update(time);
            StatusChecker.Update(time);
            AiManager.Update(time);
        }

        // ReSharper disable once UnusedMember.Global
        public void TroopsSelectedByPlayer(Player player, int pointId)
        {
            var data = player.Get<SequentialBattlePlayerData>();
            Game.Message("Troops selected b p " + pointId);
            // Only dead players may choose. Any earlier choice is withdrawn first so the player
            // leaves the previous spawnpoint's queue.
            if (!data.IsAlive())
            {
                data.SelectedSpawnpoint?.RemovePlayer(data);

                // The id is matched first against controller spawnpoints and then against capture
                // points.
                var spawnPoint =
                    SequentialControllers.Spawnpoints.Spawnpoints.FirstOrDefault(p => p.Id == pointId);

                if (spawnPoint != null)
                {
                    if (spawnPoint.Team == data.Team)
                    {
                        data.SelectedSpawnpoint = spawnPoint;
                        data.SelectedSpawnpoint.AddPlayer(data);

                        // Can't spawn on enemy's base if capture point is not in reinforce status
                        if (spawnPoint.BindedCapturablePoint != null)
                        {
                            // The player is already queued when this rejects. The respawn loop
                            // cancels them later unless the bound point is reinforced by then.
                            if (!spawnPoint.BindedCapturablePoint.Reinforced)
                            {
                                player.SendTextMessage("You cannot spawn on the enemy's base!");
                                return;
                            }
                        }

                        // Replies with the time since the map UI opened, clamped to 0..999.
                        // Example: UI opened at 100 and the request at 104.5 sends 4.5.
                        SequentialBattleNetworkPlayerSync.RespawnResponse.SendToClient(player,
                            spawnPoint.Id,
                            Mathf.Clamp(
                                (float) (Sdk.Internals.World.Time - data.MapUIShownStartTime), 0,
                                999f));
                    }
                    else
                    {
                        player.SendTextMessage("You cannot spawn on the enemy's base!");
                    }
                }
                else
                {
                    var point = BelroTo.Game.CapturablePointsManager.SequentialBattlePoints.FirstOrDefault(p => p.Id == pointId);

                    if (point == null || point.Team != data.Team)
                    {
                        player.SendTextMessage("Your team must capture and reinforce this point before you can spawn here!");
                        return;
                    }

                    if (!point.Reinforced)
                    {
                        player.SendTextMessage("Your team must reinforce in this point before you can spawn here!");
                        return;
                    }

                    // A reinforced point owned by the team still needs a spawnpoint for the
                    // player's team; without one, the request is only logged.
                    var spawnpoint = point.Spawnpoints.FirstOrDefault(p => p.Team == data.Team);

                    if (spawnpoint == null)
                    {
                        Game.Message("Capture point is null or invalid: " + point.Name);
                        return;
                    }

                    data.SelectedSpawnpoint = spawnpoint;
                    data.SelectedSpawnpoint.AddPlayer(data);
                    // This reply uses the capture point's id, not the spawnpoint's id.
                    SequentialBattleNetworkPlayerSync.RespawnResponse.SendToClient(player,
                        point.Id,
                        Mathf.Clamp((float) (Sdk.Internals.World.Time - data.MapUIShownStartTime), 0,
                            999f));
                }
            }
            else
            {
                Game.Message("TroopsSelectedByPlayer player is alive on server! " + data.Name);
            }
        }
    }
}
