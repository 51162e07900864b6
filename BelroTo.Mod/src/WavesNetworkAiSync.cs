/*
 * Syncs waves bots to clients in two client-only steps. BotAdded builds a WavesPlayerData from the
 * id, name, team, kills and deaths it carries and appends it to BelroTo.Waves.Players. BotSpawned
 * later finds that record by bot id and links it to the spawned agent. BotAdded must therefore
 * arrive first, because the lookup uses First, which throws InvalidOperationException when no
 * player matches. The constructor assigns both static actions.
 */
using System;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
	public class WavesNetworkAiSync
	{
		public static AbstractNetmsgAction BotAddedMessage { get; private set; }
		public static AbstractNetmsgAction BotSpawnedMessage { get; private set; }
		
		public WavesNetworkAiSync()
		{
			BotAddedMessage = new BotAddedNetworkAction();
			BotSpawnedMessage = new BotSpawnedNetworkAction();
		}
		
		private class BotAddedNetworkAction : AbstractNetmsgAction
		{
			private readonly IntNetworkElementBits _deaths;
			private readonly IntNetworkElementBits _id;
			private readonly IntNetworkElementBits _kills;
			private readonly StringNetworkElement _name;
			private readonly IntNetworkElementBits _teamId;
			private readonly IntNetworkElementBits _weaponType;
			private readonly IntNetworkElementBits _difficulty;
			public BotAddedNetworkAction()
			{
				// Elements are created in the order id, name, team, kills, deaths, weapon type,
				// difficulty, which is the argument order WavesBot uses when sending. The team id
				// is sized with 2.
				_id = new IntNetworkElementBits(this, 32);
				_name = new StringNetworkElement(this);
				_teamId = new IntNetworkElementBits(this, 2);
				_kills = new IntNetworkElementBits(this, 14, -1000);
				_deaths = new IntNetworkElementBits(this, 14);
				_weaponType = new IntNetworkElementBits(this, 14);
				_difficulty = new IntNetworkElementBits(this, 14);
			}

			public override string Name => "WavesBotAdded";

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if (connection != NetmsgConnection.Client)
					throw new SystemException("Must be client");
				
				WavesPlayerData playerData = new WavesPlayerData();

				playerData.Id = _id.Value;
				playerData.Name = _name.Value;
				playerData.Kills = _kills.Value;
				playerData.Deaths = _deaths.Value;
				playerData.Team = My.Gamemode.GetTeamById(_teamId.Value);
				BelroTo.Waves.Players.Add(playerData);
			}
		}
		
		private class BotSpawnedNetworkAction : AbstractNetmsgAction
		{
			private readonly IntNetworkElementBits _agentId;
			private readonly IntNetworkElementBits _botId;

			public BotSpawnedNetworkAction()
			{
				_botId = new IntNetworkElementBits(this, 32);
				_agentId = new IntNetworkElementBits(this, 32);
			}

			public override string Name => "WavesBotSpawned";

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if (connection != NetmsgConnection.Client)
					throw new SystemException("Must be client");

				// First throws if no player has this id, and as yields null if the match is not a
				// WavesPlayerData.
				var npc = BelroTo.Waves.Players.First(data => data.Id == _botId.Value) as WavesPlayerData;
				var agent = World.GetAgentById(_agentId.Value);
				// A missing agent or missing HumanAgentData leaves the bot unlinked and only logs
				// a message.
				var humanAgentData = agent != null ? AgentExtension.Get<HumanAgentData>(agent) : null;
				if (humanAgentData != null)
				{
					humanAgentData.PlayerData = npc;
					npc.Agent = agent;
				}
				else
				{
					Game.Message("Bot HumanAgentData is null?");
				}
			}
		}
	}
}
