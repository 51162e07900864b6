using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Zone profiling timer
	/// </summary>
	[Profiling( ProfilingMode.Exclude )]
	public class ProfilingZone : PointerObject
	{
		#region Native access

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern IntPtr INTL_Create( string name );

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern void INTL_Push( IntPtr ptr );

		[MethodImpl(MethodImplOptions.InternalCall)]
		static extern void INTL_Pop();

		#endregion

		public ProfilingZone( string name ) : base( INTL_Create( name ) )
		{
		}

		/// <summary>
		/// Starts a profiling timer on the calling thread and increments zone timer's times called statistic
		/// </summary>
		public void Push()
		{
			INTL_Push( Ptr );
		}

		/// <summary>
		/// Stops the recent profiling timer on the calling thread
		/// </summary>
		public void Pop()
		{
			// This pops the most recent zone on the calling thread, not necessarily this one, so
			// Push and Pop calls must be nested correctly.
			INTL_Pop();
		}

		internal override IntPtr Create()
		{
			throw new NotSupportedException();
		}

		internal override void Delete( IntPtr ptr )
		{
			// DONT DELETE
		}
	}
}
