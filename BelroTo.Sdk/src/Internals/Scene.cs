using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// The physical scene of the world: its terrain, its bounds and the physics queries against
	/// everything in it.
	/// </summary>
	public class Scene : Asset
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Terrain INTL_GetTerrain(IntPtr ptr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Terrain INTL_CreateTerrain(IntPtr ptr, ref Vector2Int tileCount, float tileSize, ref Vector2 offset);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_GetBoundingVolume(IntPtr ptr, out Vector3 min, out Vector3 max);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern bool INTL_Raycast(IntPtr ptr, ref Vector3 origin, ref Vector3 direction, RaycastFlags flags, ref PhysicsFilter filter, out RaycastHit hit);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern bool INTL_Overlap(IntPtr ptr, IntPtr shapePtr, ref Transform transform, OverlapFlags flags, ref PhysicsFilter filter, out OverlapHit hit);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern bool INTL_Sweep(IntPtr ptr, IntPtr shapePtr, ref Transform transform, ref Vector3 direction, SweepFlags flags, ref PhysicsFilter filter, out SweepHit hit);

		public Scene()
		{
		}

		internal Scene(IntPtr ptr)
			: base(ptr)
		{
		}

		internal override IntPtr Create()
		{
			throw new NotSupportedException();
		}

		public Terrain Terrain
		{
			get { return INTL_GetTerrain(Ptr); }
		}

		/// <summary>
		/// Replaces the terrain with tileCount tiles of tileSize metres, the first one at offset.
		/// </summary>
		public Terrain CreateTerrain(Vector2Int tileCount, float tileSize, Vector2 offset)
		{
			return INTL_CreateTerrain(Ptr, ref tileCount, tileSize, ref offset);
		}

		public BoundingVolume BoundingVolume
		{
			get
			{
				var volume = new BoundingVolume();
				INTL_GetBoundingVolume(Ptr, out volume.Min, out volume.Max);
				return volume;
			}
		}

		/// <summary>
		/// Casts a ray from origin along direction; its length is the length of direction.
		/// </summary>
		public bool Raycast(Vector3 origin, Vector3 direction, RaycastFlags flags, PhysicsFilter filter, ref RaycastHit hit)
		{
			return INTL_Raycast(Ptr, ref origin, ref direction, flags, ref filter, out hit);
		}

		public bool Raycast(Vector3 origin, Vector3 direction, RaycastFlags flags, PhysicsFilter filter)
		{
			RaycastHit hit = default(RaycastHit);
			return Raycast(origin, direction, flags, filter, ref hit);
		}

		public bool Overlap(Shape shape, Transform transform, OverlapFlags flags, PhysicsFilter filter, ref OverlapHit hit)
		{
			return INTL_Overlap(Ptr, shape.GetPtrOrThrow(), ref transform, flags, ref filter, out hit);
		}

		public bool Overlap(Shape shape, Transform transform, OverlapFlags flags, PhysicsFilter filter)
		{
			OverlapHit hit = default(OverlapHit);
			return Overlap(shape, transform, flags, filter, ref hit);
		}

		/// <summary>
		/// Moves the shape from transform along direction and reports the first thing it touches.
		/// </summary>
		public bool Sweep(Shape shape, Transform transform, Vector3 direction, SweepFlags flags, PhysicsFilter filter, out SweepHit hit)
		{
			return INTL_Sweep(Ptr, shape.GetPtrOrThrow(), ref transform, ref direction, flags, ref filter, out hit);
		}
	}
}
