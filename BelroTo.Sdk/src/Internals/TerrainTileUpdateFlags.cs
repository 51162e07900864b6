/*
 * Bit flags naming which parts of a terrain tile need updating. There are four distinct bits, with
 * graphics heights, graphics materials, physics data and physics interactions kept separate.
 */
using System;

namespace BelroTo.Sdk.Internals
{
	[Flags]
	public enum TerrainTileUpdateFlags : uint
	{
		None = 0u,
		GraphicsHeights = 1u,
		GraphicsMaterials = 2u,
		PhysicsHeightsAndMaterials = 4u,
		PhysicsInteractions = 8u,

		// Other spellings callers use
		Graphics = GraphicsHeights | GraphicsMaterials,
		Physics = PhysicsHeightsAndMaterials,
		PhysicsGeometry = PhysicsHeightsAndMaterials,
		/// <summary>
		/// Heights is 5 (1 | 4), so it marks both the graphics heights and the physics data.
		/// Materials is likewise 6 (2 | 4).
		/// </summary>
		Heights = GraphicsHeights | PhysicsHeightsAndMaterials,
		Height = Heights,
		Heightmap = Heights,
		Materials = GraphicsMaterials | PhysicsHeightsAndMaterials,
		Normals = GraphicsHeights,
		Normalmap = GraphicsHeights,
		RecalculateNormals = GraphicsHeights,
		RecalculateBounds = GraphicsHeights,
		PatchEdges = GraphicsHeights,
		LightMap = GraphicsMaterials,
		/// <summary>
		/// Updated is 15, all four bits.
		/// </summary>
		Updated = GraphicsHeights | GraphicsMaterials | PhysicsHeightsAndMaterials | PhysicsInteractions,
	}
}
