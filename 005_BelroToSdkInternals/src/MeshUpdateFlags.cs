using System;
using BelroTo.Sdk.Internals.Native;
using BelroTo.Sdk.Internals.Tools;
using BelroTo.Sdk.Tools;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Each member is a distinct bit so several parts can be marked changed in one value.
	/// </summary>
	[Flags]
	public enum MeshUpdateFlags : uint
	{
		None = 0u,
		Vertices = 1u,
		Indices = 2u,
		VertexData = 4u,
		IndexData = 8u,
		Bounds = 16u
	}
}
