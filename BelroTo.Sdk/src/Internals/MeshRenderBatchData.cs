/*
 * One render batch. It holds IntPtr handles for a mesh and a material plus an array of
 * per-instance data, and every field is internal.
 */
using System;

namespace BelroTo.Sdk.Internals
{
	public struct MeshRenderBatchData
	{
		internal IntPtr MeshPtr;
		internal IntPtr MaterialPtr;
		internal MeshRenderInstanceData[] Instances;
	}
}
