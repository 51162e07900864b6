/*
 * Per-character record for font drawing. It holds an Index plus Out-prefixed fields for position,
 * width and the lower-left and upper-right corners. Each Vector2 field is marshalled as an
 * embedded struct.
 */
using System;
using System.Runtime.InteropServices;

namespace BelroTo.Sdk.Internals
{
	public struct FontCharacterDrawInfo
	{
		public int Index;
		[MarshalAs(UnmanagedType.Struct)] public Vector2 OutPosition;
		public float OutWidth;
		[MarshalAs(UnmanagedType.Struct)] public Vector2 OutLowerLeft;
		[MarshalAs(UnmanagedType.Struct)] public Vector2 OutUpperRight;
	}
}
