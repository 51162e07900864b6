/*
 * Sync actions for respawning and switching teams. Respawn requests and team switch requests are
 * handled on the server, while respawn responses and cancellations are handled on the client and
 * forwarded to the battle client. The team switch handler checks the requesting player, then picks
 * or assigns a team. It kills the player's agent when the chosen team is inactive, and delays the
 * map UI for a player coming from an inactive team.
 */
using System;
using System.Linq;
using BelroTo.Mod.Battlegrounds;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.SequentialBattle.NetworkInteraction
{
	internal class SequentialBattleNetworkPlayerSync
	{
		public SequentialBattleNetworkPlayerSync()
		{
			RespawnRequest = new RespawnRequestNetworkAction();
			RespawnResponse = new RespawnResponseNetworkAction();
			RespawnCancel = new RespawnCancelNetworkAction();
			SwitchTeamRequest = new SwitchTeamRequestNetworkAction();
		}

		public static AbstractNetmsgAction RespawnRequest { get; private set; }
		public static AbstractNetmsgAction RespawnResponse { get; private set; }
		public static AbstractNetmsgAction SwitchTeamRequest { get; private set; }
		public static AbstractNetmsgAction RespawnCancel { get; private set; }

		private class SwitchTeamRequestNetworkAction : AbstractNetmsgAction
		{
			private IntNetworkElementBits _playerDataId;
			private IntNetworkElementBits _teamId;

			public override string Name
			{
				get { return "SwitchTeamRequest"; }
			}


			public SwitchTeamRequestNetworkAction()
			{
				this._playerDataId = new IntNetworkElementBits(this, 32);
				// The team id uses 8 bits, and the value 0 is treated as a request for automatic
				// team selection rather than as a team index.
				this._teamId = new IntNetworkElementBits(this, 8);
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if (connection != NetmsgConnection.Server)
				{
					throw new SystemException("Must be server");
				}
				var id = this._playerDataId.Value;
				var data = BelroTo.Game.Players.FirstOrDefault(l => l.Id == id);
				// The request is ignored when no player matches the id, or when a non-null
				// sender's own PlayerData is a different player, so one client cannot switch
				// another. A null sender skips the ownership check.
				if (data == null || (sender != null && sender.Get<PlayerData>() != data))
				{
					return;
				}


				// The previous team is captured before any reassignment, so the inactive-team
				// check below sees the old team rather than the new one.
				var prevTeam = data.Team;
				Team newTeam;
				if (this._teamId.Value == 0)
				{
					Sdk.Internals.Game.Message("Team switch requested for " + data.Name + ", possibly from RequestToJoin on client");
					// When teams are predetermined the balancer is skipped, and newTeam is simply
					// whatever team data.Team already holds.
					if (!BattlegroundsTeamBalancer.PredeterminedTeams)
					{
						BattlegroundsTeamBalancer.SelectTeamForPlayer(data as BattlegroundsPlayerData,
							BelroTo.Game.ForceSquadAffinity());
					}
					newTeam = data.Team;
				}
				else
				{
					newTeam = BelroTo.Game.Teams[this._teamId.Value];
					data.Team = newTeam;
				}

				// Choosing an inactive team kills the sender's agent with a fall death animation
				// and reports a zero-damage hit. The handler then returns before the map UI timing
				// is touched.
				if (!newTeam.Active)
				{
					sender?.Agent?.Get<HumanAgentData>().Die(HitAnimations.Instance.GetFallDeathAnimation(sender.Agent, 100), true);
					BelroTo.Game.AgentHit(sender?.Agent, sender?.Agent, 0, true);
					return;
				}

				// data must be a SequentialBattlePlayerData here, or the cast throws. The map UI
				// start is pushed 7 seconds past the current time; for example, World.Time 50
				// gives 57.
				if ((!prevTeam.Active))
				{
					((SequentialBattlePlayerData) data).MapUIShownStartTime = World.Time + 4d + 3d;
				}
			}
		}

		private class RespawnRequestNetworkAction : AbstractNetmsgAction
		{
			private readonly IntNetworkElementBits _spawnpointId;

			public override string Name
			{
				get { return "RespawnRequest"; }
			}


			public RespawnRequestNetworkAction()
			{
				_spawnpointId = new IntNetworkElementBits(this, 16);
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if (connection != NetmsgConnection.Server)
				{
					throw new SystemException("Must be server");
				}
				var spawnid = _spawnpointId.Value;
				// The sender is passed together with the spawn point id so that the server applies
				// the troop selection to that player.
				BelroTo.SequentialBattle.Server.TroopsSelectedByPlayer(sender, spawnid);
			}
		}

		private class RespawnResponseNetworkAction : AbstractNetmsgAction
		{
			private readonly IntNetworkElementBits _spawnpointId;
			private readonly FloatNetworkElement _timeSinceMapOpen;

			public override string Name
			{
				get { return "RespawnResponse"; }
			}


			public RespawnResponseNetworkAction()
			{
				_spawnpointId = new IntNetworkElementBits(this, 16);
				// The float element is built with the arguments 0, 1000 and 0.1, and its decoded
				// value reaches RespawnConfirmed as the time since the map was opened.
				_timeSinceMapOpen = new FloatNetworkElement(this, 0.0f, 1000f, 0.1f);
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if ((connection != NetmsgConnection.Client))
					throw new SystemException("Must be client");

				BelroTo.SequentialBattle.Client.RespawnConfirmed(_spawnpointId.Value, _timeSinceMapOpen.Value);
			}
		}

		private class RespawnCancelNetworkAction : AbstractNetmsgAction
		{
			public override string Name
			{
				get { return "RespawnCancel"; }
			}

			public RespawnCancelNetworkAction()
			{
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if ((connection != NetmsgConnection.Client))
					throw new SystemException("Must be client");

				BelroTo.SequentialBattle.Client.RespawnCancelled();
			}
		}
	}
}
