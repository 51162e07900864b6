/*
 * Defines physics query options as bit flags, with Walkable at bit 0.
 */
using BelroTo.Sdk.Internals;
using System;

namespace BelroTo.Mod
{
    [Flags]
    internal enum PhysicsQueryFlags : uint
    {
        None = 0U,
		Walkable = ( 1U << 0 ),
        All = 0xFFFFFFFF
    }
}
