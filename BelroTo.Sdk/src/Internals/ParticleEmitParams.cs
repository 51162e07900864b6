
/*
 * Particle emission settings: translation, rotation, linear and angular velocity, frequency and
 * life.
 */
namespace BelroTo.Sdk.Internals
{
	public struct ParticleEmitParams
	{
		public Vector3 Translation;
		public Vector3 Rotation;
		public Vector3 LinearVelocity;
		public Vector3 AngularVelocity;
		public float Frequency;
		public float Life;
	}
}
