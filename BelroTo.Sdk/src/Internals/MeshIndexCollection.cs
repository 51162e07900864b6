/*
 * Exposes a mesh's index list as a collection of uint values. Every call goes through the owning
 * mesh's current Ptr into internal calls, so Count and the contents are always live. CopyTo,
 * Insert and RemoveAt check their arguments against Count first. Add, AddRange, Clear and the
 * indexer forward directly. Enumeration hands the mesh to a MeshIndexEnumerator, which walks the
 * same live data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	public class MeshIndexCollection : IEnumerable<uint>
	{
		/// <summary>
		/// The only state held. Any change to the mesh's indices is seen here immediately.
		/// </summary>
		private Mesh _mesh;

		#region Source Member Functions

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_Add(IntPtr ptr, uint value);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_AddRange(IntPtr ptr, uint[] vertex);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_Clear(IntPtr ptr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_CopyTo(IntPtr ptr, uint[] array, int arrayIndex);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern bool INTL_Insert(IntPtr ptr, int index, uint value);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_RemoveAt(IntPtr ptr, int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern int INTL_GetCount(IntPtr ptr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern uint INTL_Get(IntPtr ptr, int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_Set(IntPtr ptr, int index, uint value);
		#endregion

		internal MeshIndexCollection(Mesh mesh)
		{
			_mesh = mesh;
		}

		public void Add(uint value)
		{
			INTL_Add(_mesh.Ptr, value);
		}

		public void AddRange(uint[] values)
		{
			INTL_AddRange(_mesh.Ptr, values);
		}

		public void Clear()
		{
			INTL_Clear(_mesh.Ptr);
		}

		public void CopyTo(uint[] array, int arrayIndex)
		{
			if (array == null)
			{
				throw new ArgumentNullException("array");
			}

			if (arrayIndex < 0)
			{
				throw new ArgumentOutOfRangeException("arrayIndex");
			}

			// Example: array length 10, arrayIndex 4 and Count 7 leave 6 free slots, so this
			// throws. With Count 6 the indices fill exactly positions 4 through 9.
			if (array.Length - arrayIndex < Count)
			{
				throw new ArgumentException("The number of elements in the collection is greater than the available space from arrayIndex to the end of the destination array", "arrayIndex");
			}

			INTL_CopyTo(_mesh.Ptr, array, arrayIndex);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IEnumerator<uint> GetEnumerator()
		{
			return new MeshIndexEnumerator(_mesh);
		}

		public void Insert(int index, uint value)
		{
			// Index may equal Count, so Insert can append at the end. With Count 5, indices 0
			// through 5 are accepted.
			if (index < 0 || index > Count)
			{
				throw new ArgumentOutOfRangeException("index");
			}

			INTL_Insert(_mesh.Ptr, index, value);
		}

		public void RemoveAt(int index)
		{
			// Unlike Insert, the index must name an existing element, so for Count 5 only 0
			// through 4 pass.
			if (index < 0 || index >= Count)
			{
				throw new ArgumentOutOfRangeException("index");
			}

			INTL_RemoveAt(_mesh.Ptr, index);
		}

		public int Count => INTL_GetCount(_mesh.Ptr);

		/// <summary>
		/// Passes index straight to the internal call, with none of the range checks that Insert
		/// and RemoveAt perform.
		/// </summary>
		public uint this[int index]
		{
			get => INTL_Get(_mesh.Ptr, index);
			set => INTL_Set(_mesh.Ptr, index, value);
		}
	}
}
