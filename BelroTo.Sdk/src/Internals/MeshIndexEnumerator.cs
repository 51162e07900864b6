/*
 * Walks a mesh's indices by keeping a position that starts before the first element. MoveNext lets
 * the internal call advance that position and report whether an element remains. Current reads the
 * index at that position on each access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	public class MeshIndexEnumerator : IEnumerator<uint>
	{
		private Mesh _mesh;
		private int _index = -1;

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern bool INTL_MoveNext(IntPtr ptr, ref int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern uint INTL_GetCurrent(IntPtr ptr, int index);

		public MeshIndexEnumerator(Mesh mesh)
		{
			_mesh = mesh;
		}

		public void Dispose()
		{
		}

		public bool MoveNext()
		{
			// _index goes by reference, so the host updates the position that Current then reads.
			return INTL_MoveNext(_mesh.Ptr, ref _index);
		}

		public void Reset()
		{
			// Restores the initial before-first position, so the next MoveNext starts over.
			_index = -1;
		}

		public uint Current => INTL_GetCurrent(_mesh.Ptr, _index);
		object IEnumerator.Current => Current;
	}
}
