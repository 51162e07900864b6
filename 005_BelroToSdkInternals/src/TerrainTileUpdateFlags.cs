using System;
using BelroTo.Sdk.Internals.Native;
using BelroTo.Sdk.Internals.Tools;
using BelroTo.Sdk.Tools;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Graphics and physics updates are separate bits so either can be refreshed alone.
	/// </summary>
	[Flags]
	public enum TerrainTileUpdateFlags : uint
	{
		None = 0u,
		GraphicsHeights = 1u,
		GraphicsMaterials = 2u,
		PhysicsHeightsAndMaterials = 4u,
		PhysicsInteractions = 8u
	}
}
