using System;
using BelroTo.Sdk.Internals.Native;
using BelroTo.Sdk.Internals.Tools;
using BelroTo.Sdk.Tools;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Bits combine; None (0) requests no update, and each member occupies its own power-of-two
	/// bit.
	/// </summary>
	[Flags]
	public enum EntityUpdateFlags : uint
	{
		None = 0u,
		Models = 1u,
		Bodies = 2u,
		Decals = 4u,
		Lights = 8u,
		PhysicsInteractions = 16u
	}
}
