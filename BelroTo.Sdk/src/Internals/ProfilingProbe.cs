using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Probe profiling value sampler
	/// </summary>
	[Profiling( ProfilingMode.Exclude )]
	public class ProfilingProbe : PointerObject
	{
		#region Native access

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern IntPtr INTL_Create( string name );

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern void INTL_SampleUInt32( IntPtr ptr, UInt32 value );

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern void INTL_SampleInt32( IntPtr ptr, Int32 value );

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern void INTL_SampleUInt64( IntPtr ptr, UInt64 value );

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern void INTL_SampleInt64( IntPtr ptr, Int64 value );

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern void INTL_SampleFloat( IntPtr ptr, Single value );

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern void INTL_SampleDouble( IntPtr ptr, Double value );

		#endregion

		public ProfilingProbe( string name ) : base( INTL_Create( name ) )
		{
		}

		internal override IntPtr Create()
		{
			throw new NotSupportedException();
		}

		internal override void Delete( IntPtr ptr )
		{
			// DONT DELETE
		}

		/// <summary>
		/// Puts a UInt32 value into probe's value sample list
		/// </summary>
		/// <param name="value">Value to be sampled</param>
		public void Sample( UInt32 value )
		{
			INTL_SampleUInt32( Ptr, value );
		}

		/// <summary>
		/// Puts an Int32 value into probe's value sample list
		/// </summary>
		/// <param name="value">Value to be sampled</param>
		public void Sample( Int32 value )
		{
			INTL_SampleInt32( Ptr, value );
		}

		/// <summary>
		/// Puts a UInt64 value into probe's value sample list
		/// </summary>
		/// <param name="value">Value to be sampled</param>
		public void Sample( UInt64 value )
		{
			INTL_SampleUInt64( Ptr, value );
		}

		/// <summary>
		/// Puts an Int64 value into probe's value sample list
		/// </summary>
		/// <param name="value">Value to be sampled</param>
		public void Sample( Int64 value )
		{
			INTL_SampleInt64( Ptr, value );
		}

		/// <summary>
		/// Puts a Single value into probe's value sample list
		/// </summary>
		/// <param name="value">Value to be sampled</param>
		public void Sample( Single value )
		{
			INTL_SampleFloat( Ptr, value );
		}

		/// <summary>
		/// Puts a Double value into probe's value sample list
		/// </summary>
		/// <param name="value">Value to be sampled</param>
		public void Sample( Double value )
		{
			INTL_SampleDouble( Ptr, value );
		}
	}
}
