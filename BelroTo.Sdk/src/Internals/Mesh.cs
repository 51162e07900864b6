/*
 * Wraps a mesh that lives behind a handle (Ptr) and exposes its vertex, skin and index data
 * through internal calls into the host runtime. The static Create and CreateAndLoad methods check
 * array slices and build a mesh in a single call. Instances read or write ranges of vertices, skin
 * entries and indices, and each range is checked against the live VertexCount or IndexCount before
 * the call. Every accessor reads Ptr at the moment of the call, so the managed side caches no
 * vertex or index data. Both constructors build the two collection wrappers around this mesh, so
 * they see the same data as the range methods.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	public class Mesh : Asset
	{
		/// <summary>
		/// Both wrappers hold only a reference back to this mesh and read its Ptr on each use, so
		/// they stay valid for the mesh's lifetime and need no refresh after edits.
		/// </summary>
		private MeshVertexCollection _vertexCollection;
		private MeshIndexCollection _indexCollection;

		#region Source Member Functions

		/// <summary>
		/// Builds a mesh from slices of the two arrays plus bounds passed by reference. The final
		/// flag is the only argument that differs between Create and CreateAndLoad.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Mesh INTL_CreateFromArrays(MeshVertex[] vertices, int verticesOffset, int verticesCount, uint[] indices, int indicesOffset, int indicesCount, ref Vector3 min, ref Vector3 max, bool load);

		#endregion

		/// <summary>
		/// Whole-array overload: passes offset 0 and the full Length for both arrays. An empty
		/// array therefore fails the offset check below, because offset 0 is not less than Length
		/// 0.
		/// </summary>
		public static Mesh Create(MeshVertex[] vertices, uint[] indices, BoundingVolume boundingVolume)
		{
			return Create(vertices, 0, vertices.Length, indices, 0, indices.Length, boundingVolume);
		}

		/// <summary>
		/// Both arrays must be non-null, and each offset must fall strictly inside its array. Each
		/// offset plus its count must not run past the end. The checks run in parameter order, so
		/// the first bad argument is the one named in the exception.
		/// </summary>
		public static Mesh Create(MeshVertex[] vertices, int verticesOffset, int verticesCount, uint[] indices, int indicesOffset, int indicesCount, BoundingVolume boundingVolume)
		{
			if (vertices == null)
			{
				throw new ArgumentNullException("vertices");
			}

			if (indices == null)
			{
				throw new ArgumentNullException("indices");
			}

			// The offset must index an existing element. With vertices.Length 6, offsets 0 through
			// 5 pass and 6 throws.
			if (verticesOffset < 0 || verticesOffset >= vertices.Length)
			{
				throw new ArgumentOutOfRangeException("verticesOffset");
			}

			// Example: offset 2 and count 5 on a length-6 array give 7 > 6, so this throws with
			// "verticesCount". Count 4 gives 6 and passes.
			if (verticesCount + verticesOffset > vertices.Length)
			{
				throw new ArgumentOutOfRangeException("verticesCount");
			}

			if (indicesOffset < 0 || indicesOffset >= indices.Length)
			{
				throw new ArgumentOutOfRangeException("indicesOffset");
			}

			if (indicesCount + indicesOffset > indices.Length)
			{
				throw new ArgumentOutOfRangeException("indicesCount");
			}

			// Min and Max are passed by reference, so they must be fields of BoundingVolume, not
			// properties, for this to compile. The false flag is the sole difference from
			// CreateAndLoad.
			return INTL_CreateFromArrays(vertices, verticesOffset, verticesCount, indices, indicesOffset, indicesCount, ref boundingVolume.Min, ref boundingVolume.Max, false);
		}

		/// <summary>
		/// Same whole-array expansion as Create, so empty arrays throw here too.
		/// </summary>
		public static Mesh CreateAndLoad(MeshVertex[] vertices, uint[] indices, BoundingVolume boundingVolume)
		{
			return CreateAndLoad(vertices, 0, vertices.Length, indices, 0, indices.Length, boundingVolume);
		}

		/// <summary>
		/// Repeats Create's checks in the same order. Only the final true flag differs, so a change
		/// to the checks must be made in both methods.
		/// </summary>
		public static Mesh CreateAndLoad(MeshVertex[] vertices, int verticesOffset, int verticesCount, uint[] indices, int indicesOffset, int indicesCount, BoundingVolume boundingVolume)
		{
			if (vertices == null)
			{
				throw new ArgumentNullException("vertices");
			}

			if (indices == null)
			{
				throw new ArgumentNullException("indices");
			}

			if (verticesOffset < 0 || verticesOffset >= vertices.Length)
			{
				throw new ArgumentOutOfRangeException("verticesOffset");
			}

			if (verticesCount + verticesOffset > vertices.Length)
			{
				throw new ArgumentOutOfRangeException("verticesCount");
			}

			if (indicesOffset < 0 || indicesOffset >= indices.Length)
			{
				throw new ArgumentOutOfRangeException("indicesOffset");
			}

			if (indicesCount + indicesOffset > indices.Length)
			{
				throw new ArgumentOutOfRangeException("indicesCount");
			}

			return INTL_CreateFromArrays(vertices, verticesOffset, verticesCount, indices, indicesOffset, indicesCount, ref boundingVolume.Min, ref boundingVolume.Max, true);
		}


		/// <summary>
		/// Builds the collection wrappers without a handle argument. Any handle comes from the base
		/// class, which is not passed one here.
		/// </summary>
		public Mesh()
		{
			_vertexCollection = new MeshVertexCollection(this);
			_indexCollection = new MeshIndexCollection(this);
		}

		/// <summary>
		/// Wraps an existing handle. The wrappers are built the same way as in the public
		/// constructor, so both paths expose Vertices and Indices.
		/// </summary>
		internal Mesh(IntPtr ptr): base(ptr)
		{
			_vertexCollection = new MeshVertexCollection(this);
			_indexCollection = new MeshIndexCollection(this);
		}

		#region Source Member Functions

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern IntPtr INTL_Create([SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "This parameter is used when creating the object instance in C#")] object o);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern int INTL_GetVertexCount(IntPtr ptr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern int INTL_GetIndexCount(IntPtr ptr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern bool INTL_GetHasSkin(IntPtr ptr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_GetVertices(IntPtr ptr, int offset, int count, MeshVertex[] dstArray, int dstOffset);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetVertices(IntPtr ptr, int offset, int count, MeshVertex[] srcArray, int srcOffset);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_ReplaceVertices(IntPtr ptr, MeshVertex[] array);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_GetSkin(IntPtr ptr, int offset, int count, MeshSkin[] dstArray, int dstOffset);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetSkin(IntPtr ptr, int offset, int count, MeshSkin[] srcArray, int srcOffset);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_ReplaceSkin(IntPtr ptr, MeshSkin[] array);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_GetIndices(IntPtr ptr, int offset, int count, uint[] dstArray, int dstOffset);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetIndices(IntPtr ptr, int offset, int count, uint[] srcArray, int srcOffset);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_ReplaceIndices(IntPtr ptr, uint[] array);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern float INTL_GetVertexAnimationTime(IntPtr ptr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetVertexAnimationTime(IntPtr ptr, float time);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetReflections(IntPtr ptr, ref Plane plane);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_GetBoundingVolume(IntPtr ptr, out Vector3 min, out Vector3 max);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetBoundingVolume(IntPtr ptr, ref Vector3 min, ref Vector3 max);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_EndUpdate(IntPtr ptr, MeshUpdateFlags flags);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_Preload(IntPtr ptr);

		#endregion

		#region Source Overrides

		/// <summary>
		/// Passes this managed instance to the internal call, which returns the handle for it.
		/// </summary>
		internal override IntPtr Create()
		{
			return INTL_Create(this);
		}


		#endregion

		/// <summary>
		/// With no argument, MeshUpdateFlags.All is sent. Callers can pass a narrower set of flags.
		/// </summary>
		public void EndUpdate(MeshUpdateFlags flags = MeshUpdateFlags.All)
		{
			INTL_EndUpdate(Ptr, flags);
		}

		public void Preload()
		{
			INTL_Preload(Ptr);
		}

		/// <summary>
		/// Delegates to Assets.GetCopy with this mesh. Nothing on this side copies the data.
		/// </summary>
		public Mesh GetCopy()
		{
			return Assets.GetCopy(this);
		}

		public int VertexCount => INTL_GetVertexCount(Ptr);

		public int IndexCount => INTL_GetIndexCount(Ptr);

		public bool HasSkin => INTL_GetHasSkin(Ptr);

		/// <summary>
		/// Copies count vertices starting at offset into dstArray from dstOffset. The destination
		/// bounds are checked before the mesh bounds, so a too-small array is reported before a bad
		/// source range.
		/// </summary>
		public void GetVertices(int offset, int count, MeshVertex[] dstArray, int dstOffset)
		{
			if (dstArray == null)
			{
				throw new ArgumentNullException("dstArray");
			}

			if (dstOffset >= dstArray.Length)
			{
				throw new ArgumentOutOfRangeException("dstOffset");
			}

			if (dstOffset + count > dstArray.Length)
			{
				throw new ArgumentOutOfRangeException("count");
			}

			// Read once so both range checks use the same count, and the host is asked only once.
			var vertexCount = VertexCount;

			if (offset >= vertexCount)
			{
				throw new ArgumentOutOfRangeException("offset");
			}

			// Example: with 10 vertices, offset 8 and count 3 give 11 > 10, so this throws with
			// "count". Count 2 reaches exactly 10 and passes.
			if (offset + count > vertexCount)
			{
				throw new ArgumentOutOfRangeException("count");
			}

			INTL_GetVertices(Ptr, offset, count, dstArray, dstOffset);
		}

		/// <summary>
		/// Mirrors GetVertices with the array as the source. The write range must fit inside the
		/// existing vertices, so this method cannot grow the mesh.
		/// </summary>
		public void SetVertices(int offset, int count, MeshVertex[] srcArray, int srcOffset)
		{
			if (srcArray == null)
			{
				throw new ArgumentNullException("srcArray");
			}

			if (srcOffset >= srcArray.Length)
			{
				throw new ArgumentOutOfRangeException("srcOffset");
			}

			if (srcOffset + count > srcArray.Length)
			{
				throw new ArgumentOutOfRangeException("count");
			}

			var vertexCount = VertexCount;

			if (offset >= vertexCount)
			{
				throw new ArgumentOutOfRangeException("offset");
			}

			if (offset + count > vertexCount)
			{
				throw new ArgumentOutOfRangeException("count");
			}

			INTL_SetVertices(Ptr, offset, count, srcArray, srcOffset);
		}

		/// <summary>
		/// Forwards the array directly, with none of the range checks that SetVertices performs.
		/// </summary>
		public void ReplaceVertices(MeshVertex[] array)
		{
			INTL_ReplaceVertices(Ptr, array);
		}

		/// <summary>
		/// Skin entries are addressed by vertex, so the range is checked against VertexCount, not a
		/// separate count.
		/// </summary>
		public void GetSkin(int offset, int count, MeshSkin[] dstArray, int dstOffset)
		{
			// Runs before any argument check, so a mesh without skin throws
			// InvalidOperationException even when the arguments are also bad.
			if (!HasSkin)
			{
				throw new InvalidOperationException();
			}

			if (dstArray == null)
			{
				throw new ArgumentNullException("dstArray");
			}

			if (dstOffset >= dstArray.Length)
			{
				throw new ArgumentOutOfRangeException("dstOffset");
			}

			if (dstOffset + count > dstArray.Length)
			{
				throw new ArgumentOutOfRangeException("count");
			}

			var vertexCount = VertexCount;

			if (offset >= vertexCount)
			{
				throw new ArgumentOutOfRangeException("offset");
			}

			if (offset + count > vertexCount)
			{
				throw new ArgumentOutOfRangeException("count");
			}

			INTL_GetSkin(Ptr, offset, count, dstArray, dstOffset);
		}

		public void SetSkin(int offset, int count, MeshSkin[] srcArray, int srcOffset)
		{
			if (!HasSkin)
			{
				throw new InvalidOperationException();
			}

			if (srcArray == null)
			{
				throw new ArgumentNullException("srcArray");
			}

			if (srcOffset >= srcArray.Length)
			{
				throw new ArgumentOutOfRangeException("srcOffset");
			}

			if (srcOffset + count > srcArray.Length)
			{
				throw new ArgumentOutOfRangeException("count");
			}

			var vertexCount = VertexCount;

			if (offset >= vertexCount)
			{
				throw new ArgumentOutOfRangeException("offset");
			}

			if (offset + count > vertexCount)
			{
				throw new ArgumentOutOfRangeException("count");
			}

			INTL_SetSkin(Ptr, offset, count, srcArray, srcOffset);
		}

		/// <summary>
		/// The array length must equal VertexCount exactly, one skin entry per vertex. For a
		/// 10-vertex mesh, a length-9 or length-11 array throws.
		/// </summary>
		public void ReplaceSkin(MeshSkin[] array)
		{
			if (array.Length != VertexCount)
			{
				throw new ArgumentOutOfRangeException("array");
			}

			INTL_ReplaceSkin(Ptr, array);
		}

		/// <summary>
		/// Same order of checks as GetVertices, but bounded by IndexCount.
		/// </summary>
		public void GetIndices(int offset, int count, uint[] dstArray, int dstOffset)
		{
			if (dstArray == null)
			{
				throw new ArgumentNullException("dstArray");
			}

			if (dstOffset >= dstArray.Length)
			{
				throw new ArgumentOutOfRangeException("dstOffset");
			}

			if (dstOffset + count > dstArray.Length)
			{
				throw new ArgumentOutOfRangeException("count");
			}

			var indexCount = IndexCount;

			if (offset >= indexCount)
			{
				throw new ArgumentOutOfRangeException("offset");
			}

			if (offset + count > indexCount)
			{
				throw new ArgumentOutOfRangeException("count");
			}

			INTL_GetIndices(Ptr, offset, count, dstArray, dstOffset);
		}

		/// <summary>
		/// Writes only within the existing index range. Adding indices goes through Indices or
		/// ReplaceIndices.
		/// </summary>
		public void SetIndices(int offset, int count, uint[] srcArray, int srcOffset)
		{
			if (srcArray == null)
			{
				throw new ArgumentNullException("srcArray");
			}

			if (srcOffset >= srcArray.Length)
			{
				throw new ArgumentOutOfRangeException("srcOffset");
			}

			if (srcOffset + count > srcArray.Length)
			{
				throw new ArgumentOutOfRangeException("count");
			}

			var indexCount = IndexCount;

			if (offset >= indexCount)
			{
				throw new ArgumentOutOfRangeException("offset");
			}

			if (offset + count > indexCount)
			{
				throw new ArgumentOutOfRangeException("count");
			}

			INTL_SetIndices(Ptr, offset, count, srcArray, srcOffset);
		}

		/// <summary>
		/// Forwards the array directly, with no checks on this side.
		/// </summary>
		public void ReplaceIndices(uint[] array)
		{
			INTL_ReplaceIndices(Ptr, array);
		}

		public void SetReflections(Plane plane)
		{
			INTL_SetReflections(Ptr, ref plane);
		}

		public MeshVertexCollection Vertices => _vertexCollection;

		public MeshIndexCollection Indices => _indexCollection;

		/// <summary>
		/// Each get and set crosses into the host. The value is not stored here.
		/// </summary>
		public float VertexAnimationTime
		{
			get => INTL_GetVertexAnimationTime(Ptr);
			set => INTL_SetVertexAnimationTime(Ptr, value);
		}

		/// <summary>
		/// The getter fills a fresh BoundingVolume through out parameters. The setter passes the
		/// given value's Min and Max by reference.
		/// </summary>
		public BoundingVolume BoundingVolume
		{
			get
			{
				// Starts empty, and both fields are then overwritten by the out parameters.
				var volume = new BoundingVolume();

				INTL_GetBoundingVolume(Ptr, out volume.Min, out volume.Max);

				return volume;
			}
			set => INTL_SetBoundingVolume(Ptr, ref value.Min, ref value.Max);
		}
	}
}
