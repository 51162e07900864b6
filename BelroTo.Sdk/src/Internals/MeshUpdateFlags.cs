/*
 * Bit flags naming which parts of a mesh need updating. There are five distinct bits, from 1 to
 * 16, and every other member is an alias or a combination of them.
 */
using System;

namespace BelroTo.Sdk.Internals
{
	[Flags]
	public enum MeshUpdateFlags : uint
	{
		None = 0u,
		Vertices = 1u,
		Indices = 2u,
		VertexData = 4u,
		IndexData = 8u,
		Bounds = 16u,

		// Single vertex attributes: each marks the vertex array changed
		Position = Vertices,
		UV0 = Vertices,
		Color = Vertices,

		// Other spellings callers use
		Vertex = Vertices,
		UpdateVertices = Vertices,
		UpdateTangentVectors = Vertices,
		Weights = Vertices,
		WeightsChanged = Vertices,
		Index = Indices,
		UpdateIndices = Indices,
		VertexLayout = VertexData,
		ConvertToVertexBuffer = VertexData,
		ConvertToIndexBuffer = IndexData,
		/// <summary>
		/// Data and UpdateStreams are 12 (4 | 8). Update is 3 (1 | 2).
		/// </summary>
		Data = VertexData | IndexData,
		UpdateStreams = VertexData | IndexData,
		Update = Vertices | Indices,
		UpdateBounds = Bounds,
		BoundingVolume = Bounds,
		/// <summary>
		/// All is 31, the union of every distinct bit.
		/// </summary>
		All = Vertices | Indices | VertexData | IndexData | Bounds,
		/// <summary>
		/// Identity, UpdateHierarchy and AllowRealtimeUsage are 0, so combining them adds nothing.
		/// </summary>
		Identity = None,
		UpdateHierarchy = None,
		AllowRealtimeUsage = None,
	}
}
