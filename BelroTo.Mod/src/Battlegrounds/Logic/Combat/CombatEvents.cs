/*
 * Acts as a hub for combat events: game code calls the matching Invoke method, and each one raises
 * its event only when it has subscribers. Most events use the shared AgentEventHandler with a
 * single agent. Three local delegates carry two agents, two HumanAgentData values, or an agent and
 * an entity. CleanBattleEnd resets a fixed subset of the events to no subscribers, and the
 * constructor runs it once. The remaining events keep their handlers across battles.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat
{
    internal class CombatEvents
    {
        public CombatEvents()
        {
            this.CleanBattleEnd();
        }

        public delegate void AgentBlockedHitFromAgentEventHandler(Agent blocker, Agent attacker);
        public event AgentBlockedHitFromAgentEventHandler AgentBlockedAgent;
        public void InvokeAgentBlockedAgent(Agent blocker, Agent attacker)
        {
            AgentBlockedAgent?.Invoke(blocker, attacker);
        }

        /// <summary>
        /// Unlike the other two-party events, this one passes HumanAgentData rather than Agent.
        /// </summary>
        public delegate void AgentBrokeAgentShieldEventHandler(HumanAgentData blocker, HumanAgentData attacker);
        public event AgentBrokeAgentShieldEventHandler AgentBrokeShield;
        public void InvokeAgentBrokeShield(HumanAgentData blocker, HumanAgentData attacker)
        {
            AgentBrokeShield?.Invoke(blocker, attacker);
        }

        public event AgentEventHandler AgentStanceSwitched;
        public void InvokeAgentStanceSwitched(Agent agent)
        {
            AgentStanceSwitched?.Invoke(agent);
        }

        public event AgentEventHandler AgentFeinted;
        /// <summary>
        /// Raises AgentPerformHeadshot; the feint event is raised by InvokeAgentFeinted below.
        /// </summary>
        public void InvokeAgentPerformHeadshot(Agent agent)
        {
            AgentPerformHeadshot?.Invoke(agent);
        }

        public event AgentEventHandler AgentPerformHeadshot;
        public void InvokeAgentFeinted(Agent agent)
        {
            AgentFeinted?.Invoke(agent);
        }

        public event AgentEventHandler AgentSwitchedWeapon;
        public void InvokeAgentSwitchedWeapon(Agent agent)
        {
            AgentSwitchedWeapon?.Invoke(agent);

        }

        public event AgentEventHandler AgentNockedArrow;
        public void InvokeAgentNockedArrow(Agent agent)
        {
            AgentNockedArrow?.Invoke(agent);
        }

        public event AgentEventHandler AgentDrawnBow;
        public void InvokeAgentDrawnBow(Agent agent)
        {
            AgentDrawnBow?.Invoke(agent);
        }

        public event AgentEventHandler AgentReleasedAttack;

        /// <summary>
        /// The second argument is the entity that was hit; AgentHitTargetDummy and AgentShotEntity
        /// both use this signature.
        /// </summary>
        public delegate void AgentHitEntityEventHandler(Agent attacker, Entity target_dummy);
        public event AgentHitEntityEventHandler AgentHitTargetDummy;

        public event AgentEventHandler AgentShotTerrain;
        public event AgentHitEntityEventHandler AgentShotEntity;
        /// <summary>
        /// This reuses the blocker/attacker signature, but InvokeAgentShotAgent passes the shooter
        /// as the first argument and the target as the second.
        /// </summary>
        public event AgentBlockedHitFromAgentEventHandler AgentShotAgent;

        public event AgentBlockedHitFromAgentEventHandler AgentShieldBlockedAgent;
        public void InvokeAgentShieldBlockedAgent(Agent blocker, Agent attacker)
        {
            AgentShieldBlockedAgent?.Invoke(blocker, attacker);
        }

        public event AgentEventHandler AgentShieldBlockedArrow;
        public void InvokeAgentShieldBlockedArrow(Agent blocker)
        {
            AgentShieldBlockedArrow?.Invoke(blocker);
        }

        public void InvokeAgentReleasedAttack(Agent agent)
        {
            AgentReleasedAttack?.Invoke(agent);
        }

        public void InvokeAgentHitTargetDummy(Agent agent, Entity target_dummy)
        {
            AgentHitTargetDummy?.Invoke(agent, target_dummy);
        }

        public void InvokeAgentShotEntity(Agent agent, Entity entity)
        {
            AgentShotEntity?.Invoke(agent, entity);
        }

        public void InvokeAgentShotAgent(Agent agent, Agent target)
        {
            AgentShotAgent?.Invoke(agent, target);
        }

        public void InvokeAgentShotTerrain(Agent agent)
        {
            AgentShotTerrain?.Invoke(agent);
        }

        /// <summary>
        /// Method called when a battle has ended, to clear the handlers of the main combat events and be prepared for a new battle.
        /// </summary>
        public void CleanBattleEnd()
        {
            // Only these six events are cleared. AgentBrokeShield, AgentPerformHeadshot,
            // AgentSwitchedWeapon, AgentDrawnBow, the three shot events and both shield-block
            // events keep their subscribers.
            this.AgentBlockedAgent = null;
            this.AgentStanceSwitched = null;
            this.AgentFeinted = null;
            this.AgentReleasedAttack = null;
            this.AgentHitTargetDummy = null;
            this.AgentNockedArrow = null;
        }
    }
}
