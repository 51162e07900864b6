/*
 * Two PhysicsFilter values, one for simulation and one for queries, each marshalled as an embedded
 * struct. A bool switches reporting.
 */
using System.Runtime.InteropServices;

namespace BelroTo.Sdk.Internals
{
	public struct PhysicsObjectInteractions
	{
		[MarshalAs(UnmanagedType.Struct)] public PhysicsFilter SimulationFilter;
		[MarshalAs(UnmanagedType.Struct)] public PhysicsFilter QueryFilter;
		public bool ReportingEnabled;
	}
}
