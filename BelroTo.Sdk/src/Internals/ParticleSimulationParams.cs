
/*
 * Particle simulation settings: linear and angular acceleration and damping values.
 */
namespace BelroTo.Sdk.Internals
{
	public struct ParticleSimulationParams
	{
		public Vector3 LinearAcceleration;
		public Vector3 AngularAcceleration;
		public float LinearDamping;
		public float AngularDamping;
	}
}
