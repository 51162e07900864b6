/*
 * Holds one client-only network action that warns players the server will restart. Constructing
 * LobbyPartNetworkMessages publishes a fresh action through the static ServerResetting and
 * replaces any earlier one, so senders must run after construction.
 */
using BelroTo.Sdk.Internals.Network;
using System;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class LobbyPartNetworkMessages
    {
		/// <summary>
		/// The setter is public, so code outside this class can also replace the action.
		/// </summary>
		public static AbstractNetmsgAction ServerResetting { get; set; }

		public LobbyPartNetworkMessages()
		{
			ServerResetting = new LobbyPartResettingNetworkMessage();
		}

		private class LobbyPartResettingNetworkMessage : AbstractNetmsgAction
		{
			public override string Name
			{
				get => "LobbyPartResettingNetworkMessage";
			}

			/// <summary>
			/// Client-only; it just shows a fixed restart warning in dark orange.
			/// </summary>
			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if (connection != NetmsgConnection.Client)
				{
					throw new Exception("Client-only method");
				}

				GeneralClientMessages.AddMessage("[NETWORK] The server will be restarting shortly.", GuiColor.DarkOrange);
			}
		}
	}
}
