/*
 * Base for per-agent state: ground contact, last jump time, and, off a dedicated server, a
 * three-slot array for sound animation progress lists.
 */
using System.Collections.Generic;
using BelroTo.Sdk.Internals;
using static BelroTo.Mod.SoundTrigger.SoundTriggerAnimation;

namespace BelroTo.Mod
{
	abstract class AgentData
	{
		public Agent Agent;

		public bool IsOnGround;
		public bool WasOnGround;
		public double LastJumped;
		

		public List<SoundTriggerAnimationProgress>[] AgentSoundInstance;

		public virtual void AssignAgent(Agent agent)
		{
			Agent = agent;
			if (!Game.IsDedicatedServer)
				AgentSoundInstance = new List<SoundTriggerAnimationProgress>[3];
		}
	}
}
