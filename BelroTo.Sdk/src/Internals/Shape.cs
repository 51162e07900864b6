/*
 * Wraps a native shape asset built around an existing geometry, with flags for whether it takes
 * part in simulation and in queries. The geometry is read back from native code on each access,
 * and EndUpdate forwards update flags to the native shape.
 */
using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Shape
	/// </summary>
	public class Shape : Asset
	{
		#region Internal

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern IntPtr INTL_Create( object obj, IntPtr geometryPtr, bool simulationEnabled, bool queriesEnabled );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Geometry INTL_GetGeometry( IntPtr ptr );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_EndUpdate( IntPtr ptr, ShapeUpdateFlags flags );

		#endregion

		public Shape( Geometry geometry, bool simulationEnabled = true, bool queriesEnabled = true )
			: base( IntPtr.Zero )
		{
			// Both flags default to true, so a shape created without them takes part in both
			// simulation and queries.
			SetPtr( INTL_Create( this, geometry.GetPtrOrThrow(), simulationEnabled, queriesEnabled ) );
		}

		internal Shape( IntPtr ptr )
			: base( ptr )
		{
		}

		internal override IntPtr Create()
		{
			throw new NotSupportedException();
		}

		public Geometry Geometry
		{
			// Each read asks native code for the geometry instead of keeping the object passed to
			// the constructor.
			get { return INTL_GetGeometry( Ptr ); }
		}

		public void EndUpdate( ShapeUpdateFlags flags )
		{
			INTL_EndUpdate( Ptr, flags );
		}
	}
}
