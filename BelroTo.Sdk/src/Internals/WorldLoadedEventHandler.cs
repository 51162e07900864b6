
/*
 * Parameterless delegate for world-loaded events.
 */
namespace BelroTo.Sdk.Internals
{
	public delegate void WorldLoadedEventHandler();
}
