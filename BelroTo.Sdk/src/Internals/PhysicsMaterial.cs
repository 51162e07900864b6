using System;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Physics material asset (friction, restitution) given to body parts; only looked up, never
	/// created from script.
	/// </summary>
	public class PhysicsMaterial : Asset
	{
		public PhysicsMaterial()
		{
		}

		internal PhysicsMaterial(IntPtr ptr)
			: base(ptr)
		{
		}

		internal override IntPtr Create()
		{
			throw new NotSupportedException();
		}
	}
}
