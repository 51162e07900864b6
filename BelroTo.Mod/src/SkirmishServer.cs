/*
 * Runs skirmish battles on the server. The constructor wires round, frame, connection, capture and
 * combat events to this class, the battlegrounds server controller and the player events manager.
 * Update starts the first round once enough time has passed and teams 1 and 2 both have players.
 * Capturing a point during a started round gives the round to the capturing team. When the round's
 * Ended event fires, OnRoundEnd clears the battlefield. CheckBattleStatus then either starts
 * another round or, once a team reaches MaxCommandWin or the session is near its end, grants
 * rewards and moves the round into its post-battle state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod;
using BelroTo.Mod.Battlegrounds.Logic.Battlegrounds;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using KeyCode = BelroTo.Sdk.Internals.KeyCode;
using static BelroTo.Mod.BelroTo;
using BelroTo.Common;

namespace BelroTo.Mod
{
	internal class SkirmishServer
	{
		/// <summary>
		/// CheckBattleStatus compares with ==, so a team counts as the winner only at exactly this
		/// many round wins.
		/// </summary>
		public const int MaxCommandWin = 5;
		public SkirmishRound Round { get; set; }
		/// <summary>
		/// Zero means not yet set; the first Update frame stores Engine.Time here.
		/// </summary>
		public double StartTime;
		public List<Prop> FlagProps;
		public bool ServerStopped;

		public SkirmishServer()
		{
			Round = new SkirmishRound();
			Round.Ended += OnRoundEnd;
			Round.Ended += BelroTo.Game.BattlegroundsServerController.OnRoundEnd;
			Round.Started += BelroTo.Game.BattlegroundsServerController.OnRoundStarted;

			BattleEvent.BattleFrameStarted(Update, true);

			// Connections run as a chain. The network event goes to the controller, whose
			// PlayerDataObtained goes to the events manager, whose PlayerInitialized reaches
			// PlayerEventsInitialized.
			BattleEvent.NetworkPlayerConnected(BelroTo.Game.BattlegroundsServerController.OnPlayerConnected, true);
			BelroTo.Game.BattlegroundsServerController.PlayerDataObtained += BelroTo.Game.PlayersEventsManager.OnPlayerConnected;
			BelroTo.Game.PlayersEventsManager.PlayerInitialized += PlayerEventsInitialized;

			BattleEvent.NetworkPlayerDisconnected(OnPlayerDisconnected, true);
			BattleEvent.NetworkPlayerDisconnected(BelroTo.Game.PlayersEventsManager.OnPlayerDisconnected, true);
			BelroTo.Game.PlayersEventsManager.PlayerDisconnected += BelroTo.Game.BattlegroundsServerController.OnPlayerDisconnected;
			
			BelroTo.Game.NewCapturablePointsManager.CapturablePointsEvents.PointCapturedServer += CapturablePointsEventsOnPointCapturedServer;
			// Breaking an enemy's shield gives 15 XP. Friendly shields, and attackers whose data
			// is not SkirmishPlayerData, give nothing.
			BelroTo.Game.LogicCombat.CombatEvents.AgentBrokeShield += (blocker, attacker) =>
			{
				if (attacker.PlayerData.Team != blocker.PlayerData.Team)
				{
					(attacker.PlayerData as SkirmishPlayerData)?.EarnXp(15, XpRewards.ShieldBreaker);
				}
			};
		}

		private void CapturablePointsEventsOnPointCapturedServer(int pointId, int teamId)
		{
			// Captures outside a started round, for example during waiting or post-battle, do not
			// count as a win.
			if (Round.Status != SkirmishRoundStatus.Started)
			{
				return;
			}
			Round.TeamWin(teamId);
		}
		
		private void Update(float time)
		{
			if (ServerStopped)
			{
				return;
			}

			if (StartTime == 0)
			{
				StartTime = Engine.Time;
			}

			// The first round starts only from Waiting, once Engine.Time exceeds 15 and teams 1
			// and 2 each have at least one player.
			if (Round.Status == SkirmishRoundStatus.Waiting && Engine.Time > 15 && BelroTo.Game.Teams[1].Players.Count > 0 && BelroTo.Game.Teams[2].Players.Count > 0)
			{
				Round.StartRound();
				BelroTo.Skirmish.SkirmishAIManager.SpawnAllWaitingBots();
			}
			
		}

		private void PlayerEventsInitialized(Player player)
		{
			BattlegroundsPlayerData data = player.Get<BattlegroundsPlayerData>();
			// The team is assigned before the initial state is sent, so the client gets scores for
			// the teams it was just placed between.
			BattlegroundsTeamBalancer.SelectTeamForPlayer(data, BelroTo.Game.ForceSquadAffinity());
			SkirmishNetworkPlayerInitialization.InitialState.SendToClient(player,
				BelroTo.Skirmish.GetTeam(1).WinCount,
				BelroTo.Skirmish.GetTeam(2).WinCount,
				Round.Status,
				(int)Round.RoundStarted,
				Round.SecsToEnd);
			// A flag that spawned before this player joined is announced again so the client knows
			// about it.
			if (BelroTo.Skirmish.Flag != null)
			{
				SkirmishNetworkBattleEvents.FlagSpawned.SendToClient(player, BelroTo.Skirmish.Flag.Id);
			}
			// Reward code in CheckBattleStatus counts from this value and skips players who joined
			// less than 300 Engine.Time units ago.
			data.TimeJoined = Engine.Time;
		}

		private void OnPlayerDisconnected(Player player)
		{
		}

	    private void OnRoundEnd()
	    {
	        foreach (var data in BelroTo.Skirmish.InstantPlayers)
	        {
	            data.SpawnedThisRound = false;
	        }

	        BelroTo.Game.CorpsesManager.RemoveAllCorpses();
	        RemoveAllAgents();
	        CheckBattleStatus();
	        RemoveFlag();
	    }

	    private void RemoveAllAgents()
	    {
	        foreach (Agent agent in World.Agents)
	        {
	            agent.Get<HumanAgentData>().Remove();
	        }
	    }

		private void RemoveFlag()
		{
			ActivatableCapturablePoint flag = BelroTo.Skirmish.Flag;
			if (flag != null)
			{
				flag.Remove();
				// Clearing the reference stops later joiners from being sent FlagSpawned for a
				// removed flag.
				BelroTo.Skirmish.Flag = null;
			}
		}

	    private void CheckBattleStatus()
	    {
	        var nearEnd = false;
	        // The session counts as near its end 3 minutes plus 300 seconds before SessionEndUTC,
	        // which is 8 minutes. With an end at T, nearEnd is true once UtcNow passes T minus 8
	        // minutes. An unset MinValue never counts as near.
	        if (BattlegroundsServerController.SessionEndUTC != System.DateTime.MinValue)
	        {
	            var utcNow = DateTime.UtcNow;
	            var timeLeft = BattlegroundsServerController.SessionEndUTC.AddMinutes(-3);
	            if (utcNow > timeLeft.AddSeconds(-300))
	            {
	                nearEnd = true;
	            }
	        }

	        List<SkirmishTeam> winningTeams = BelroTo.Skirmish.InstantTeams
	            .Where(team => team.WinCount == MaxCommandWin)
	            .ToList();
	        
			// Near the end with no team at MaxCommandWin, the team with the most wins becomes the
			// winner. A tie names both teams 1 and 2, so a 2–2 score, or all teams at 0, rewards
			// both. With a single team at 0, mostWinningTeam stays null and nobody wins.
			if (nearEnd && winningTeams.Count == 0)
			{
				SkirmishTeam mostWinningTeam = null;
				int wins = 0;
				winningTeams = new List<SkirmishTeam>();
				foreach (SkirmishTeam team in BelroTo.Skirmish.InstantTeams)
				{
					if (team.WinCount > wins)
					{
						mostWinningTeam = team;
						wins = team.WinCount;
					}
				}

				int multipleTeamsWithMostWins = BelroTo.Skirmish.InstantTeams
					.Where(team => team.WinCount == wins)
					.Count();
				if (multipleTeamsWithMostWins == 1)
				{
					if (mostWinningTeam != null)
					{
						winningTeams.Add(mostWinningTeam);
					}
				}
				else
				{
					winningTeams.Add(BelroTo.Skirmish.GetTeam(1));
					winningTeams.Add(BelroTo.Skirmish.GetTeam(2));
				}
			}

	        if (winningTeams.Count > 0)
	        {
	            foreach (var team in winningTeams)
	            {
	                foreach (SkirmishPlayerData player in team.Players.Where(p => Engine.Time - p.TimeJoined >= 300))
	                {
	                    var moreChests = false;
						// The first win of the day gives 200 XP and 3 CP and enables extra troops.
						// Other wins give 150 XP and 2 CP. Both count a win in Stats.
						if (BelroTo.Game.BattlegroundsServerController.DailyWinAvailable(player.Player))
	                    {
	                        player.EarnXpAndCp(200, XpRewards.DailyWin, 3, CpRewards.DailyWin);
	                        player.Stats.Wins++;
	                        moreChests = true;
	                    }
	                    else
	                    {
	                        player.EarnXpAndCp(150, XpRewards.BattleWon, 2, CpRewards.BattleWon);
	                        player.Stats.Wins++;
	                    }

	                    if (player.Deaths == 0)
	                    {
	                        QuestEvents?.SurviveSkirmishGame(player.Player);
	                    }
	                    
	                    RewardsManager rewardsManager = BelroTo.Game.RewardsManager;
	                    var notification = " for winning a battle!";
	                    var maxChests = rewardsManager.GenerateRarity(Rarity.Dark, 85);
	                    var goldenCount = 3;
	                    var blueCount = 1;
	                    var lightCount = 0;
	                    // Winners always get 3 golden chests. A Blue roll makes it 2 blue and 0
	                    // light; any other roll gives 1 blue and 1 light.
	                    if (maxChests == Rarity.Blue)
	                    {
	                        blueCount++;
	                    }
	                    else
	                    {
	                        lightCount++;
	                    }
	                    BattlegroundsNetworkMessages.ChestsReceivedNotification.SendToClient(player.Player, goldenCount, blueCount, lightCount, 0, notification);
	                    // Bots get no troops notification, but GrantChestsAndTroopsToPlayer still
	                    // receives moreChests for them.
	                    if (moreChests && !player.IsBot)
	                    {
	                        BattlegroundsNetworkMessages.TroopsRecieved.SendToClient(player.Player, BattlegroundsConstants.DailyWinTroops);
	                    }
	                    QuestEvents?.OnPlayerWonGamemode(player.Player);
	                    rewardsManager.GrantChestsAndTroopsToPlayer(player.Player, new List<ChestCountDto>()
	                    {
	                        new ChestCountDto(Rarity.Golden, goldenCount),
	                        new ChestCountDto(Rarity.Blue, blueCount),
	                        new ChestCountDto(Rarity.Light, lightCount)
	                    }, moreChests);
	                }
	            }
	        }
	        
	        // No winner and not near the end means the battle goes on. Teams are rebalanced unless
	        // predetermined, the next round starts, and the method returns before loser rewards
	        // and the post-battle state.
	        if (winningTeams.Count == 0 && !nearEnd)
	        {
				if (!BattlegroundsTeamBalancer.PredeterminedTeams)
				{
					BattlegroundsTeamBalancer.RebalanceTeams();
				}
				Round.StartRound();
	            BelroTo.Skirmish.SkirmishAIManager.SpawnAllWaitingBots();
	            return;
	        }

	        // Every team not in winningTeams loses. Each eligible player gets 50 XP, 1 CP, a loss
	        // in Stats and 2 golden chests.
	        foreach (var team in BelroTo.Skirmish.InstantTeams.Where(t => !winningTeams.Contains(t)))
	        {
	            foreach (SkirmishPlayerData lostPlayer in team.Players.Where(p => Engine.Time - p.TimeJoined >= 300))
	            {
	                lostPlayer.EarnXpAndCp(50, XpRewards.BattlePlayed, 1, CpRewards.BattlePlayed);
	                lostPlayer.Stats.Loses++;
	                RewardsManager rewardsManager = BelroTo.Game.RewardsManager;
	                rewardsManager.GenerateRarity(Rarity.Golden, 0);
	                var notification = " for participating in a battle!";
	                var otherPlayers = 2;
	                BattlegroundsNetworkMessages.ChestsReceivedNotification.SendToClient(lostPlayer.Player, otherPlayers, 0, 0, 0, notification);
	                QuestEvents?.OnPlayerPlayedGamemode(lostPlayer.Player);
	                rewardsManager.GrantChestsAndTroopsToPlayer(lostPlayer.Player, new List<ChestCountDto>()
	                {
	                    new ChestCountDto(Rarity.Golden, otherPlayers),
	                }, false);
	            }
	        }

	        // Reached only after the battle has been decided and all rewards are sent.
	        Round.SetPostBattleState();
	    }
		
	}
}
