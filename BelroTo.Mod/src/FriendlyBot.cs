/*
 * Adds a bot that starts in BotState_FriendlyBotRoot. When its player data is lobby data, the bot
 * becomes a Passive NPC with the blackboard's profession, gets a name built from that profession,
 * and is announced to initialized clients.
 */
using BelroTo.Common;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
	internal class FriendlyBotBlackboard
	{
		public Profession Profession;
	}

	internal class FriendlyBot : Bot
	{
		public FriendlyBotBlackboard FriendlyBotBlackboard { get; }

		public FriendlyBot(WeaponType type, Difficulty difficulty) : base(type, difficulty, typeof(BotState_FriendlyBotRoot))
		{
			FriendlyBotBlackboard = new FriendlyBotBlackboard();
		}

		public override void InitPlayerData(BattlegroundsPlayerData playerData, bool bCustomBot)
		{
			// Other player data types get no hostility, profession, name or network message.
			if (playerData is LobbyPlayerData lobbyData)
			{
				lobbyData.SetHostility(LobbyHostility.Passive);
				// The blackboard's Profession is read here, so it must be set before
				// InitPlayerData runs.
				lobbyData.SetProfession(FriendlyBotBlackboard.Profession);
				// Underscores in the enum name become spaces, so a profession Foo_Bar would show
				// as "<name> [Foo Bar]".
				lobbyData.Name = $"{FriendlyBotData.FriendlyBotNames[FriendlyBotBlackboard.Profession]} [{FriendlyBotBlackboard.Profession.ToString().Replace("_", " ")}]";
			
				LobbyNetworkAiSync.BotAddedMessage.SendToInitializedClientsExcludeServer(
					lobbyData.Id,
					lobbyData.Name,
					lobbyData.Team.Id,
					0,
					0,
					(int)WeaponType,
					(int)SelectedDifficulty,
					lobbyData.Hostility,
					lobbyData.Profession);
			}
		}
	}
}
