/*
 * Runs hurt, kicked and bashed staggers for the weapon-less combat system. Each Start method plays
 * an action on channel 1 and sets Action; kick and bash also turn collisions off, drain stamina
 * and balance, may push the agent, and limit speed. Update waits for the action to finish, then
 * restores collisions and hands control to the idle handler.
 */
using BelroTo.Common.Common;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Useless
{
    class UselessStaggerActionHandler : AbstractCombatActionHandler<UselessAgentCombat, UselessCombatSystem, UselessWeaponSystem, UnarmedHitProcessor, RangedHitProcessor>
    {
        public override void Update(float time)
        {
            // Once progress reaches 1, collisions are turned back on and SetIdle restores the
            // modifiers set by the Start methods.
            if (Progress >= 1f)
            {
                SetCollisions(true, true);
                GetHandler<UselessIdleHandler>(CombatAction.Idle).SetIdle();
            }
        }

        public void StartHurt(AgentAction action)
        {
            Action = CombatAction.Hurt;

            Agent.PlayAction(1, action, AgentActionNetworkMode.StartAndStop, 1f, 1f, 0);
        }

        public void StartKicked(float progressToCancel, float strength, Vector3 direction)
        {
            // Collisions stay off until Update sees the stagger finish.
            SetCollisions(false, false);

            Agent.PlayAction(
                1,
                WeaponSystem.Kicked,
                AgentActionNetworkMode.StartAndStop,
                CombatHelper.CalculateStaminaSpeedMultiplier(Agent.Get<HumanAgentData>(), .8f),
                1,
                0);
            
            // A kick drains more balance but less stamina than a bash does.
            Stamina.DrainBalance( 1,0);
            Stamina.DrainStaminaCheck(0.03f);
            Action = CombatAction.KickedStagger;
            // The push adds 0.3 upward; e.g. direction (1,0,0) and strength 2 add (2,0,0.3) to
            // velocity.
            if (strength > 0)
                Agent.Velocity += direction * strength + new Vector3(0,0,0.3f);
            SetSpeedModifier(0);
        }
        
        public void StartBashed(float progressToCancel, float strength, Vector3 direction)
        {
            Agent.PlayAction(
                1,
                WeaponSystem.Bashed,
                AgentActionNetworkMode.StartAndStop,
                CombatHelper.CalculateStaminaSpeedMultiplier(Agent.Get<HumanAgentData>(), .85f),
                1,
                0);
            Action = CombatAction.BashedStagger;

            SetCollisions(false, false);
            Stamina.DrainBalance(0.8f,0);
            Stamina.DrainStaminaCheck(0.1f );

            if (strength > 0)
                Agent.Velocity += direction * strength + new Vector3(0, 0, 0.3f);
            // A bash still allows a tenth of normal speed, while a kick sets it to zero.
            SetSpeedModifier(0.1f);
        }

        public UselessStaggerActionHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        {
        }
    }
}
