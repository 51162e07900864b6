/*
 * One overlap result: the entity, body, shape and body instance, plus the overlap flags.
 */
using System;

namespace BelroTo.Sdk.Internals
{
	public struct OverlapHit
	{
		public Entity Entity;
		public Body Body;
		public Shape Shape;
		public EntityBodyId EntityBodyInstance;
		public OverlapFlags Flags;
	}
}
