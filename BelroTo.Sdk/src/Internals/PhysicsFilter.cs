using System;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Type chooses how Flags, Mask and Group are compared during filtering.
	/// </summary>
	public struct PhysicsFilter
	{
		/// <summary>
		/// The zeroed filter (type Any).
		/// </summary>
		public static readonly PhysicsFilter Default = new PhysicsFilter();

		public uint Flags;
		public uint Mask;
		public uint Group;
		public PhysicsFilterType Type;
	}
}
