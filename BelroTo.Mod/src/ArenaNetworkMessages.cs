/*
 * Defines the arena's network messages, each a private nested AbstractNetmsgAction subclass
 * exposed through a static property. The instance constructor is what assigns those properties, so
 * one ArenaNetworkMessages must be constructed before any of them can be sent or received. Each
 * handler first checks which side it runs on: most are client-only and throw elsewhere, while the
 * join and leave requests act on the server side. In the join flow, the server either adds the
 * sender to the arena or replies to that sender alone with the join-failed message. Message fields
 * are registered against the action in its constructor, and their values are read back in
 * OnMessageReceived.
 */
using System;
using System.Linq;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
	public class ArenaNetworkMessages : LobbyPartNetworkMessages
	{
		/// <summary>
		/// Shared colour for every arena chat line added by the handlers below.
		/// </summary>
		public static GuiColor ARENA_COLOR = GuiColor.LightBlue;

		/// <summary>
		/// Constructing a second instance replaces every static action with a fresh object.
		/// </summary>
		public ArenaNetworkMessages()
		{
			ArenaInitFinished = new ArenaInitFinishedNetworkAction();
			ArenaRespawn = new ArenaRespawnNetworkAction();
			PlayerJoinedArena = new PlayerJoinedArenaNetworkAction();
			PlayerRequestJoinArena = new PlayerRequestJoinArenaNetworkMessage();
			PlayerLeftArena = new PlayerLeftArenaNetworkAction();
			ArenaRequestJoinFailed = new PlayerJoinRequestFailed();
			ArenaPopulation = new SetArenaPopulation();
		}
		
		public static AbstractNetmsgAction ArenaInitFinished { get; private set; }

		private class ArenaInitFinishedNetworkAction : AbstractNetmsgAction
		{
			public override string Name => "ArenaInitFinished";
			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if (connection != NetmsgConnection.Client)
					throw new Exception("Client-only method");
				
				BelroTo.Arena.ArenaClientController.InitMessageReceived();
			}
		}
		
		public static AbstractNetmsgAction ArenaRespawn { get; private set; }

		private class ArenaRespawnNetworkAction : AbstractNetmsgAction
		{
			public override string Name => "ArenaRespawn";

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if (connection != NetmsgConnection.Server)
					throw new Exception("server-only method");

				// Only a dead player may respawn, and a living one's request throws. The cast
				// below throws InvalidCastException if the sender's PlayerData is not an
				// ArenaPlayerData.
				if (sender.Get<PlayerData>().IsAlive())
					throw new Exception("Trying to respawn alive character ");

				BelroTo.Arena.ArenaServerController.RespawnPlayer((ArenaPlayerData)sender.Get<PlayerData>());
			}
		}
		
		public static AbstractNetmsgAction PlayerJoinedArena { get; private set; }

		private class PlayerJoinedArenaNetworkAction : AbstractNetmsgAction
		{
			private IntNetworkElementBits _playerId;

			public PlayerJoinedArenaNetworkAction()
			{
				// The id is sized with 12, the same width used for the player id in
				// PlayerLeftArena and for the population count.
				_playerId = new IntNetworkElementBits(this, 12);
			}
			
			public override string Name => "PlayerJoinedArena";

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if (connection != NetmsgConnection.Client)
					throw new Exception("Client-only method");

				// Every client receives the message, but only the joining player's client prints
				// the welcome; the others do nothing.
				if (_playerId.Value == Network.MyPlayer.Id)
				{
					GeneralClientMessages.AddMessage("Welcome to The Arena.", ARENA_COLOR);
				}
			}
		}
		
		public static AbstractNetmsgAction PlayerRequestJoinArena { get; private set; }

		private class PlayerRequestJoinArenaNetworkMessage : AbstractNetmsgAction
		{
			public override string Name => "PlayerRequestJoinArena";

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				// Unlike the client-only handlers, a copy received on a client is silently ignored
				// rather than throwing.
				if(connection != NetmsgConnection.Client)
				{
					// A player who is already in the arena is not added again.
					if (BelroTo.Arena.ArenaServerController.PlayersInMode.Contains(sender))
						return;

					if (BelroTo.Arena.ArenaServerController.SpaceForNewPlayer())
					{
						// A living agent is killed through TeleportAndKill before the player is
						// added, so the player does not enter the arena with its current body.
						if (sender.Agent != null && sender.Agent.IsAlive)
						{
							BelroTo.Arena.ArenaServerController.TeleportAndKill(sender.Agent);
						}
					
						BelroTo.Arena.ArenaServerController.AddPlayer(sender);
					}
					else
					{
						// The refusal goes only to the requester, whose client prints the
						// arena-full notice.
						ArenaRequestJoinFailed.SendToClient(sender);
					}
				}
			}
		}
		
		public static AbstractNetmsgAction PlayerLeftArena { get; private set; }

		private class PlayerLeftArenaNetworkAction : AbstractNetmsgAction
		{
			private IntNetworkElementBits _playerId;
			private BoolNetworkElement _kicked;

			public PlayerLeftArenaNetworkAction()
			{
				_playerId = new IntNetworkElementBits(this, 12);
				_kicked = new BoolNetworkElement(this);
			}
			
			public override string Name => "PlayerLeftArena";

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				// On the server, the sender removes itself, and the message's kicked flag is
				// passed on. On a client, the note is printed only when the id is this client's
				// own and the kick flag is set.
				if (connection != NetmsgConnection.Client)
				{
					BelroTo.Arena.ArenaServerController.RemovePlayer(sender, _kicked.Value);
				}
				else
				{
					if (_playerId.Value == Network.MyPlayer.Id && _kicked.Value)
					{
						GeneralClientMessages.AddMessage("You were kicked from The Arena for being AFK.",
							ARENA_COLOR);
					}
				}
			}
		}
		
		public static AbstractNetmsgAction ArenaRequestJoinFailed { get; private set; }
		
		private class PlayerJoinRequestFailed : AbstractNetmsgAction
		{
			public override string Name => "JoinRequestFailedArena";

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if (connection != NetmsgConnection.Client)
					throw new Exception("Client-only method");
				
				GeneralClientMessages.AddMessage("The Arena is currently full.", ARENA_COLOR);
			}
		}
		
		public static AbstractNetmsgAction  ArenaPopulation { get; private set; }

		private class SetArenaPopulation : AbstractNetmsgAction
		{
			private IntNetworkElementBits _population;

			public SetArenaPopulation()
			{
				_population = new IntNetworkElementBits(this, 12);
			}

			public override string Name => "SetArenaPopulation";

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if (connection != NetmsgConnection.Client)
					throw new Exception("Client-only method");

				// This only stores the count on the client controller; nothing else reacts here.
				BelroTo.Arena.ArenaClientController.CurrentArenaPopulation = _population.Value;
			}
		}
	}
}
