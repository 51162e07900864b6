namespace BelroTo.Sdk.Internals.Network
{
	/// <summary>
	/// Static hooks for this machine's connection to a server; the engine calls the On* methods.
	/// </summary>
	public static class Client
	{
		public static event VoidEventHandler Connected;

		public static event DisconnectedEventHandler Disconnected;

		public static event VoidEventHandler Synced;

		internal static void OnConnected()
		{
			if (Connected != null)
			{
				Connected();
			}
		}

		internal static void OnDisconnected(NetworkError error, string reason)
		{
			if (Disconnected != null)
			{
				Disconnected(error, reason);
			}
		}

		internal static void OnSynced()
		{
			if (Synced != null)
			{
				Synced();
			}
		}
	}
}
