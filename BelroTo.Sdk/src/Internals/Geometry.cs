using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Geometry object that represents various shapes, used by shapes
	/// </summary>
	public class Geometry : ScriptingObject
	{
		internal Geometry()
		{
		}

		internal Geometry( IntPtr ptr )
			: base( ptr )
		{
		}

		internal override IntPtr Create()
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Box geometry
	/// </summary>
	public class BoxGeometry : Geometry
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern IntPtr INTL_Create( object obj, ref Vector3 halfExtents, ref Vector3 origin );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Vector3 INTL_GetOrigin( IntPtr ptr );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Vector3 INTL_GetHalfExtents( IntPtr ptr );

		/// <summary>
		/// Creates a new instance of <see cref="BoxGeometry"/>
		/// </summary>
		/// <param name="halfExtents">Half extents on respective axes.</param>
		/// <param name="origin">Box position offset from its body origin</param>
		public BoxGeometry( Vector3 halfExtents, Vector3 origin ) : base(IntPtr.Zero)
		{
			// The check is written as a negation, so any result of the comparison other than true
			// is rejected.
			if( !( halfExtents > (Vector3)0.0f ) )
				throw new ArgumentException( "Half extents must be positive", nameof(HalfExtents) );

			// The native object is created only after validation passes, which means a rejected
			// call never allocates one.
			SetPtr( INTL_Create( this, ref halfExtents, ref origin ) );
		}

		internal BoxGeometry( IntPtr ptr )
			: base( ptr )
		{
		}

		/// <summary>
		/// Box position offset from its body origin
		/// </summary>
		public Vector3 Origin
		{
			get { return INTL_GetOrigin( Ptr ); }
		}

		/// <summary>
		/// Half extents on respective axes
		/// </summary>
		public Vector3 HalfExtents
		{
			get { return INTL_GetHalfExtents( Ptr ); }
		}
	}

	/// <summary>
	/// Capsule geometry
	/// </summary>
	public class CapsuleGeometry : Geometry
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern IntPtr INTL_Create( object obj, float radius, ref Vector3 pointA, ref Vector3 pointB );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Vector3 INTL_GetPointA( IntPtr ptr );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Vector3 INTL_GetPointB( IntPtr ptr );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern float INTL_GetRadius( IntPtr ptr );

		/// <summary>
		/// Creates a new instance of <see cref="CapsuleGeometry"/>
		/// </summary>
		/// <param name="radius">Capsule radius</param>
		/// <param name="pointA">Capsule first end position local to its body origin</param>
		/// <param name="pointB">Capsule second end position local to its body origin</param>
		public CapsuleGeometry( float radius, Vector3 pointA, Vector3 pointB ) : base(IntPtr.Zero)
		{
			// A radius of zero throws here. So does a negative radius.
			if( radius <= 0.0f )
				throw new ArgumentException( "Radius must be positive", nameof(radius) );

			SetPtr( INTL_Create( this, radius, ref pointA, ref pointB ) );
		}

		internal CapsuleGeometry( IntPtr ptr )
			: base( ptr )
		{
		}

		/// <summary>
		/// Capsule first end position local to its body origin
		/// </summary>
		public Vector3 PointA
		{
			get { return INTL_GetPointA( Ptr ); }
		}

		/// <summary>
		/// Capsule second end position local to its body origin
		/// </summary>
		public Vector3 PointB
		{
			get { return INTL_GetPointB( Ptr ); }
		}

		/// <summary>
		/// Capsule radius
		/// </summary>
		public float Radius
		{
			get { return INTL_GetRadius( Ptr ); }
		}
	}

	/// <summary>
	/// Sphere geometry
	/// </summary>
	public class SphereGeometry : Geometry
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern IntPtr INTL_Create( object obj, float radius, ref Vector3 origin );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Vector3 INTL_GetOrigin( IntPtr ptr );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern float INTL_GetRadius( IntPtr ptr );

		/// <summary>
		/// Creates a new instance of <see cref="SphereGeometry"/>
		/// </summary>
		/// <param name="radius">Sphere radius</param>
		/// <param name="origin">Sphere position offset from its body origin</param>
		public SphereGeometry( float radius, Vector3 origin ) : base(IntPtr.Zero)
		{
			// A radius of zero throws here. So does a negative radius.
			if( radius <= 0.0f )
				throw new ArgumentException( "Radius must be positive", nameof(radius) );

			SetPtr( INTL_Create( this, radius, ref origin ) );
		}

		internal SphereGeometry( IntPtr ptr )
			: base( ptr )
		{
		}

		/// <summary>
		/// Sphere position offset from its body origin
		/// </summary>
		public Vector3 Origin
		{
			get { return INTL_GetOrigin( Ptr ); }
		}

		/// <summary>
		/// Sphere radius
		/// </summary>
		public float Radius
		{
			get { return INTL_GetRadius( Ptr ); }
		}
	}

	/// <summary>
	/// Convex mesh geometry
	/// </summary>
	public class ConvexMeshGeometry : Geometry
	{
		#region Native access

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Int32 INTL_GetVertexCount( IntPtr ptr );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Int32 INTL_GetFaceCount( IntPtr ptr );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_GetVertices( IntPtr ptr, Int32 offset, Int32 count, [Out] ConvexMeshGeometryVertex[] dstArray, Int32 dstOffset );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_GetFaces( IntPtr ptr, Int32 offset, Int32 count, [Out] ConvexMeshGeometryFace[] dstArray, Int32 dstOffset );

		#endregion

		internal ConvexMeshGeometry()
		{
		}

		internal ConvexMeshGeometry( IntPtr ptr )
			: base( ptr )
		{
		}

		internal override IntPtr Create()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Gets mesh vertex count
		/// </summary>
		public int VertexCount
		{
			get { return INTL_GetVertexCount( Ptr ); }
		}

		/// <summary>
		/// Gets mesh face count
		/// </summary>
		public int FaceCount
		{
			get { return INTL_GetFaceCount( Ptr ); }
		}

		/// <summary>
		/// Gets vertices between offset and offset + count
		/// </summary>
		/// <param name="offset">Offset (in vertices) to start retrieval at</param>
		/// <param name="count">Count of vertices to retrieve</param>
		/// <param name="dstArray">Array to retrieve vertices into</param>
		/// <param name="dstOffset">Offset in a destination array to begin retrieving at</param>
		public void GetVertices( int offset, int count, ConvexMeshGeometryVertex[] dstArray, int dstOffset )
		{
			if( dstArray == null )
				throw new ArgumentNullException( nameof(dstArray) );
			// The destination checks run first, so a bad array is reported before VertexCount
			// crosses into native code. A dstOffset equal to the length is rejected even when
			// count is zero.
			if( dstOffset >= dstArray.Length )
				throw new ArgumentOutOfRangeException( nameof(dstOffset) );
			// The end index is exclusive. For a 10-element array, dstOffset 7 with count 3 is
			// accepted and writes slots 7 to 9, while count 4 throws.
			if( dstOffset + count > dstArray.Length )
				throw new ArgumentOutOfRangeException( nameof(count) );

			// VertexCount is read once so both range checks compare against the same value.
			int vertexCount = VertexCount;
			// An offset equal to the vertex count is rejected. This means a mesh with zero
			// vertices throws for any offset, even when count is zero.
			if( offset >= vertexCount )
				throw new ArgumentOutOfRangeException( nameof(offset) );
			if( offset + count > vertexCount )
				throw new ArgumentOutOfRangeException( nameof(count) );

			// The native call receives the same four values that were checked above, and it fills
			// dstArray in place.
			INTL_GetVertices( Ptr, offset, count, dstArray, dstOffset );
		}

		/// <summary>
		/// Gets faces between offset and offset + count
		/// </summary>
		/// <param name="offset">Offset (in faces) to start retrieval at</param>
		/// <param name="count">Count of faces to retrieve</param>
		/// <param name="dstArray">Array to retrieve faces into</param>
		/// <param name="dstOffset">Offset in a destination array to begin retrieving at</param>
		public void GetFaces( int offset, int count, ConvexMeshGeometryFace[] dstArray, int dstOffset )
		{
			if( dstArray == null )
				throw new ArgumentNullException( nameof(dstArray) );
			// These checks follow the same rules as GetVertices: the destination is validated
			// first, and the end index is exclusive.
			if( dstOffset >= dstArray.Length )
				throw new ArgumentOutOfRangeException( nameof(dstOffset) );
			if( dstOffset + count > dstArray.Length )
				throw new ArgumentOutOfRangeException( nameof(count) );

			// FaceCount is read once so both range checks compare against the same value.
			int faceCount = FaceCount;
			// An offset equal to the face count is rejected, so a mesh with no faces throws for
			// any offset.
			if( offset >= faceCount )
				throw new ArgumentOutOfRangeException( nameof(offset) );
			if( offset + count > faceCount )
				throw new ArgumentOutOfRangeException( nameof(count) );

			INTL_GetFaces( Ptr, offset, count, dstArray, dstOffset );
		}
	}

	/// <summary>
	/// Triangle mesh geometry.
	/// </summary>
	public class TriangleMeshGeometry : Geometry
	{
		#region Native access

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Int32 INTL_GetVertexCount( IntPtr ptr );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Int32 INTL_GetFaceCount( IntPtr ptr );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_GetVertices( IntPtr ptr, Int32 offset, Int32 count, [Out] TriangleMeshGeometryVertex[] dstArray, Int32 dstOffset );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_GetFaces( IntPtr ptr, Int32 offset, Int32 count, [Out] TriangleMeshGeometryFace[] dstArray, Int32 dstOffset );

		#endregion

		internal TriangleMeshGeometry()
		{
		}

		internal TriangleMeshGeometry( IntPtr ptr )
			: base( ptr )
		{
		}

		/// <summary>
		/// Gets mesh vertex count
		/// </summary>
		public int VertexCount
		{
			get { return INTL_GetVertexCount( Ptr ); }
		}

		/// <summary>
		/// Gets mesh face count
		/// </summary>
		public int FaceCount
		{
			get { return INTL_GetFaceCount( Ptr ); }
		}

		/// <summary>
		/// Gets vertices between offset and offset + count
		/// </summary>
		/// <param name="offset">Offset (in vertices) to start retrieval at</param>
		/// <param name="count">Count of vertices to retrieve</param>
		/// <param name="dstArray">Array to retrieve vertices into</param>
		/// <param name="dstOffset">Offset in a destination array to begin retrieving at</param>
		public void GetVertices( int offset, int count, TriangleMeshGeometryVertex[] dstArray, int dstOffset )
		{
			if( dstArray == null )
				throw new ArgumentNullException( nameof(dstArray) );
			// These checks follow the same rules as the convex mesh version: the destination is
			// validated first, and the end index is exclusive.
			if( dstOffset >= dstArray.Length )
				throw new ArgumentOutOfRangeException( nameof(dstOffset) );
			if( dstOffset + count > dstArray.Length )
				throw new ArgumentOutOfRangeException( nameof(count) );

			int vertexCount = VertexCount;
			// An offset equal to the vertex count is rejected, so an empty mesh throws for any
			// offset.
			if( offset >= vertexCount )
				throw new ArgumentOutOfRangeException( nameof(offset) );
			if( offset + count > vertexCount )
				throw new ArgumentOutOfRangeException( nameof(count) );

			INTL_GetVertices( Ptr, offset, count, dstArray, dstOffset );
		}

		/// <summary>
		/// Gets faces between offset and offset + count
		/// </summary>
		/// <param name="offset">Offset (in faces) to start retrieval at</param>
		/// <param name="count">Count of faces to retrieve</param>
		/// <param name="dstArray">Array to retrieve faces into</param>
		/// <param name="dstOffset">Offset in a destination array to begin retrieving at</param>
		public void GetFaces( int offset, int count, TriangleMeshGeometryFace[] dstArray, int dstOffset )
		{
			if( dstArray == null )
				throw new ArgumentNullException( nameof(dstArray) );
			// These checks follow the same rules as GetVertices: the destination is validated
			// first, and the end index is exclusive.
			if( dstOffset >= dstArray.Length )
				throw new ArgumentOutOfRangeException( nameof(dstOffset) );
			if( dstOffset + count > dstArray.Length )
				throw new ArgumentOutOfRangeException( nameof(count) );

			int faceCount = FaceCount;
			// An offset equal to the face count is rejected, so a mesh with no faces throws for
			// any offset.
			if( offset >= faceCount )
				throw new ArgumentOutOfRangeException( nameof(offset) );
			if( offset + count > faceCount )
				throw new ArgumentOutOfRangeException( nameof(count) );

			INTL_GetFaces( Ptr, offset, count, dstArray, dstOffset );
		}
	}
}
