/*
 * State holders: a wander radius and centre, and a patrol with its destination point index.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
	class WanderBlackboard
	{
		public float WanderRadius { get; set; }
		public Vector3 WanderCenterLocation { get; set; }
	}

	class PatrolBlackboard
	{
		public Patrol Patrol { get; set; }
		public int IndexPatrolPointDest { get; set; }
	}
}
