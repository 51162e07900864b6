/*
 * Defines the two server-to-client messages that mirror lobby bots on clients: one creates a
 * LobbyPlayerData entry, and the other binds that entry to a spawned agent. Constructing
 * LobbyNetworkAiSync creates both actions and publishes them through static properties, which the
 * server uses to send them. BotSpawned looks the player up by id, so it relies on BotAdded for the
 * same bot having arrived first.
 */
using System;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Common;

namespace BelroTo.Mod
{
	public class LobbyNetworkAiSync
	{
		#region Networking
		public static AbstractNetmsgAction BotAddedMessage { get; private set; }
		public static AbstractNetmsgAction BotSpawnedMessage { get; private set; }
		#endregion

		/// <summary>
		/// Each construction replaces the static instances, so senders use whichever actions were
		/// created last.
		/// </summary>
		public LobbyNetworkAiSync()
		{
			BotAddedMessage = new BotAddedNetworkAction();
			BotSpawnedMessage = new BotSpawnedNetworkAction();
		}

		#region Networking Methods
		private class BotAddedNetworkAction : AbstractNetmsgAction
		{
			public override string Name { get { return "LobbyBotAdded"; } }

			private readonly IntNetworkElementBits _deaths;
			private readonly IntNetworkElementBits _id;
			private readonly IntNetworkElementBits _kills;
			private readonly StringNetworkElement _name;
			private readonly IntNetworkElementBits _teamId;
			private readonly IntNetworkElementBits _weaponType;
			private readonly IntNetworkElementBits _gameType;
			private readonly IntNetworkElementBits _difficulty;

			private readonly EnumNetworkElement<LobbyHostility> _hostility;
			private readonly EnumNetworkElement<Profession> _profession;

			public BotAddedNetworkAction()
			{
				_id = new IntNetworkElementBits(this, 32);
				_name = new StringNetworkElement(this);
				// Two bits give four team ids, 0 to 3; the 14-bit fields each have 16384 distinct
				// values.
				_teamId = new IntNetworkElementBits(this, 2);
				_kills = new IntNetworkElementBits(this, 14, -1000);
				_deaths = new IntNetworkElementBits(this, 14);
				_weaponType = new IntNetworkElementBits(this, 14);
				_difficulty = new IntNetworkElementBits(this, 14);
				_hostility = new EnumNetworkElement<LobbyHostility>(this);
				_profession = new EnumNetworkElement<Profession>(this);
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				// Both handlers throw unless the message arrived over the server-to-client
				// connection.
				if (connection != NetmsgConnection.ServerToClient)
				{
					throw new SystemException("Must be client");
				}

				var data = new LobbyPlayerData();
				data.Id = _id.Value;
				data.Name = _name.Value;
				data.Kills = _kills.Value;
				data.Deaths = _deaths.Value;
				data.Team = My.Gamemode.GetTeamById(_teamId.Value);
				data.SetHostility(_hostility.Value);
				data.SetProfession(_profession.Value);

				BelroTo.Lobby.Players.Add(data);
			}
		}

		private class BotSpawnedNetworkAction : AbstractNetmsgAction
		{
			public override string Name { get { return "LobbyBotSpawned"; } }

			private readonly IntNetworkElementBits _botId;
			private readonly IntNetworkElementBits _agentId;

			public BotSpawnedNetworkAction()
			{
				_botId = new IntNetworkElementBits(this, 32);
				_agentId = new IntNetworkElementBits(this, 32);
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if (connection != NetmsgConnection.ServerToClient)
				{
					throw new SystemException("Must be client");
				}

				// First throws when no player has this id, which happens if BotAdded for this bot
				// was not processed earlier.
				var data = BelroTo.Lobby.Players.First(candidate => candidate.Id == _botId.Value) as LobbyPlayerData;
				var agent = World.GetAgentById(_agentId.Value);
				var human = agent != null ? agent.Get<HumanAgentData>() : null;
				// The link is set in both directions, from player data to agent and from agent to
				// player data; an agent without HumanAgentData is only reported with an in-game
				// message.
				if (human != null)
				{
					human.PlayerData = data;
					data.Agent = agent;
				}
				else
				{
					Game.Message("Bot HumanAgentData is null?");
				}
			}
		}
		#endregion
	}
}
