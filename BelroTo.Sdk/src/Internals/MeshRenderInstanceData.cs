/*
 * Per-instance draw data: a transform, an animator IntPtr, a uint tint and a Vector4 of extra
 * data.
 */
using System;

namespace BelroTo.Sdk.Internals
{
	public struct MeshRenderInstanceData
	{
		internal Transform Transform;
		internal IntPtr Animator;
		internal uint Tint;
		internal Vector4 Data;
	}
}
