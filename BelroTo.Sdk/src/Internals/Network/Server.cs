/*
 * Gives managed handlers the server's player connect, sync and disconnect events and a switch for
 * blocking new connections. The internal On methods raise each event, so only code in this
 * assembly can fire them. BlockNewConnections keeps no managed state and reads or writes the
 * host's flag directly.
 */
namespace BelroTo.Sdk.Internals.Network
{
	public static class Server
	{
		#region Internal Calls
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern bool INTL_GetBlockNewConnections();

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_SetBlockNewConnections(bool value);
		#endregion

		// Event handlers

		public static event PlayerEventHandler PlayerConnected;

		public static event PlayerEventHandler PlayerSynced;

		public static event PlayerEventHandler PlayerDisconnected;

		// Methods

		internal static void OnPlayerConnected(Player player)
		{
			// The null test skips the invocation when no handler is subscribed, avoiding a
			// NullReferenceException.
			if (PlayerConnected != null)
			{
				PlayerConnected(player);
			}
		}

		internal static void OnPlayerSynced(Player player)
		{
			if (PlayerSynced != null)
			{
				PlayerSynced(player);
			}
		}

		internal static void OnPlayerDisconnected(Player player)
		{
			if (PlayerDisconnected != null)
			{
				PlayerDisconnected(player);
			}
		}

		// Properies
		
		public static bool BlockNewConnections
		{
			get { return INTL_GetBlockNewConnections(); }
			set { INTL_SetBlockNewConnections(value); }
		}
	}
}
