/*
 * Trace switches. TraceAll is 3, covering both low bits, and Detailed sits alone at bit 16.
 */
using System;

namespace BelroTo.Sdk.Internals
{
	[Flags]
	public enum ScriptingObjectDebugTraceFlags : uint
	{
		None = 0u,
		TraceAddRef = 1u,
		TraceRelease = 2u,
		TraceAll = 3u,
		Detailed = 65536u // (1 << 16)
	}
}
