
/*
 * Network role stored as int: 0 for none, 1 for client and 2 for server.
 */
namespace BelroTo.Sdk.Internals.Network
{	
	public enum NetworkMode : int
	{
		None = 0,
		Client = 1,
		Server = 2,
	}
}
