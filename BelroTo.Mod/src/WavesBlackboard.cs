/*
 * Drives the behaviour of bots in waves mode, which run either in the waves gamemode or as a waves
 * mini-game inside the duel gamemode. WavesBot finds the entrance prop when it is constructed,
 * records its spawn point when it gets an agent, and holds a WavesBlackboard with that state.
 * BotState_WavesRoot reads the blackboard on every update. A bot that reaches the entrance is
 * despawned, and the breach is reported unless the bot is harmless. A harmless bot walks back to
 * the entrance and is removed after MAX_HARMLESS_TIME seconds. Otherwise the bot picks a target
 * again every ten seconds, or whenever its current target is invalid, and either fights it or
 * walks to the entrance.
 */
using System;
using System.Linq;
using BelroTo.Common;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
	internal class WavesBlackboard
	{
		/// <summary>
		/// Props are matched by substring with Contains, and the first match in World.Props is
		/// taken as the entrance.
		/// </summary>
		public static readonly string WAVE_ENTRANCE_PROP_NAME = "waves_mode_exit";
		public static readonly float  MAX_HARMLESS_TIME       = 30.0f;

		public WavesClass Class { get; set; }
		public Prop WavesModeEntrance { get; set; }
		public Vector3 EntrancePosition { get; set; }
		public Vector3 SpawnPosition { get; set; }
		
		private bool _bHarmless;

		/// <summary>
		/// The time is stamped only when the value actually changes. Setting true twice keeps the
		/// first timestamp, so the 30-second limit counts from when the bot first became harmless.
		/// </summary>
		public bool bHarmless
		{
			get => _bHarmless;
			set
			{
				if (_bHarmless != value)
				{
					_bHarmless = value;
					_TimeHarmless = World.Time;
				}
			}
		}

		private double _TimeHarmless;

		public double TimeHarmless { get => _TimeHarmless; }

		/// <summary>
		/// This starts at 0, so the first periodic re-check happens as soon as World.Time passes
		/// 10.
		/// </summary>
		public double LastTargetChecking;
	}

	internal class WavesBot : Bot
	{
		public WavesBlackboard WavesDuelBlackboard { get; }
		
		/// <summary>
		/// BotState_WavesRoot is passed to the base as the root state. The entrance is looked up
		/// once, here, and its position is projected to the ground.
		/// </summary>
		public WavesBot( WeaponType type, Difficulty difficulty) : base(type, difficulty, typeof(BotState_WavesRoot))
		{
			Prop entrance = World.Props.FirstOrDefault(p =>
				Helper.Name(p).Contains(WavesBlackboard.WAVE_ENTRANCE_PROP_NAME));
			WavesDuelBlackboard = new WavesBlackboard
			{
				WavesModeEntrance = entrance,
				EntrancePosition = GeomHelper.ToGround(entrance.Position.Translation),
			};
		}
		
		public override void InitPlayerData(BattlegroundsPlayerData playerData, bool bCustomBot)
		{
			if (!bCustomBot)
			{
				// Non-custom bots get 80% of their stamina, rounded and clamped to the range 3 to
				// 34. For example, 20 becomes 16, 50 becomes 40 and then 34, and 3 becomes 2 and
				// then 3.
				playerData.CombatStats[CombatStats.MaxStamina] = (int)Mathf.Clamp((float)(int)Math.Round(playerData.CombatStats[CombatStats.MaxStamina] * 0.8f), 3, 34);
			}
			// Waves-gamemode path: the name gets the bot's class with underscores turned into
			// spaces. That means Class must be set on the blackboard before this call. Clients are
			// told about the bot before it is respawned.
			if (playerData is WavesPlayerData wavesData)
			{
				wavesData.Name = _botnames[Random.Next(_botnames.Length)] + " [" + WavesDuelBlackboard.Class.ToString().Replace("_", " ") + "]";
				WavesNetworkAiSync.BotAddedMessage.SendToInitializedClientsExcludeServer(wavesData.Id, wavesData.Name, wavesData.Team.Id, 0, 0,
					(int)WeaponType, (int)SelectedDifficulty);
				BelroTo.Waves.WavesServerController.RespawnPlayer(wavesData);
				return;
			}
			
			// Duel-gamemode path: the bot is marked as playing the Waves mini-game before being
			// announced and respawned.
			DuelPlayerData duelPlayerData = PlayerData as DuelPlayerData;
			duelPlayerData.CurrentMiniGame = DuelPlayerData.MiniGameType.Waves;
			DuelNetworkAiSync.BotAddedMessage.SendToInitializedClientsExcludeServer(duelPlayerData.Id, duelPlayerData.Name, duelPlayerData.Team.Id, 0, 0,
				(int)WeaponType, (int)duelPlayerData.CurrentMiniGame, (int)SelectedDifficulty);
			BelroTo.Duel.DuelServerController.RespawnPlayer(duelPlayerData, true);
		}

		public override void SetAgent(Agent agent)
		{
			base.SetAgent(agent);
			// The spawn point is recorded here and later bounds target selection.
			WavesDuelBlackboard.SpawnPosition = agent.Position.Translation;
		}

		public void MakeHarmless()
		{
			WavesDuelBlackboard.bHarmless = true;
		}
	}

	internal class BotState_WavesRoot : BotState
	{
		public override HSMTransition OnUpdate(HSM hsm, float deltaTime, HSMState activeChildState)
		{
			WavesBot botOwner = GetBot<WavesBot>(hsm);
			if (botOwner.Agent.IsAlive)
			{
				botOwner.CheckWeaponSwitch();

				WavesBlackboard blackboard = botOwner.WavesDuelBlackboard;

				// This is a squared distance, so the threshold of 4 below means within 2 units of
				// the entrance.
				float distFromEntranceSq = (botOwner.Position - blackboard.EntrancePosition).LengthSqr();

				// Despawn if close to the entrance
				if (distFromEntranceSq < 4.0f)
				{
					if (!botOwner.WavesDuelBlackboard.bHarmless)
					{
						BelroTo.Waves.WavesServerController.OnBotBreachedCastle(botOwner.WavesDuelBlackboard.Class);
					}
					RemoveBot(botOwner.Agent);
					return HSM.Transition_Stop();
				}
				
				// Head back to the entrance while harmless
				if (blackboard.bHarmless)
				{
					// After more than 30 seconds harmless, the bot is removed, while the move
					// order below is still returned for this update.
					if (blackboard.TimeHarmless + WavesBlackboard.MAX_HARMLESS_TIME < World.Time)
					{
						RemoveBot(botOwner.Agent);
					}

					botOwner.TargetLocation = blackboard.EntrancePosition;
					botOwner.SetMoveParams(Bot.ELookAtType.Ahead, false);
					return HSM.Transition_RunChild<BotState_MoveToTargetLocation>(activeChildState);
				}

				// The target is picked again when the current one becomes invalid or at least ten
				// seconds have passed since the last check.
				if (!IsTargetAgentValid(botOwner.TargetAgent, botOwner.Agent) || blackboard.LastTargetChecking + 10.0d < World.Time)
				{
					blackboard.LastTargetChecking = World.Time;
					var validTargets = World.Agents
						.Where(x => x.IsAlive && x.Get<HumanAgentData>().IsCharacterAgent() && x.Player != null )
						.Where(x => (x.Position.Translation - blackboard.EntrancePosition).LengthSqr() - 100.0f <
						            distFromEntranceSq) // Target is closer to the entrance than the bot
						.Where(x =>
							(x.Position.Translation - blackboard.EntrancePosition).LengthSqr() - 100.0f <
							(blackboard.SpawnPosition - blackboard.EntrancePosition)
							.LengthSqr()) // Target is closer to the entrance than the bot's spawn
						.Where(x => (x.GetPlayerData<WavesPlayerData>() != null && 
						             x.GetPlayerData<WavesPlayerData>().Team.Id == (int) WavesGamemode.TeamType.waves_players) ||
						            (x.GetPlayerData<DuelPlayerData>() != null &&
						             x.GetPlayerData<DuelPlayerData>().CurrentMiniGame ==
						             DuelPlayerData.MiniGameType.Waves));

					// The nearest remaining agent to the bot is chosen; if none remain, the target
					// becomes null and the bot heads to the entrance.
					botOwner.TargetAgent = validTargets
						.OrderBy(p => (p.Position.Translation - botOwner.Position).LengthSqr())
						.FirstOrDefault();
				}
				
				if (IsTargetAgentValid(botOwner.TargetAgent, botOwner.Agent))
					return HSM.Transition_RunChild<BotState_Combat>(activeChildState);

				botOwner.TargetLocation = blackboard.EntrancePosition;
				botOwner.SetMoveParams(Bot.ELookAtType.Ahead, false);
				return HSM.Transition_RunChild<BotState_MoveToTargetLocation>(activeChildState);
			}

			// A dead bot keeps its current state without choosing a new one.
			return HSM.Transition_Continue();
		}

		private void RemoveBot(Agent bot)
		{
			// Removal goes through whichever server controller matches the running gamemode.
			if (BelroTo.Game is DuelGamemode)
			{
				BelroTo.Duel.DuelServerController.TeleportAndKill(bot);
			}
			else
			{
				BelroTo.Waves.WavesServerController.TeleportAndKill(bot);
			}
		}
		
		private bool IsTargetAgentValid(Agent target, Agent bot)
		{
			// A target must also be reachable by a path from the bot. This check runs twice per
			// update when the bot picks a new target.
			return target != null && target.Valid && !target.IsDead &&
			       BelroTo.Game.AiManager.FindPathToTarget(bot.Position.Translation, target.Position.Translation, out _);
		}
	}
}
