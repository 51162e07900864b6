/*
 * Wraps a native material handle. Its texture slots are read and written by index through engine
 * calls, and each call is given this object's Ptr.
 */
using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Material asset: a shader setup with its texture slots.
	/// </summary>
	public class Material : Asset
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern IntPtr INTL_Create(object o);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern int INTL_GetTextureCount(IntPtr ptr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Texture INTL_GetTexture(IntPtr ptr, int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetTexture(IntPtr ptr, int index, IntPtr texturePtr);

		public Material()
		{
		}

		internal Material(IntPtr ptr)
			: base(ptr)
		{
		}

		/// <summary>
		/// Passes this wrapper to the engine, which returns the new native handle.
		/// </summary>
		internal override IntPtr Create()
		{
			return INTL_Create(this);
		}

		public int TextureCount
		{
			get { return INTL_GetTextureCount(Ptr); }
		}

		public Texture GetTexture(int index)
		{
			return INTL_GetTexture(Ptr, index);
		}

		/// <summary>
		/// A null texture clears the slot.
		/// </summary>
		public void SetTexture(int index, Texture texture)
		{
			// GetPtrOrNull turns a null texture into IntPtr.Zero instead of throwing, unlike the
			// GetPtrOrThrow checks on meshes and materials in Model.
			INTL_SetTexture(Ptr, index, texture.GetPtrOrNull());
		}
	}
}
