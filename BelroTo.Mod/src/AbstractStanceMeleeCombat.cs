using System;
using BelroTo.Mod.GameModes;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod {
    /// <summary>
    /// Base class for all <see cref="AbstractAgentCombat"/>s that use a weapon stance such as <see cref="MainCombatStance"/>.
    /// </summary>
    /// <typeparam name="TCombatSystem">Type of the <see cref="AbstractStanceCombatSystem{TAgentCombat,TMeleeHitProcessor,TRangedHitProcessor,TWeaponSystem,TStance}"/> used by this <see cref="AbstractAgentCombat"/>.</typeparam>
    /// <typeparam name="TWeaponSystem">Same as <see cref="AbstractStanceCombatSystem{TAgentCombat,TMeleeHitProcessor,TRangedHitProcessor,TWeaponSystem,TStance}"/>, to avoid verbose code.</typeparam>
    /// <typeparam name="TStance">Same as <see cref="AbstractStanceCombatSystem{TAgentCombat,TMeleeHitProcessor,TRangedHitProcessor,TWeaponSystem,TStance}"/>, to avoid verbose code.</typeparam>
    /// <typeparam name="TAgentCombat">Type of the base class.</typeparam>
    /// <typeparam name="TMeleeHitProcessor">Same as <see cref="AbstractStanceCombatSystem{TAgentCombat,TMeleeHitProcessor,TRangedHitProcessor,TWeaponSystem,TStance}"/>, to avoid verbose code.</typeparam>
    /// <typeparam name="TRangedHitProcessor">Same as <see cref="AbstractStanceCombatSystem{TAgentCombat,TMeleeHitProcessor,TRangedHitProcessor,TWeaponSystem,TStance}"/>, to avoid verbose code.</typeparam>
    internal abstract class AbstractStanceMeleeCombat<TCombatSystem, TWeaponSystem, TStance, TAgentCombat, TMeleeHitProcessor, TRangedHitProcessor>
        : AbstractWeaponSpecificCombat<TCombatSystem, TWeaponSystem, TAgentCombat, TMeleeHitProcessor, TRangedHitProcessor>
        where TCombatSystem : AbstractStanceCombatSystem<TAgentCombat, TMeleeHitProcessor, TRangedHitProcessor, TWeaponSystem,
            TCombatSystem, TStance>
        where TWeaponSystem : AbstractWeaponSystem, new()
        where TStance : WeaponStance
        where TAgentCombat : AbstractStanceMeleeCombat<TCombatSystem, TWeaponSystem, TStance, TAgentCombat, TMeleeHitProcessor,
            TRangedHitProcessor>
        where TMeleeHitProcessor : MeleeHitProcessor
        where TRangedHitProcessor : RangedHitProcessor {
        /// <summary>
        /// We need to save this because AlternativeUsage actions don't exist for attacks and this can be used to create a new attack.
        /// </summary>
        public TStance NextStance;
        /// <summary>
        /// Stance the current attack, block or stance switch runs on. The idle handler sets it to
        /// null, so handlers that cast it expect a non-idle action.
        /// </summary>
        public TStance Stance;

        public AbstractStanceMeleeCombat(Agent agent) : base(agent) {
        }

        /// <summary>
        /// The mouse state flags are dropped before the base class sees them, so the mouse never
        /// reaches the weapon-specific input as a block.
        /// </summary>
        public override AgentControlFlags UpdateWeaponSpecificInput(AgentControlFlags flags) {
            // Remove block-related flags.
            flags &= ~AgentControlFlags.LeftMouseState;
            flags &= ~AgentControlFlags.RightMouseState;

            return base.UpdateWeaponSpecificInput(flags);
        }

        /// <summary>
        /// Collisions are turned off first so the weapon stops dealing hits once its wielder has
        /// been hit.
        /// </summary>
        protected override void ReceivedDamageHitInternal(int damage, AgentAction action) {
            SetCollisions(false, false);

            // A stance switch cut short by damage is completed to NextStance, so Stance never
            // stays half-changed.
            if (Action == CombatAction.StanceSwitch)
                GetHandler<IStanceSwitchHandler<TStance>>(CombatAction.StanceSwitch).FinishStanceChange(NextStance);

            ReceivedDamageHit(damage, action);
        }

        // ReSharper disable once ParameterHidesMember
        protected override void ReceiveBlockHitInternal(int hitAngle, float blockQuality, Vector3 position) {
            // As with damage, a stance switch interrupted by a block is finished before the block
            // impact plays.
            if (Action == CombatAction.StanceSwitch)
                GetHandler<IStanceSwitchHandler<TStance>>(CombatAction.StanceSwitch).FinishStanceChange(NextStance);
            SetCollisions(false, false);

            // The agent is turned toward the blocked hit on the horizontal plane only. The Z of
            // the look direction is dropped before normalizing.
            Transform dir       = Agent.Position.LookAt(position);
            Agent.LookDir = new Vector3(dir.Forward.X, dir.Forward.Y).Normalize();

            GetHandler<IDefendImpactHandler>(CombatAction.Block).ImpactOnBlock();
        }
    }
}
