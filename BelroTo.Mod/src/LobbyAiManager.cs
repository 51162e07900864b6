/*
 * Keeps the lobby's server-side bots alive on every update: a pool of duelist bots for each weapon
 * type, and one friendly bot per named smith spawn prop. Duel bots are created in one batch only
 * when the list is empty. Dead duel bots are removed and replaced with the same weapon type and
 * difficulty. Friendly bots are keyed by their spawn prop, so each prop holds one entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Common;

namespace BelroTo.Mod
{
	class LobbyAiManager : AbstractAiManager
	{
#region Constants
		public const int BOTS_PER_TYPE = 3;
		public const float SPAWN_POINT_RATIO = 0.05f; // bots added for every 100 duel spawnpoints
#endregion

		public WeaponType[] SupportedTypes_Duel = new WeaponType[]
			{
				WeaponType.Bow
				, WeaponType.Polearm
				, WeaponType.OneHand
				, WeaponType.OneHandShield
				, WeaponType.TwoHand
			};
		public readonly List<DuelistBot> DuelBots = new List<DuelistBot>();
		public Dictionary<Prop, FriendlyBot> FriendlyBots = new Dictionary<Prop, FriendlyBot>();

		Prop weaponsmith_spawn;
		Prop armorsmith_spawn;
		Prop bowyer_spawn;
		public void SpawnFriendlyBot(WeaponType type, Bot.Difficulty difficulty, Profession profession, Prop spawn_point)
		{
			var bot = new FriendlyBot(type, difficulty);
			bot.FriendlyBotBlackboard.Profession = profession;
			bot.CreatePlayerData<LobbyPlayerData>(My.Gamemode.Teams[1], null, null, FriendlyBotData.FriendlyBotItems(profession));
			if (FriendlyBotData.FriendlyBotAnimations.ContainsKey(profession))
			{
				bot.LoopAnimation = true;
				bot.TargetAnimation = FriendlyBotData.FriendlyBotAnimations[profession];
			}

			My.Gamemode.PlayerSpawnQueue.Spawn(bot.PlayerData, spawn_point.Position, null);
			FriendlyBots.Add(spawn_point, bot);
		}

		public void SpawnDuelBot(WeaponType type, Bot.Difficulty difficulty)
		{
			// Difficulty becomes an index into the per-difficulty spawn point lists; when that
			// list is empty no bot is created, so the pool may end up smaller than requested.
			int index = (int)difficulty - (int)Bot.Difficulty.Easy;
			var spawn_points = BelroTo.Lobby.LobbyServerController._duelBotSpawnPoints[index];
			if (spawn_points.Count > 0)
			{
				var bot = new DuelistBot(type, difficulty);
				bot.CreatePlayerData<LobbyPlayerData>(My.Gamemode.Teams[1], null, null, null);
				DuelBots.Add(bot);
			}
		}
		private void UpdateFriendlyBots(float time)
		{
			// The spawn prop is looked up by name on each update until it is found; the friendly
			// bot is spawned on a later update, and again whenever its entry is missing or null.
			if (weaponsmith_spawn == null)
			{
				weaponsmith_spawn = World.Props.FirstOrDefault(p => Helper.Name(p) == "weaponsmith_spawn");
			}
			else
			{
				if (!FriendlyBots.ContainsKey(weaponsmith_spawn) || FriendlyBots[weaponsmith_spawn] == null)
				{
					SpawnFriendlyBot(WeaponType.Unarmed, Bot.Difficulty.Hard, Profession.Weaponsmith, weaponsmith_spawn);
				}
			}

			if (armorsmith_spawn == null)
			{
				armorsmith_spawn = World.Props.FirstOrDefault(p => Helper.Name(p) == "armorsmith_spawn");
			}
			else
			{
				if (!FriendlyBots.ContainsKey(armorsmith_spawn) || FriendlyBots[armorsmith_spawn] == null)
				{
					SpawnFriendlyBot(WeaponType.Unarmed, Bot.Difficulty.Hard, Profession.Armorsmith, armorsmith_spawn);
				}
			}

			if (bowyer_spawn == null)
			{
				bowyer_spawn = World.Props.FirstOrDefault(p => Helper.Name(p) == "bowyer_spawn");
			}
			else
			{
				if (!FriendlyBots.ContainsKey(bowyer_spawn) || FriendlyBots[bowyer_spawn] == null)
				{
					SpawnFriendlyBot(WeaponType.Unarmed, Bot.Difficulty.Hard, Profession.Bowyer, bowyer_spawn);
				}
			}
		}
		private void UpdateDuelBots(float time)
		{
			// add bots for new spawn points
			int newBots = (int)(BelroTo.Lobby.LobbyServerController.SpawnPointCount * SPAWN_POINT_RATIO);
			int totalBots = BOTS_PER_TYPE + newBots;
			if (DuelBots.Count == 0)
			{
				for (int i = 0; i < SupportedTypes_Duel.Length; ++i)
				{
					var type = SupportedTypes_Duel[i];
					for (int j = 0; j < totalBots; ++j)
					{
						// Next(3, 6) yields 3, 4 or 5, which is cast straight to Difficulty.
						SpawnDuelBot(type, (Bot.Difficulty)Bot.Random.Next(3, 6));
					}
				}
			}

			// respawn bots
			int botIdx = 0;
			// Removing a bot shifts the next one into botIdx, so the index only advances when
			// nothing was removed; a replacement is appended and is visited by this same loop, and
			// a bot without an Agent is never treated as dead.
			while (botIdx < DuelBots.Count)
			{
				var bot = DuelBots[botIdx];
				if (bot.Agent != null && bot.Agent.IsDead)
				{
					var type = bot.WeaponType;
					var difficulty = bot.SelectedDifficulty;
					DuelBots.RemoveAt(botIdx);
					SpawnDuelBot(type, difficulty);
				}
				else
				{
					++botIdx;
				}
			}
		}

		protected override void Update(float time)
		{
			base.Update(time);
			UpdateDuelBots(time);
			UpdateFriendlyBots(time);
		}

		Random _random = new Random();
	}
}
