using BelroTo.Sdk.Internals.Native;
using BelroTo.Sdk.Internals.Tools;
using BelroTo.Sdk.Tools;

namespace BelroTo.Sdk.Internals.Network
{	
	/// <summary>
	/// Receives the player the event concerns.
	/// </summary>
	public delegate void PlayerEventHandler(Player player);
}
