/*
 * Wraps a native model handle whose contents are addressed by a level-of-detail index and, within
 * that level, a part index. Every getter and setter passes those indices, together with Ptr, to an
 * engine call. Mesh and material arguments go through GetPtrOrThrow, so a null one throws before
 * the engine is reached. The bounding volume moves as two Vector3 values through out and ref
 * parameters.
 */
using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Model asset: levels of detail, each a list of parts (mesh, material, tint). Changes are
	/// applied by EndUpdate.
	/// </summary>
	public class Model : Asset
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern IntPtr INTL_Create(object o);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_EndUpdate(IntPtr ptr, ModelUpdateFlags flags);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern int INTL_GetLodCount(IntPtr ptr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern int INTL_AddLod(IntPtr ptr, ref Vector2 distances);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_RemoveLod(IntPtr ptr, int lod);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Vector2 INTL_GetLodDistances(IntPtr ptr, int lod);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern int INTL_GetPartCount(IntPtr ptr, int lod);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern int INTL_AddPart(IntPtr ptr, int lod, IntPtr meshPtr, IntPtr materialPtr, uint tint);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_RemovePart(IntPtr ptr, int lod, int part);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Mesh INTL_GetMesh(IntPtr ptr, int lod, int part);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetMesh(IntPtr ptr, int lod, int part, IntPtr meshPtr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Material INTL_GetMaterial(IntPtr ptr, int lod, int part);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetMaterial(IntPtr ptr, int lod, int part, IntPtr materialPtr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern uint INTL_GetTint(IntPtr ptr, int lod, int part);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetTint(IntPtr ptr, int lod, int part, uint tint);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_GetBoundingVolume(IntPtr ptr, out Vector3 min, out Vector3 max);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetBoundingVolume(IntPtr ptr, ref Vector3 min, ref Vector3 max);

		public Model()
		{
		}

		internal Model(IntPtr ptr)
			: base(ptr)
		{
		}

		/// <summary>
		/// Hands this wrapper to the engine, which returns the native handle.
		/// </summary>
		internal override IntPtr Create()
		{
			return INTL_Create(this);
		}

		/// <summary>
		/// Flags default to None and are passed to the engine unchanged.
		/// </summary>
		public void EndUpdate(ModelUpdateFlags flags = ModelUpdateFlags.None)
		{
			INTL_EndUpdate(Ptr, flags);
		}

		public Model GetCopy()
		{
			// The copy comes from Assets.GetCopy, not from an engine call of this class.
			return Assets.GetCopy(this);
		}

		public int LodCount
		{
			get { return INTL_GetLodCount(Ptr); }
		}

		/// <summary>
		/// Adds a level of detail shown between the given view distances (X near, Y far) and
		/// returns its index.
		/// </summary>
		public int AddLod(Vector2 distances)
		{
			// distances is the method's own copy, so passing it by ref lets the engine read it
			// without touching the caller's variable.
			return INTL_AddLod(Ptr, ref distances);
		}

		public void RemoveLod(int lod)
		{
			INTL_RemoveLod(Ptr, lod);
		}

		public Vector2 GetLodDistances(int lod)
		{
			return INTL_GetLodDistances(Ptr, lod);
		}

		public int GetPartCount(int lod = 0)
		{
			// Called without an argument, this counts the parts of level 0.
			return INTL_GetPartCount(Ptr, lod);
		}

		/// <summary>
		/// Returns the index of the new part within the level of detail.
		/// </summary>
		public int AddPart(int lod, Mesh mesh, Material material, uint tint = 0xFFFFFFFF)
		{
			// Both mesh and material must be non-null and have a native handle. Otherwise
			// GetPtrOrThrow raises ArgumentNullException or InvalidOperationException before
			// INTL_AddPart runs, so no part is added.
			return INTL_AddPart(Ptr, lod, mesh.GetPtrOrThrow(), material.GetPtrOrThrow(), tint);
		}

		public void RemovePart(int lod, int part)
		{
			INTL_RemovePart(Ptr, lod, part);
		}

		public Mesh GetMesh(int lod, int part = 0)
		{
			return INTL_GetMesh(Ptr, lod, part);
		}

		public void SetMesh(int lod, int part, Mesh mesh)
		{
			INTL_SetMesh(Ptr, lod, part, mesh.GetPtrOrThrow());
		}

		public Material GetMaterial(int lod, int part)
		{
			return INTL_GetMaterial(Ptr, lod, part);
		}

		public void SetMaterial(int lod, int part, Material material)
		{
			// A null material throws here, so a part's material cannot be cleared the way
			// Material.SetTexture clears a slot.
			INTL_SetMaterial(Ptr, lod, part, material.GetPtrOrThrow());
		}

		public uint GetTint(int lod, int part)
		{
			return INTL_GetTint(Ptr, lod, part);
		}

		public void SetTint(int lod, int part, uint tint)
		{
			INTL_SetTint(Ptr, lod, part, tint);
		}

		public BoundingVolume BoundingVolume
		{
			get
			{
				// A local variable is needed because out arguments must be variables; the fields
				// of a property's result could not be passed this way.
				var volume = new BoundingVolume();
				INTL_GetBoundingVolume(Ptr, out volume.Min, out volume.Max);
				return volume;
			}
			// value is the setter's own copy of the struct, so the ref arguments expose only that
			// copy to the engine.
			set { INTL_SetBoundingVolume(Ptr, ref value.Min, ref value.Max); }
		}
	}
}
