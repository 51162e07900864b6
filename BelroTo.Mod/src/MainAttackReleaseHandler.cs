    /*
     * Drives the release phase of a melee attack, from leaving the readied pose until the swing is
     * done. StartReleasing works out stab and overhead angles, drains stamina, plays the release
     * animation at the weapon's attack speed, clears HitDetected and turns weapon collisions on.
     * Each Update lowers GlancingFactor near the end of a stab, saves the grip bone pose to
     * Combat, and hands over to the return handler at full progress. UpdateVisualCombat plays the
     * return animation once the release animation ends, with its speed scaled by the last block
     * result. When ShowHitMarkers is set, grip sweeps and markers along the blade are drawn.
     */
    using System;
    using System.Linq;
    using BelroTo.Mod.Battlegrounds.Logic;
    using BelroTo.Mod.GameModes;
    using BelroTo.Sdk.Internals;
    using BelroTo.Sdk.Logging;
namespace BelroTo.Mod {

    /// <summary>
    /// Performs the releasing phase when the player holds a key to prepare an attack.
    /// </summary>
    /// <seealso cref="AttackReadyHandler"/>
    /// <seealso cref="AttackReleaseHandler"/>
    /// <seealso cref="AttackReturnHandler"/>
    /// <seealso cref="AttackImpactHandler"/>
    /// <seealso cref="MainStanceSwitchHandler"/>
    /// <seealso cref="MainStanceHoldHandler"/>
    /// <seealso cref="MainStanceHurtHandler"/>
    internal class MainAttackReleaseHandler : AbstractMainCombatActionHandler {
        /// <summary>
        /// Multiplier for a hit in this swing: 1 for most of the release, reduced late in a stab by
        /// Update and reset to 1 by each StartReleasing.
        /// </summary>
        public float GlancingFactor = 1;
        private static EpicLogger Logger = new EpicLogger(typeof(MainAttackReleaseHandler));
        /// <summary>
        /// Counters that make each marker name unique, so every new marker gets its own name.
        /// </summary>
        private static int hitMarkerIndex = 0, bladeMarkerIndex = 0;
        /// <summary>
        /// Attack angles that mark a stab and an overhead; both are compared with a tolerance of
        /// 0.1 degrees.
        /// </summary>
        private const float STAB_ANGLE = 135;
        private const float OVERHEAD_ANGLE = 0;
        private static bool ShowHitMarkers { get; set; } = false;
        /// <summary>
        /// Grip pose from the previous frame, the start point of the next marker sweep.
        /// </summary>
        private static Transform oldGripPos = Transform.Identity;

        public MainAttackReleaseHandler(AbstractCombatSystem combatSystem) : base(combatSystem) {
        }

        public override void Update(float time) {

            // One-handed weapons can still redirect into a different attack in the first quarter
            // of the release by switching stance.
            if (WeaponType == WeaponType.OneHand && Progress < 0.25f && IntendedAction == CombatAction.AttackReady) {
                StanceSwitchHandler.StartChangeStance(CombatHelper.GetMoveByAngle<MainCombatAttackStance>(WeaponSystem.Attacks, IntendedAngle));
            }

            var angleOffset = Math.Abs(((MainCombatAttackStance)Stance).AttackAngle - STAB_ANGLE);

            // For a stab past 70% progress the factor falls linearly from 1 to 0.2. Example:
            // Progress 0.85 gives localProgress (1 - 0.85) / 0.3 = 0.5, so GlancingFactor = 0.2 +
            // 0.8 * 0.5 = 0.6.
            if (Progress > 0.7f && angleOffset < 0.1f) {
                var factor = 0.8f;
                var localProgress = (1 - Progress) / 0.3f;

                GlancingFactor = 0.2f + factor * localProgress;
            }

            if (ShowHitMarkers) {
                Transform bonePosition = Agent.GetBonePosition((int)Common.Common.Bones.RGrip);

                Shape shape = Assets.Get<Blueprint>("/mod/equipment/weapons/ranged/bow/arrows/arrow").GetBody(0).GetShape(0);

                Transform gripPosition = Agent.GetBonePosition((int)Common.Common.Bones.RGrip);

                SweepHit hit;
                // Sweeps the arrow shape from last frame's grip pose along the grip's movement,
                // against statics and agents, with a filter built from Agent.Id + 1, and marks any
                // body it hits.
                if (World.Scene.Sweep(shape, oldGripPos,
                    (gripPosition.Translation - oldGripPos.Translation).Normalize() * ((gripPosition.Translation - oldGripPos.Translation).Length()) + 2,
                    SweepFlags.Statics | SweepFlags.Agents,
                    PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.All, PhysicsQueryFlags.None, (uint)(Agent.Id + 1)),
                    out hit)) {
                    var body = hit.Entity.Get<AgentEntityData>().Bodies[hit.EntityBodyInstance];
                    Game.Message("Sweep!!!! Is hitbox: " + AgentEntityData.IsHitbox(body) + ", bone: " + AgentEntityData.GetBone(body));
                    Helper.ShowArrowAtPoint("hit" + hitMarkerIndex++, hit.Position, 0u, 1.25f);
                }
                oldGripPos = gripPosition;

                // Markers at the grip and at 20%, 40%, 60%, 80% and 100% of the weapon's effective
                // length along the grip's forward axis.
                Helper.ShowArrowAtPoint("a" + hitMarkerIndex++, bonePosition, 0u, 0.05f);
                Helper.ShowArrowAtPoint("b" + bladeMarkerIndex++, new Transform(bonePosition.Translation + bonePosition.Forward * Agent.Get<HumanAgentData>().Inventory.MeleeWeapon.EffectiveLength * 0.2f), 0u, 0.05f);
                Helper.ShowArrowAtPoint("b" + bladeMarkerIndex++, new Transform(bonePosition.Translation + bonePosition.Forward * Agent.Get<HumanAgentData>().Inventory.MeleeWeapon.EffectiveLength * 0.4f), 0u, 0.05f);
                Helper.ShowArrowAtPoint("b" + bladeMarkerIndex++, new Transform(bonePosition.Translation + bonePosition.Forward * Agent.Get<HumanAgentData>().Inventory.MeleeWeapon.EffectiveLength * 0.6f), 0u, 0.05f);
                Helper.ShowArrowAtPoint("b" + bladeMarkerIndex++, new Transform(bonePosition.Translation + bonePosition.Forward * Agent.Get<HumanAgentData>().Inventory.MeleeWeapon.EffectiveLength * 0.8f), 0u, 0.05f);
                Helper.ShowArrowAtPoint("b" + bladeMarkerIndex++, new Transform(bonePosition.Translation + bonePosition.Forward * Agent.Get<HumanAgentData>().Inventory.MeleeWeapon.EffectiveLength), 0u, 0.05f);

            }
            // Stores this frame's grip pose on Combat on every frame of the release, whether or
            // not markers are shown.
            Agent.Get<HumanAgentData>().Combat.SavedBonePosition = Agent.GetBonePosition((int)Common.Common.Bones.RGrip);
            // Update leaves the release only through StartReturning, once the animation has fully
            // played.
            if (Progress >= 1f) {
                AttackReturnHandler.StartReturning();
            }
        }

        public void StartReleasing() {
            var currentStance = (MainCombatAttackStance)Stance;

            // Stabs and overheads only count for one-handed and two-handed weapons; other weapon
            // types keep full speed at these angles.
            var isStabbing = (Combat.WeaponType == WeaponType.OneHand || Combat.WeaponType == WeaponType.TwoHand) &&
                Math.Abs(currentStance.AttackAngle - STAB_ANGLE) < 0.1f;
            var isOverhead = (Combat.WeaponType == WeaponType.OneHand || Combat.WeaponType == WeaponType.TwoHand)
                && Math.Abs(currentStance.AttackAngle - OVERHEAD_ANGLE) < 0.1f;

            // Reset here so the lower factor from a previous stab does not carry into this swing.
            GlancingFactor = 1;
            PropsHelper.RemoveArrow(null);

            BelroTo.Game.LogicCombat.CombatEvents.InvokeAgentReleasedAttack(Agent);

            Stamina.DrainStaminaCheck(MainCombatSystem.AttackReleaseStaminaDrain, true, false);

            InActiveAttack = true;

            // Stabs and overheads play 10% slower. Example: an attack speed of 1.2 gives 1.08 for
            // a stab and 1.2 for a side swing.
            var actionSpeed = CombatHelper.CalcMeleeAttackSpeed(Agent.Get<HumanAgentData>()) * ((isStabbing || isOverhead) ? 0.9f : 1f);

            Agent.PlayAction(1, currentStance.ReleaseAction, AgentActionNetworkMode.Always, actionSpeed, 1f);

            Agent.Get<HumanAgentData>().MovementVisual.TryToPlayLbAnimation(Agent, currentStance.ReleaseLBAnimation, actionSpeed);

            Agent.Get<HumanAgentData>().Combat.SavedBonePosition = Agent.GetBonePosition((int)Common.Common.Bones.RGrip);

            Action = CombatAction.AttackRelease;
            // Cleared for each new swing; the return handler reads it to let a two-handed stab
            // that hit recover early.
            Agent.Get<HumanAgentData>().Combat.HitDetected = false;

            SetSpeedModifier(0.9f);
            // Weapon collisions are only on during the release; impact, return and idle turn them
            // off again.
            SetCollisions(true, true);

            if (ShowHitMarkers) {
                oldGripPos = Agent.GetBonePosition((int)Common.Common.Bones.RGrip);

                Helper.ShowArrowAtPoint("a" + hitMarkerIndex++, oldGripPos, 0u, 0.05f);
                Helper.ShowArrowAtPoint("b" + bladeMarkerIndex++, new Transform(oldGripPos.Translation + oldGripPos.Forward * Agent.Get<HumanAgentData>().Inventory.MeleeWeapon.EffectiveLength * 0.2f), 0u, 0.05f);
                Helper.ShowArrowAtPoint("b" + bladeMarkerIndex++, new Transform(oldGripPos.Translation + oldGripPos.Forward * Agent.Get<HumanAgentData>().Inventory.MeleeWeapon.EffectiveLength * 0.4f), 0u, 0.05f);
                Helper.ShowArrowAtPoint("b" + bladeMarkerIndex++, new Transform(oldGripPos.Translation + oldGripPos.Forward * Agent.Get<HumanAgentData>().Inventory.MeleeWeapon.EffectiveLength * 0.6f), 0u, 0.05f);
                Helper.ShowArrowAtPoint("b" + bladeMarkerIndex++, new Transform(oldGripPos.Translation + oldGripPos.Forward * Agent.Get<HumanAgentData>().Inventory.MeleeWeapon.EffectiveLength * 0.8f), 0u, 0.05f);
                Helper.ShowArrowAtPoint("b" + bladeMarkerIndex++, new Transform(oldGripPos.Translation + oldGripPos.Forward * Agent.Get<HumanAgentData>().Inventory.MeleeWeapon.EffectiveLength), 0u, 0.05f);
            }
        }

        /// <summary>
        /// Replays the release LB animation at the speed channel 1 is already running at, so both
        /// stay in step.
        /// </summary>
        public override void OnActionChangedNetwork() {
            var currentStance = (MainCombatAttackStance)Stance;
            Agent.Get<HumanAgentData>().MovementVisual.TryToPlayLbAnimation(Agent, currentStance.ReleaseLBAnimation, Agent.GetActionSpeed(1));
        }

        public override void UpdateVisualCombat() {

            // Once the release animation is done, this moves on to the return itself instead of
            // waiting for Update.
            if (Agent.GetActionProgress(1) >= 1) {
                var currentStance = (MainCombatAttackStance)Stance;

                float actionSpeed = Agent.GetActionSpeed(1);
                // The last block result scales the return speed: 1.2 becomes 0.8 after a bad block
                // and 1.8 after a good one.
                switch (Combat.PreviousBlockState) {
                    case MainAgentCombat.BlockState.Bad:
                        actionSpeed /= 1.5f;
                        break;
                    case MainAgentCombat.BlockState.Good:
                        actionSpeed *= 1.5f;
                        break;
                }
                // Reset so the block result only affects one return.
                Combat.PreviousBlockState = MainAgentCombat.BlockState.None;

                Agent.PlayAction(1, currentStance.ReturnAction, AgentActionNetworkMode.Predicted, actionSpeed);

                Action = CombatAction.AttackReturn;
                // Calls the return handler's OnActionChangedNetwork, which clears InActiveAttack
                // and starts the return LB animation.
                GetHandler(Action).OnActionChangedNetwork();
            }
        }
    }
}
