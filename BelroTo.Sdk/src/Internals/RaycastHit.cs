/*
 * One raycast result: the entity, body, shape and body instance, plus the hit position and flags.
 */
using System;

namespace BelroTo.Sdk.Internals
{
	public struct RaycastHit
	{
		public Entity Entity;
		public Body Body;
		public Shape Shape;
		public EntityBodyId EntityBodyInstance;
		public Vector3 Position;
		public RaycastFlags Flags;
	}
}
