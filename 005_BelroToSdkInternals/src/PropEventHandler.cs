using BelroTo.Sdk.Internals.Native;
using BelroTo.Sdk.Internals.Tools;
using BelroTo.Sdk.Tools;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Receives the prop that raised the event.
	/// </summary>
	public delegate void PropEventHandler(Prop prop);
}
