/*
 * Defines a bot whose duel behaviour is kept on a DuelistBlackboard. The constructor rolls its
 * timings and a starting status, and every status change goes through SetBotStatus so that
 * bot-versus-bot duels happen less often. InitPlayerData announces the bot to clients and respawns
 * it through either the lobby or the duel server controller, depending on the player data type.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
	class DuelistBot : Bot
	{
		public enum Status
		{
			Wandering = 0
			, LookingForDuel = 1
			, DuelWithBots = 2
		}

		public DuelistBlackboard DuelistBlackboard { get; }

		public DuelistBot(WeaponType type, Difficulty difficulty)
					: base(type, difficulty, typeof(BotState_DuelistRoot))
		{
			// initialize the randomized parameters
			DuelistBlackboard = new DuelistBlackboard {
				  WanderingTime = Random.NextFloat(60, 120)
				, PlayerDuelingTime = Random.NextFloat(5, 10)
				, BotDuelingTime = Random.NextFloat(5, 15)
			};

			// Random.Next excludes its upper bound, so this yields 0 or 1: a new bot starts
			// Wandering or LookingForDuel, never DuelWithBots.
			SetBotStatus((Status)Random.Next((int)Status.Wandering, (int)Status.LookingForDuel + 1));
		}

		public override void InitPlayerData(BattlegroundsPlayerData playerData, bool bCustomBot)
		{
			var _lobbyPlayerData = playerData as LobbyPlayerData;
			if (_lobbyPlayerData != null)
			{
				LobbyNetworkAiSync.BotAddedMessage.SendToInitializedClientsExcludeServer(_lobbyPlayerData.Id, _lobbyPlayerData.Name, _lobbyPlayerData.Team.Id, 0, 0, (int)WeaponType, (int)SelectedDifficulty,
					_lobbyPlayerData.Hostility, _lobbyPlayerData.Profession);
				BelroTo.Lobby.LobbyServerController.RespawnPlayer(_lobbyPlayerData, false);
			}
			else
			{
				var duelData = PlayerData as DuelPlayerData;
				duelData.CurrentMiniGame = DuelPlayerData.MiniGameType.Duel;
				DuelNetworkAiSync.BotAddedMessage.SendToInitializedClientsExcludeServer(duelData.Id, duelData.Name, duelData.Team.Id, 0, 0, (int)WeaponType, (int)duelData.CurrentMiniGame, (int)SelectedDifficulty);
				BelroTo.Duel.DuelServerController.RespawnPlayer(duelData, true);
			}

		}

		public void SetBotStatus(Status status)
		{
			// A DuelWithBots request survives only when the roll is at most 0.75; a roll of 0.9,
			// for example, turns it into Wandering.
			if (status == Status.DuelWithBots
				&& Random.NextFloat() > DuelistBlackboard.BOT_DUEL_PROBABILITY)
			{
				status = Status.Wandering; // to diversify the bots
			}
			DuelistBlackboard.Status = status;
		}

		public bool DuelAccepted
		{ 
			get { return DuelistBlackboard.DuelAccepted; }
			set { DuelistBlackboard.DuelAccepted = value; }
		}
		public void SetSpawnPoint(Transform spawnpoint)
		{
			WanderBlackboard.WanderCenterLocation = spawnpoint.Translation;
		}

		public void SetDuelOfferAgent(Agent agent)
		{
			TargetAgent = agent;
			DuelistBlackboard.TimeDuelOffer = Engine.Time;
		}

		public void SetTargetAgent(Agent target)
		{
			// A null target is ignored, leaving the target, status and timings unchanged.
			if (target == null)
			{
				return;
			}

			TargetAgent = target;
			// Picking a new target restarts the cycle: status returns to Wandering and all three
			// timings are rolled again within the constructor's ranges.
			SetBotStatus(Status.Wandering);
			DuelistBlackboard.WanderingTime = Random.NextFloat(60, 120);
			DuelistBlackboard.PlayerDuelingTime = Random.NextFloat(5, 10);
			DuelistBlackboard.BotDuelingTime = Random.NextFloat(5, 15);
		}
	}
}
