/*
 * Tracks the combat state of one agent for the MainShield combat type. It maps the animation the
 * agent is playing to a CombatAction, bends chosen bones while a shield block is raised or held,
 * and removes the idle handler's rotated shield on teardown. SetActionByAnimation sets Action.
 * UseLocalBendingRotations reads Action to decide whether GetTargetBoneRotation uses the block
 * move's aim bone tables or falls back to the base class.
 */
using System;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class MainShieldAgentCombat : MainAgentCombat
    {
        /// <summary>
        /// Largest bend angle used. Angles past ±1 are clamped, and dividing by this limit turns
        /// the angle into a blend weight from 0 to 1.
        /// </summary>
        private const float BendingLimit = 1f;

        public MainShieldAgentCombat(Agent agent) : base(agent)
        {
            // When Gamemode.SupressAnimationsForBarracks() returns true, the idle handler is put
            // straight into its idle state as this combat object is created.
            if (Gamemode.SupressAnimationsForBarracks())
            {
                GetHandler<MainIdleHandler>(CombatAction.Idle).SetIdle();
            }
        }

        /// <summary>
        /// The checks run in a fixed order and the first match wins. Shield block or stance
        /// animations are checked first, depending on the right-mouse move, then defend staggers,
        /// then the base class mapping.
        /// </summary>
        public override void SetActionByAnimation(AgentAction animation)
        {
            if (WeaponSystem.RightMouseMove == MainCombatMoveType.ShieldBlock)
            {
                // Assumes the first right-mouse action is a MainShieldBlockMove whenever the move
                // type is ShieldBlock. Any other type in that slot throws InvalidCastException.
                MainShieldBlockMove blockMove = (MainShieldBlockMove) WeaponSystem.RightMouseActions[0];
                if (animation == blockMove.Holding)
                {
                    Action = CombatAction.ShieldBlockHold;
                    return;
                }
                if (animation == blockMove.Raising)
                {
                    Action = CombatAction.ShieldBlockRaise;
                    return;
                }
                // An animation counts as a block impact if it is the Impact of any entry in
                // Blocks.
                if (blockMove.Blocks.Any(combatBlock => combatBlock.Impact == animation))
                {
                    Action = CombatAction.ShieldBlockImpact;
                    return;
                }
            }
            else if (WeaponSystem.RightMouseMove == MainCombatMoveType.DefensiveStance)
            {
                // Cast requires every right-mouse action to be a MainCombatStance. Switch
                // animations are searched before hold animations, so an animation used as both
                // resolves to StanceSwitch.
                MainCombatStance stance =
                    WeaponSystem.RightMouseActions.Cast<MainCombatStance>().FirstOrDefault(x => x.SwitchAction == animation);
                if (stance != null)
                {
                    NextStance = stance;
                    Action = CombatAction.StanceSwitch;
                    return;
                }
                stance =
                    WeaponSystem.RightMouseActions.Cast<MainCombatStance>().FirstOrDefault(x => x.HoldAction == animation);
                if (stance != null)
                {
                    // Reaching a hold animation makes that stance current and clears any pending
                    // NextStance.
                    Stance = stance;
                    NextStance = null;
                    Action = CombatAction.StanceHold;
                    return;
                }
            }
            // Checked whatever the right-mouse move type is, so defend staggers are recognised
            // even when no block or stance animation matched.
            if (WeaponSystem.DefendStaggers.Any(block => block.Impact == animation))
            {
                Action = CombatAction.DefendStagger;
                return;
            }
            base.SetActionByAnimation(animation);
        }


        public override bool UseLocalBendingRotations
        {
            get
            {
                // True only while the right-mouse move is ShieldBlock and the action is raising or
                // holding the block. Block impacts and all other actions use the base rotations.
                return WeaponSystem.RightMouseMove == MainCombatMoveType.ShieldBlock &&
                       (Action == CombatAction.ShieldBlockHold || Action == CombatAction.ShieldBlockRaise);
            }
        }

        /// <summary>
        /// Positive angles blend toward AimUpBones; zero and negative angles blend toward
        /// AimDownBones. Bones missing from the chosen table stay at identity. Example: angle 0.4
        /// gives weight 0.4 of the up rotation, 2.5 is clamped to 1 and gives the full up rotation,
        /// and -0.3 gives weight 0.3 of the down rotation.
        /// </summary>
        public override Quaternion GetTargetBoneRotation(int bone, float angle)
        {
            if (!UseLocalBendingRotations)
            {
                return base.GetTargetBoneRotation(bone, angle);
            }
            // Same cast as in SetActionByAnimation. Reached only when UseLocalBendingRotations
            // holds, so the move type is known to be ShieldBlock here.
            MainShieldBlockMove blockMove = (MainShieldBlockMove)WeaponSystem.RightMouseActions[0];
            Quaternion outVal;
            if (angle > 0f)
            {
                angle = Math.Min(angle, BendingLimit); 
                if (blockMove.AimUpBones.TryGetValue(bone, out outVal))
                {
                    return Quaternion.Identity.NLerp(outVal, angle / BendingLimit);
                }
                return Quaternion.Identity;
            }
            else
            {
                // Clamped at -1, and negating the angle keeps the weight positive. An angle of
                // exactly 0 arrives here with weight 0.
                angle = Math.Max(angle, -BendingLimit);
                if (blockMove.AimDownBones.TryGetValue(bone, out outVal))
                {
                    return Quaternion.Identity.NLerp(outVal, -angle / BendingLimit);
                }
                return Quaternion.Identity;
            }
        }

        /// <summary>
        /// Base cleanup runs first. After that, the rotated shield is removed only if the idle
        /// handler still holds a model id other than EntityModelId.Invalid.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            if (GetHandler<MainIdleHandler>(CombatAction.Idle).rotated_shield_id != EntityModelId.Invalid)
            {
                GetHandler<MainIdleHandler>(CombatAction.Idle).RemoveRotatedShield();
            }
        }

        public override CombatType SpecificCombatType
        {
            get
            {
                return CombatType.MainShield;
            }
        }

        public override MainCombatSystem CombatSystem
        {
            get
            {
                // Returns the system instance stored in WeaponData.MainShieldCombatSystem.
                return WeaponData.MainShieldCombatSystem;
            }
        }

    }
}
