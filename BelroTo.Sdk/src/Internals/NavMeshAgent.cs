/*
 * Wraps a native navigation-mesh agent as an asset and exposes one setting, whether the agent is
 * stopped; its native object comes either from Create or from a pointer passed to the internal
 * constructor.
 */
using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	public class NavMeshAgent : Asset
	{
		#region Internal

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern IntPtr INTL_Create( object o );

		[MethodImpl( MethodImplOptions.InternalCall )]
		private static extern bool INTL_GetIsStopped( object o );

		[MethodImpl( MethodImplOptions.InternalCall )]
		private static extern void INTL_SetIsStopped( object o, bool bStopped );

		#endregion

		public NavMeshAgent()
		{
		}

		internal NavMeshAgent( IntPtr ptr )
			: base( ptr )
		{
		}

		/// <summary>
		/// Unlike the other wrappers here, Create actually builds the native object, passing this
		/// managed instance to it.
		/// </summary>
		internal override IntPtr Create()
		{
			return INTL_Create(this);
		}

		public bool IsStopped
		{
			get { return INTL_GetIsStopped(Ptr); }
			set { INTL_SetIsStopped(Ptr, value ); }
		}
	}
}
