
/*
 * Parameterless delegate for events that carry no data.
 */
namespace BelroTo.Sdk.Internals
{
	public delegate void VoidEventHandler();
}
