/*
 * Presents the vertices of a Mesh as a list-like, enumerable collection that keeps no vertex in
 * managed memory. Every member passes the mesh's native pointer, read from Mesh.Ptr on each call,
 * to an engine call that does the work. The collection checks copy, insert and remove arguments
 * against the live Count, and the enumerator keeps only a position that the native side advances.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// This enumerator allows C# to loop through all <see cref="MeshVertex"/> in a <see cref="Mesh"/>.
	/// </summary>
	public class MeshVertexEnumerator : IEnumerator<MeshVertex>
	{
		Mesh _mesh;
		/// <summary>
		/// The value -1 means before the first vertex. The native MoveNext updates it through the
		/// ref argument, and Reset puts it back so enumeration can start over.
		/// </summary>
		int _index = -1;

		public MeshVertexEnumerator(Mesh mesh)
		{
			_mesh = mesh;
		}

		public void Dispose()
		{
		}

		public bool MoveNext()
		{
			return INTL_MoveNext(_mesh.Ptr, ref _index);
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern bool INTL_MoveNext(IntPtr ptr, ref int index);

		public void Reset()
		{
			_index = -1;
		}

		public MeshVertex Current
		{
			// The vertex is fetched from the mesh at the stored index on every read, so two reads
			// cost two native calls and show any change made to the mesh in between.
			get { return INTL_GetCurrent(_mesh.Ptr, _index); }
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern MeshVertex INTL_GetCurrent(IntPtr ptr, int index);

		object System.Collections.IEnumerator.Current
		{
			get { return this.Current; }
		}
	}

	public class MeshVertexCollection : IEnumerable<MeshVertex>
	{
		Mesh _mesh;

		internal MeshVertexCollection(Mesh mesh)
		{
			_mesh = mesh;
		}

		public void Add(MeshVertex value)
		{
			// value is this method's own copy of the struct, so passing it by ref never touches
			// the caller's variable.
			INTL_Add(_mesh.Ptr, ref value);
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern void INTL_Add(IntPtr ptr, ref MeshVertex vertex);

		public void AddRange(MeshVertex[] values)
		{
			INTL_AddRange(_mesh.Ptr, values);
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern void INTL_AddRange(IntPtr ptr, MeshVertex[] vertex);

		public void Clear()
		{
			INTL_Clear(_mesh.Ptr);
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern void INTL_Clear(IntPtr ptr);

		public void CopyTo(MeshVertex[] array, int arrayIndex)
		{
			if (array == null)
				throw new ArgumentNullException("array");
			if (arrayIndex < 0)
				throw new ArgumentOutOfRangeException("arrayIndex");
			// Room from arrayIndex to the end is checked against the current Count. For example, a
			// 10-element array with arrayIndex 4 leaves 6 slots, so a mesh with 7 vertices throws
			// before anything is copied.
			if (array.Length - arrayIndex < this.Count)
				throw new ArgumentException("The number of elements in the collection is greater than the available space from arrayIndex to the end of the destination array", "arrayIndex");

			INTL_CopyTo(_mesh.Ptr, array, arrayIndex);
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern void INTL_CopyTo(IntPtr ptr, MeshVertex[] array, int arrayIndex);

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public IEnumerator<MeshVertex> GetEnumerator()
		{
			return new MeshVertexEnumerator(_mesh);
		}

		public void Insert(int index, MeshVertex value)
		{
			// An index equal to Count is accepted, so the vertex goes after the last one. RemoveAt
			// uses >= Count instead, since no vertex exists at that position.
			if (index < 0 || index > this.Count)
				throw new ArgumentOutOfRangeException("index");

			INTL_Insert(_mesh.Ptr, index, ref value);
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern bool INTL_Insert(IntPtr ptr, int index, ref MeshVertex vertex);

		public void RemoveAt(int index)
		{
			if (index < 0 || index >= this.Count)
				throw new ArgumentOutOfRangeException("index");

			INTL_RemoveAt(_mesh.Ptr, index);
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern void INTL_RemoveAt(IntPtr ptr, int index);

		public int Count
		{
			get { return INTL_GetCount(_mesh.Ptr); }
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern int INTL_GetCount(IntPtr ptr);

		public MeshVertex this[int index]
		{
			get { return INTL_Get(_mesh.Ptr, index); }
			set { INTL_Set(_mesh.Ptr, index, ref value); }
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern MeshVertex INTL_Get(IntPtr ptr, int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern void INTL_Set(IntPtr ptr, int index, ref MeshVertex vertex);
	}
}
