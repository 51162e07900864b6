using System;
using BelroTo.Sdk.Internals.Native;
using BelroTo.Sdk.Internals.Tools;
using BelroTo.Sdk.Tools;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Flags records which OverlapFlags apply to this hit.
	/// </summary>
	public struct OverlapHit
	{
		public Entity Entity;
		public Body Body;
		public Shape Shape;
		public EntityBodyId EntityBodyInstance;
		public OverlapFlags Flags;
	}
}
