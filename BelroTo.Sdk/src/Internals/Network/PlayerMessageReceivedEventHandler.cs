
/*
 * Delegate for received messages. It receives the player, the sending player, a channel number and
 * the message.
 */
namespace BelroTo.Sdk.Internals.Network
{	
	public delegate void PlayerMessageReceivedEventHandler(Player player, Player sender, int channel, 
		Message message);
}
