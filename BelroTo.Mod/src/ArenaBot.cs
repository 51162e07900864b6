/*
 * Arena bot that starts in BotState_ArenaRoot and carries its own blackboard. InitPlayerData
 * weakens non-custom bots, then announces the bot to clients. When its data is ArenaPlayerData it
 * respawns through the arena controller; otherwise it is first put in the Arena mini-game and
 * respawns through the duel controller.
 */
using BelroTo.Common;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Mod
{
    class ArenaBot : Bot
    {
        public ArenaBlackboard ArenaDuelBlackboard { get; }

		public ArenaBot(WeaponType type, Difficulty difficulty) : base(type, difficulty, typeof(BotState_ArenaRoot)) { ArenaDuelBlackboard = new ArenaBlackboard(); }
        public override void InitPlayerData(BattlegroundsPlayerData playerData, bool bCustomBot)
        {
			// Non-custom bots keep 80% of their damage modifier, rounded and clamped to 3..34: 20
			// becomes 16, while 50 gives 40 and is capped at 34.
			if (!bCustomBot)
            playerData.CombatStats[CombatStats.cmbDamageModifier] = Mathf.Clamp((int)Math.Round(playerData.CombatStats[CombatStats.cmbDamageModifier] * 0.8f), 3, 34);

			if (playerData is ArenaPlayerData)
			{
				//Lobby mode
				ArenaPlayerData data = playerData as ArenaPlayerData;

				ArenaNetworkAiSync.BotAddedMessage.SendToInitializedClientsExcludeServer(
					data.Id,
					data.Name,
					data.Team.Id,
					0,
					0,
					(int)this.WeaponType,
					(int)this.SelectedDifficulty
				);

				BelroTo.Arena.ArenaServerController.RespawnPlayer(data);
			}
			else
			{
				//Duel mode
				DuelPlayerData data = this.PlayerData as DuelPlayerData;

				data.CurrentMiniGame = DuelPlayerData.MiniGameType.Arena;

				DuelNetworkAiSync.BotAddedMessage.SendToInitializedClientsExcludeServer(
					data.Id,
					data.Name,
					data.Team.Id,
					0,
					0,
					(int)this.WeaponType,
					(int)data.CurrentMiniGame,
					(int)SelectedDifficulty
				);

				BelroTo.Duel.DuelServerController.RespawnPlayer(data, true);
			}
        }
    }
}
