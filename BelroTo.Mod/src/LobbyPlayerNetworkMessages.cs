/*
 * Defines one client-bound network action that carries a player id and a hostility value. When it
 * arrives, the client looks up that player among the lobby players and applies the hostility to
 * its lobby data. Constructing the outer class assigns the action to the static SyncHostility,
 * which stays null until then and is replaced by each new instance.
 */
using System;
using System.Linq;
using BelroTo.Common;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Player = BelroTo.Sdk.Internals.Network.Player;

namespace BelroTo.Mod
{
	public class LobbyPlayerNetworkMessages
	{
		public static AbstractNetmsgAction SyncHostility { get; set; }

		public LobbyPlayerNetworkMessages()
		{
			SyncHostility = new SetLobbyPlayerDataHostility();
		}
		
		private class SetLobbyPlayerDataHostility : AbstractNetmsgAction
		{
			private readonly IntNetworkElementBits _playerId;
			private readonly EnumNetworkElement<LobbyHostility> _hostility;

			public SetLobbyPlayerDataHostility()
			{
				// Player ids are sent in 16 bits.
				_playerId = new IntNetworkElementBits(this, 16);
				_hostility = new EnumNetworkElement<LobbyHostility>(this);
			}
			
			public override string Name { get { return "SetLobbyPlayerDataHostility"; } }
			
			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if (connection != NetmsgConnection.ToClient)
				{
					// Receiving this on anything but a client connection throws, so a server never
					// applies it.
					throw new Exception("Client-only method");
				}
				
				// The null check ignores the message when no player has the id or when the data is
				// not LobbyPlayerData.
				var playerData = BelroTo.Lobby.Players.FirstOrDefault(data => data.Id == _playerId.Value) as LobbyPlayerData;
				if (playerData == null)
					return;
				
				playerData.SetHostility(_hostility.Value);
			}
		}
	}
}
