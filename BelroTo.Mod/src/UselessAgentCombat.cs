/*
 * Combat behaviour for an agent that takes no combat action of its own. The constructor turns on
 * movement physics and puts the idle handler into idle; input is refused, and per-frame updates
 * and action changes do nothing. It never blocks, and incoming damage, kicks and bashes only start
 * the matching stagger handler under the Hurt, KickedStagger and BashedStagger actions. Melee hits
 * resolve through UnarmedHitProcessor and ranged hits through the shared RangedHitProcessor
 * instance, and it reports itself as unarmed.
 */
namespace BelroTo.Mod
{
    using Battlegrounds.Logic;
    using Battlegrounds.Logic.Combat.Useless;
    using Common;
    using Common.Common;
    using Sdk.Internals;

    internal class UselessAgentCombat : AbstractWeaponSpecificCombat<UselessCombatSystem, UselessWeaponSystem,
        UselessAgentCombat, UnarmedHitProcessor, RangedHitProcessor>
    {
        public UselessAgentCombat(Agent agent) : base(agent)
        {
            Agent.MovementPhysics = true;
            GetHandler<UselessIdleHandler>(CombatAction.Idle).SetIdle();
        }

        /// <summary>
        /// Never assigned here, so it keeps its type's default value.
        /// </summary>
        public override CombatAttackMove GetAttackMove { get; }

        public override MeleeHitProcessor MeleeHitProcessor => UnarmedHitProcessor.Instance;

        public override RangedHitProcessor RangedHitProcessor => Mod.RangedHitProcessor.Instance;

        public override CombatType SpecificCombatType => CombatType.Unarmed;

        /// <summary>
        /// Read from the weapon data on each access.
        /// </summary>
        public override UselessCombatSystem CombatSystem => WeaponData.UselessCombatSystem;

        protected override void UpdateWeaponSpecificCombat(float time)
        {
            
        }

        public override bool ClientInput(float time)
        {
            // Input is refused on every call.
            return false;
        }

        protected override void OnActionChanged(CombatAction action, AgentAction debugAnimationHack)
        {
            
        }

        public override float BalanceRestoringModifier()
        {
            return 1;
        }

        /// <summary>
        /// A useless agent never blocks.
        /// </summary>
        public override float CalculateBlockQuality(HumanAgentData originData, Bones bone, bool isHitbox, Vector3 connectPosition, out bool mathBlock, out bool physblock)
        {
            mathBlock = false;
            physblock = false;
            return 0f;
        }

        protected override void ReceivedDamageHitInternal(int damage, AgentAction action)
        {
            // The damage amount is ignored; only the action is passed on to start the hurt
            // reaction.
            GetHandler<UselessStaggerActionHandler>(CombatAction.Hurt).StartHurt(action);
        }

        protected override void ReceivedKickStaggeringInternal(float progressToCancel, float strength, Vector3 direction)
        {
            // Kicks and bashes pass progress, strength and direction unchanged to the same handler
            // type, each under its own action.
            GetHandler<UselessStaggerActionHandler>(CombatAction.KickedStagger).StartKicked(progressToCancel, 
                strength, direction);
        }

        protected override void ReceivedBashStaggeringInternal(float progressToCancel, float strength, Vector3 direction)
        {
            GetHandler<UselessStaggerActionHandler>(CombatAction.BashedStagger).StartBashed(progressToCancel, 
                strength, direction);
        }
    }
}
