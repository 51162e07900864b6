
namespace BelroTo.Sdk.Internals.Network
{	
	/// <summary>
	/// None (0) means no error; the numeric values must stay fixed for stored or exchanged codes.
	/// </summary>
	public enum NetworkError : uint
	{
		None = 0u,
		StartupFailed = 1u,
		AlreadyStarted = 2u,
		PortAlreadyInUse = 3u,
		AlreadyConnected = 4u,
		ConnectionFailed = 5u,
		ConnectionLost = 6u,
		SynchronizationError = 7u,
		ConnectionBlocked = 8u,
		SteamInitFailed = 9u,
		SteamAuthFailed = 10u,
		Kicked = 11u,
		ClientMismatch = 12u,
		AssetMismatch = 13u,
		FilesMismatch = 14u,

		// Members callers use; the ones set to an existing member are other spellings of it
		VersionMismatchClient = 15u,
		VersionMismatchServer = 16u,
		VersionMismatchNightlyClient = 17u,
		EpicBanned = 18u,
		OK = None,
	}
}
