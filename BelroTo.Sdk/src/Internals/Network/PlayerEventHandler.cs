
/*
 * Delegate for player events. It receives the Player concerned.
 */
namespace BelroTo.Sdk.Internals.Network
{	
	public delegate void PlayerEventHandler(Player player);
}
