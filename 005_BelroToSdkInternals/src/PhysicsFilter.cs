using System;
using BelroTo.Sdk.Internals.Native;
using BelroTo.Sdk.Internals.Tools;
using BelroTo.Sdk.Tools;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Type chooses how Flags, Mask and Group are compared during filtering.
	/// </summary>
	public struct PhysicsFilter
	{
		public uint Flags;
		public uint Mask;
		public uint Group;
		public PhysicsFilterType Type;
	}
}
