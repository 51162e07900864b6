/*
 * Wraps a native particle emitter bound to a particle system; the public constructor creates the
 * native object right away from the system's handle, and Emit passes its integer straight to that
 * object.
 */
using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Particle emitter
	/// </summary>
	public class ParticleEmitter : ScriptingObject
	{
		#region Internal

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern IntPtr INTL_Create( object o, IntPtr particleSystemPtr );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_Emit( IntPtr ptr, int value );

		#endregion

		public ParticleEmitter( ParticleSystem particleSystem )
			: base( IntPtr.Zero )
		{
			// The base starts with a zero pointer, and the real handle is stored only after native
			// creation returns.
			SetPtr( INTL_Create( this, particleSystem.GetPtrOrThrow() ) );
		}

		internal ParticleEmitter( IntPtr ptr )
			: base( ptr )
		{
		}

		internal override IntPtr Create()
		{
			throw new NotSupportedException();
		}

		public void Emit( int value )
		{
			INTL_Emit( Ptr, value );
		}
	}
}
