/*
 * Defines the hit outcomes that the combat logic queues for an agent and applies later through
 * Execute. The obstacle callbacks in AgentCombat queue HitObstacleResult or WallKnockbackHitResult
 * through AddHitResult, and other code queues the rest. Each subclass stores what it needs when it
 * is built, then on Execute passes it to the agent's weapon-specific combat or to one of its
 * action handlers. Most results reach through AgentData.Combat.SpecificCombat, so they depend on
 * SetCombatType having already run for that agent. Results named Dealt act on the striking agent
 * and results named Received act on the struck one; DealtDamageHitResult holds both.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Melee
{
    /// <summary>
    /// A hit outcome queued for one agent and applied later through Execute. Priority ranks
    /// outcomes: death is 10, body damage 9, shield break and wall knockback 8, most others 5,
    /// obstacle hits 0.
    /// </summary>
    internal abstract class AgentHitResultAction
    {
        /// <summary>
        /// The agent this result is applied to. It is public and settable because HitObstacleResult
        /// uses the parameterless constructor and assigns it itself.
        /// </summary>
        public HumanAgentData AgentData;

        /// <summary>
        /// Leaves AgentData null until a subclass assigns it. Every Execute here dereferences
        /// AgentData directly except WallKnockbackHitResult, which null-checks each step.
        /// </summary>
        protected AgentHitResultAction()
        {
        }

        protected AgentHitResultAction(HumanAgentData agentData)
        {
            AgentData = agentData;
        }

        /// <summary>
        /// Applies the outcome straight to the agent's combat state and returns nothing.
        /// </summary>
        public abstract void Execute();
        public abstract int Priority { get; }
    }

    internal class HitObstacleResult : AgentHitResultAction
    {
        /// <summary>
        /// AgentCombat passes false for terrain and true for props, entities and other obstacles.
        /// </summary>
        private readonly bool _bounce;

        public HitObstacleResult(HumanAgentData data, bool bounce)
        {
            AgentData = data;
            // Set the same way as the base constructor would set it, since this constructor does
            // not chain to it.
            _bounce = bounce;
        }

        public override void Execute()
        {
            // Clears the flag the obstacle callbacks set, so another hit can be detected.
            AgentData.Combat.HitDetected = false;

            if (AgentData.Combat.Action == CombatAction.Special)
            {
                // An obstacle hit interrupts a running special action before bouncing or idling.
                AgentData.Combat.SpecificCombat.GetHandler<SpecialActionHandler>(CombatAction.Special).Interrupt();
            }
            if (_bounce)
            {
                // Only the bounce case plays the impact reaction; it runs after any special action
                // has been interrupted above.
                AgentData.Combat.SpecificCombat.GetHandler<MainAttackImpactHandler>(CombatAction.AttackImpact)
                    .StartImpact();
            }
            else
            {
                AgentData.Combat.SpecificCombat.GetHandler<IIdleActionHandler>(CombatAction.Idle).SetIdle();
            }
        }

        public override int Priority
        {
            get { return 0; }
        }
    }

    internal class DealtImpactOnBlockHitResult : AgentHitResultAction
    {
        public DealtImpactOnBlockHitResult(HumanAgentData agent) : base(agent)
        {
        }

        public override void Execute()
        {
            // The weapon-specific combat of the attacker decides how to react when its blow lands
            // on a block.
            AgentData.Combat.SpecificCombat.DealtImpactOnBlock();
        }

        public override int Priority
        {
            get { return 5; }
        }
    }

    internal class DealtImpactOnArmorHitResult : AgentHitResultAction
    {
        public DealtImpactOnArmorHitResult(HumanAgentData agentData) : base(agentData)
        {
        }

        public override void Execute()
        {
            // Same as the block case, but for a blow that landed on armour.
            AgentData.Combat.SpecificCombat.DealtImpactOnArmor();
        }

        public override int Priority
        {
            get { return 5; }
        }
    }

    internal class ReceivedBlockHitResult : AgentHitResultAction
    {
        private readonly int _hitAngle;
        /// <summary>
        /// Passed through unchanged; its range is decided by ReceivedBlockHit.
        /// </summary>
        private readonly float _blockQuality;

        private readonly Vector3 _position;

        public ReceivedBlockHitResult(HumanAgentData agentData, int hitAngle, float blockQuality, Vector3 position)
            : base(agentData)
        {
            _blockQuality = blockQuality;
            _hitAngle = hitAngle;
            _position = position;
        }

        public override void Execute()
        {
            // Arguments go in the order angle, quality, position, which differs from the order
            // they are assigned in the constructor.
            AgentData.Combat.SpecificCombat.ReceivedBlockHit(_hitAngle, _blockQuality, _position);
        }

        public override int Priority
        {
            get { return 5; }
        }
    }


    internal class ReceivedDeathHitResult : AgentHitResultAction
    {
        /// <summary>
        /// Handed unchanged to HumanAgentData.Die, together with the flag.
        /// </summary>
        private readonly AgentAction _deathAnim;

        public ReceivedDeathHitResult(HumanAgentData agentData, AgentAction action) : base(agentData)
        {
            _deathAnim = action;
        }

        public override void Execute()
        {
            // The second argument is passed as true; its meaning lies in HumanAgentData.Die.
            AgentData.Die(_deathAnim, true);
        }

        public override int Priority
        {
            get { return 10; }
        }
    }

    internal class ReceivedBodyHitMeleeResult : AgentHitResultAction
    {
        /// <summary>
        /// Raw damage, forwarded unchanged with the reaction animation to the target's
        /// weapon-specific combat.
        /// </summary>
        private readonly int _damage;
        private readonly AgentAction _action;

        public ReceivedBodyHitMeleeResult(HumanAgentData targetData, int damage, AgentAction action)
            : base(targetData)
        {
            _damage = damage;
            _action = action;
        }

        public override void Execute()
        {
            AgentData.Combat.SpecificCombat.ReceivedDamageHit(_damage, _action);
        }

        public override int Priority
        {
            get { return 9; }
        }
    }

    internal class ReceivedImpactOnWeaponclashHitResult : AgentHitResultAction
    {
        public ReceivedImpactOnWeaponclashHitResult(HumanAgentData targetData) : base(targetData)
        {
        }

        public override void Execute()
        {
            // Called on the agent whose weapon was struck in a weapon clash.
            AgentData.Combat.SpecificCombat.ReceivedImpactOnWeaponclash();
        }

        public override int Priority
        {
            get { return 5; }
        }
    }

    internal class ShieldBrokenHitResult : AgentHitResultAction
    {
        public ShieldBrokenHitResult(HumanAgentData agentData) : base(agentData)
        {
        }

        public override void Execute()
        {
            var shield = AgentData.Inventory.ShieldEquipped;
            if (shield != null)
            {
                // The broken shield is removed before the stagger starts.
                AgentData.Inventory.RemoveItem(shield);
            }
            // Same stagger call as WallKnockbackHitResult except the second argument, 0 here and
            // 0.5 there. The push goes against the agent's own facing, so the agent is driven
            // backward.
            AgentData.Combat.SpecificCombat.GetHandler<MainBashStaggerHandler>(CombatAction.BashedStagger)
                .StartStagger(0.64f, 0f, -AgentData.Agent.Position.Forward.Normalize());
        }

        public override int Priority
        {
            get { return 8; }
        }
    }

    internal class WallKnockbackHitResult : AgentHitResultAction
    {
        public WallKnockbackHitResult(HumanAgentData agentData) : base(agentData)
        {
        }

        public override void Execute()
        {
            // When any link is null the call is skipped, and the unary minus on a null direction
            // gives null, so the direction falls back to Vector3.Zero.
            AgentData?.Combat?.SpecificCombat?.GetHandler<MainBashStaggerHandler>(CombatAction.BashedStagger)
                ?.StartStagger(0.64f, 0.5f, -AgentData?.Agent?.Position.Forward.Normalize() ?? Vector3.Zero);
        }

        public override int Priority
        {
            get { return 8; }
        }
    }

    internal class DealtImpactOnParryHitResult : AgentHitResultAction
    {
        public DealtImpactOnParryHitResult(HumanAgentData agentData) : base(agentData)
        {
        }

        public override void Execute()
        {
            // Runs on the attacker whose blow was parried; ReceivedParryHitResult covers the
            // defender.
            AgentData.Combat.SpecificCombat.GetHandler<MainParriedHandler>(CombatAction.Parried).StartParried();
        }

        public override int Priority
        {
            get { return 5; }
        }
    }

    internal class ReceivedParryHitResult : AgentHitResultAction
    {
        public ReceivedParryHitResult(HumanAgentData agentData) : base(agentData)
        {
        }

        public override void Execute()
        {
            // Runs on the defender and tells its parry handler that the parry succeeded.
            AgentData.Combat.SpecificCombat.GetHandler<MainParryHandler>(CombatAction.Parry).ParrySucceed();
        }

        public override int Priority
        {
            get { return 5; }
        }
    }

    internal class ReceivedDefenseStaggerHitResult : AgentHitResultAction
    {
        /// <summary>
        /// Set only in the constructor and forwarded unchanged to the defend-stagger handler.
        /// </summary>
        private int _angle;

        public ReceivedDefenseStaggerHitResult(HumanAgentData agentData, int angle) : base(agentData)
        {
            _angle = angle;
        }

        public override void Execute()
        {
            AgentData.Combat.SpecificCombat.GetHandler<MainShieldStaggeringHandler>(CombatAction.DefendStagger)
                .StartStagger(_angle);
        }

        public override int Priority
        {
            get { return 5; }
        }
    }

    internal class ShieldBlockHitResult : AgentHitResultAction
    {
        private int _angle;

        public ShieldBlockHitResult(HumanAgentData agentData, int angle) : base(agentData)
        {
            _angle = angle;
        }

        public override void Execute()
        {
            // The hit angle goes to the shield block impact handler, so the reaction matches the
            // side the blow came from.
            AgentData.Combat.SpecificCombat.GetHandler<MainShieldBlockImpactHandler>(CombatAction.ShieldBlockImpact)
                .StartBlock(_angle);
        }

        public override int Priority
        {
            get { return 5; }
        }
    }

    internal class DealtDamageHitResult : AgentHitResultAction
    {
        /// <summary>
        /// Computed once in the constructor; Execute uses the stored value even if either agent has
        /// moved since.
        /// </summary>
        private Vector3 _directionToPush;
        /// <summary>
        /// The struck agent, while AgentData is the attacker. OnDamageDealt receives the whole
        /// result and can read these properties.
        /// </summary>
        public HumanAgentData TargetData { get; private set; }
        public int Damage { get; private set; }
        public float Progress { get; private set; }
        public MeleeWeaponImpactType ImpactType { get; private set; }
        public float PercentageOfWeaponLength { get; private set; }

        public DealtDamageHitResult(HumanAgentData originData, HumanAgentData targetData, int damage,
            float percentageOfWeaponLength)
            : base(originData)
        {
            // Must be assigned before DirectionToPush runs at the end of the constructor, because
            // that method reads the target's position.
            TargetData = targetData;
            Damage = damage;
            // Attack progress on channel 1 is captured when the result is created, not when it
            // executes.
            Progress = originData.Agent.GetActionProgress(1);
            // Read from the attacker's melee weapon at creation time.
            ImpactType = originData.Inventory.MeleeWeapon.ImpactType;
            PercentageOfWeaponLength = percentageOfWeaponLength;
            // The push direction is fixed at creation, from positions at that moment.
            _directionToPush = DirectionToPush();
        }

        public override void Execute()
        {
            // Knockback grows linearly with damage. With Damage 50 the added velocity is
            // direction*2 + Up; with 25 it is half that.
            TargetData.Agent.Velocity += (_directionToPush * 2f + Vector3.Up) * Damage / 50f;

            // The target's velocity is changed before the attacker's combat is told about the
            // damage.
            AgentData.Combat.SpecificCombat.OnDamageDealt(this);
        }

        private Vector3 DirectionToPush()
        {
            // The attacker's current swing angle; it decides between the straight push and the
            // angled push below.
            int angle = AgentData.Combat.Angle;
            // Points from attacker to target and is not normalized. It is used as the straight
            // push in the thrust case, or as the facing direction below.
            Vector3 res = (TargetData.Agent.Position.Translation - AgentData.Agent.Position.Translation);
            // Thrusts and swings at angle 0 or 180 push straight from attacker to target.
            if (AgentData.Combat.SpecificCombat.AttackType == WeaponAttackType.Thrust || angle == 0 || angle == 180)
                return res.Normalize();

            //th attack direction
            float x = -Mathf.Sin(Mathf.Radians(angle));
            // For a swing at 90° x is -1, giving (-1, 2, 0). At 270° x is 1, giving (1, 0, 0). The
            // result is turned into world space in a frame facing the target, and is not
            // normalized.
            var thAttackDirection = new Vector3(x, 1f - x, 0f);

            // Builds a frame at the attacker that faces the target, so the local vector is read
            // relative to the line of attack.
            Transform targetFacingTransform = AgentData.Agent.Position.LookTo(res);

            // Maps the local vector into world space. For example, at angle 45 x is about -0.707,
            // giving a local vector of about (-0.707, 1.707, 0) before the mapping.
            return targetFacingTransform.ParentDir(thAttackDirection);
        }

        public override int Priority
        {
            get { return 5; }
        }
    }
}
