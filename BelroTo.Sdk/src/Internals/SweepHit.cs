using System;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// One sweep result: the entity, body, shape and body instance, plus position, normal, distance
	/// and flags.
	/// </summary>
	public struct SweepHit
	{
		public Entity Entity;
		public Body Body;
		public Shape Shape;
		public EntityBodyId EntityBodyInstance;
		public Vector3 Position;
		public Vector3 Normal;
		public float Distance;
		public SweepFlags Flags;
	}
}
