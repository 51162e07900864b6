/*
 * Wraps a native particle system asset built from a mesh and a material, holding minimum and
 * maximum bounds for emission and simulation parameters. Each property reads or writes the native
 * object through its handle, so nothing is cached on the managed side. The two Fuzzy helpers turn
 * a central value plus a spread into a min/max pair and write both bounds through the properties.
 */
using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	#region Structs

	#endregion

	/// <summary>
	/// Particle system resource
	/// </summary>
	public class ParticleSystem : Asset
	{
		#region Internal

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern IntPtr INTL_Create( object o, IntPtr meshPtr, IntPtr materialPtr );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Mesh INTL_GetMesh( IntPtr ptr );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetMesh( IntPtr ptr, IntPtr meshPtr );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern Material INTL_GetMaterial( IntPtr ptr );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetMaterial( IntPtr ptr, IntPtr materialPtr );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern ParticleEmitParams INTL_GetMinEmitParams( IntPtr ptr );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetMinEmitParams( IntPtr ptr, ref ParticleEmitParams value );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern ParticleEmitParams INTL_GetMaxEmitParams( IntPtr ptr );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetMaxEmitParams( IntPtr ptr, ref ParticleEmitParams value );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern ParticleSimulationParams INTL_GetMinSimulationParams( IntPtr ptr );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetMinSimulationParams( IntPtr ptr, ref ParticleSimulationParams value );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern ParticleSimulationParams INTL_GetMaxSimulationParams( IntPtr ptr );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetMaxSimulationParams( IntPtr ptr, ref ParticleSimulationParams value );

		#endregion

		public ParticleSystem( Mesh mesh, Material material )
			: base( IntPtr.Zero )
		{
			// Both the mesh and the material are resolved to handles before native creation, and
			// the result is then stored with SetPtr.
			SetPtr( INTL_Create( this, mesh.GetPtrOrThrow(), material.GetPtrOrThrow() ) );
		}

		internal ParticleSystem( IntPtr ptr )
			: base( ptr )
		{
		}

		internal override IntPtr Create()
		{
			throw new NotSupportedException();
		}

		public Mesh Mesh
		{
			get { return INTL_GetMesh( Ptr ); }
			// The getter returns a managed Mesh from native code, while the setter passes only the
			// handle of the given mesh.
			set { INTL_SetMesh( Ptr, value.GetPtrOrThrow() ); }
		}

		public Material Material
		{
			get { return INTL_GetMaterial( Ptr ); }
			set { INTL_SetMaterial( Ptr, value.GetPtrOrThrow() ); }
		}

		public ParticleEmitParams MinEmitParams
		{
			get { return INTL_GetMinEmitParams( Ptr ); }
			// The struct is handed to native code by ref, which refers to the setter's own copy of
			// value.
			set { INTL_SetMinEmitParams( Ptr, ref value ); }
		}

		public ParticleEmitParams MaxEmitParams
		{
			get { return INTL_GetMaxEmitParams( Ptr ); }
			set { INTL_SetMaxEmitParams( Ptr, ref value ); }
		}

		public ParticleSimulationParams MinSimulationParams
		{
			get { return INTL_GetMinSimulationParams( Ptr ); }
			set { INTL_SetMinSimulationParams( Ptr, ref value ); }
		}

		public ParticleSimulationParams MaxSimulationParams
		{
			get { return INTL_GetMaxSimulationParams( Ptr ); }
			set { INTL_SetMaxSimulationParams( Ptr, ref value ); }
		}

		/// <summary>
		/// For each adjusted field, min is value minus randomness and max is value plus randomness.
		/// For example, Life 2 with randomness 0.5 gives min 1.5 and max 2.5. A negative randomness
		/// yields a min above the max, and nothing here reorders them. Any field not adjusted here
		/// is copied unchanged into both bounds.
		/// </summary>
		public void SetEmitParamsFuzzy( ParticleEmitParams value, ParticleEmitParams randomness )
		{
			ParticleEmitParams min = value;
			ParticleEmitParams max = value;
			min.Translation -= randomness.Translation;
			max.Translation += randomness.Translation;
			min.Rotation -= randomness.Rotation;
			max.Rotation += randomness.Rotation;
			min.LinearVelocity -= randomness.LinearVelocity;
			max.LinearVelocity += randomness.LinearVelocity;
			min.AngularVelocity -= randomness.AngularVelocity;
			max.AngularVelocity += randomness.AngularVelocity;
			min.Frequency -= randomness.Frequency;
			max.Frequency += randomness.Frequency;
			min.Life -= randomness.Life;
			max.Life += randomness.Life;
			// Each bound goes through its property setter, so min and max are written to native
			// code in two separate calls.
			MinEmitParams = min;
			MaxEmitParams = max;
		}

		/// <summary>
		/// Uses the same spread rule as the emit helper, for example LinearDamping 0.2 with
		/// randomness 0.1 gives min 0.1 and max 0.3.
		/// </summary>
		public void SetSimulationParamsFuzzy( ParticleSimulationParams value, ParticleSimulationParams randomness )
		{
			ParticleSimulationParams min = value;
			ParticleSimulationParams max = value;
			min.LinearAcceleration -= randomness.LinearAcceleration;
			max.LinearAcceleration += randomness.LinearAcceleration;
			min.AngularAcceleration -= randomness.AngularAcceleration;
			max.AngularAcceleration += randomness.AngularAcceleration;
			min.LinearDamping -= randomness.LinearDamping;
			max.LinearDamping += randomness.LinearDamping;
			min.AngularDamping -= randomness.AngularDamping;
			max.AngularDamping += randomness.AngularDamping;
			MinSimulationParams = min;
			MaxSimulationParams = max;
		}
	}
}
