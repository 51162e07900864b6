
/*
 * Delegate for prop events. It receives the Prop concerned.
 */
namespace BelroTo.Sdk.Internals
{
	public delegate void PropEventHandler(Prop prop);
}
