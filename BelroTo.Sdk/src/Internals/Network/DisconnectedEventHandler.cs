
/*
 * Delegate for disconnects. It receives a NetworkError code and a reason string.
 */
namespace BelroTo.Sdk.Internals.Network
{	
	public delegate void DisconnectedEventHandler(NetworkError error, string reason);
}
