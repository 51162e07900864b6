/*
 * Static combat helpers with no shared state. They cover angle arithmetic in whole degrees on a
 * circle that wraps at 360, picking moves and stances from an input angle, sampling sweet-spot
 * curves and animation times, composing bone transforms, and attack speed and strength formulas.
 * Angles from GetInputAngle are the degrees that BetweenAngles, GetMoveByAngle,
 * GetDirectionPercentage and Invert expect. The attack speed methods multiply a skill-based base
 * value by the encumbrance and stamina factors defined further down.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Common = BelroTo.Common.Common;
using System.Xml.Serialization;
using BelroTo.Common;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds;
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Melee;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged;
using Vector2 = BelroTo.Sdk.Internals.Vector2;
using Math = System.Math;
using Vector3 = BelroTo.Sdk.Internals.Vector3;

namespace BelroTo.Mod
{
    static class CombatHelper
    {
        public const int MovementChannel = 0;
        public const int AttackChannel = 1;

        public static bool IsAttackingAction(this CombatAction action)
        {
            return action == CombatAction.AttackReady || action == CombatAction.AttackRelease;
        }
        
        /// <summary>
        /// Stance switching, stance holding and parrying count as defending here, so callers that
        /// branch on defence treat them like a raised guard.
        /// </summary>
        public static bool IsDefendingAction(this CombatAction action)
        {
            return action == CombatAction.DefendRaise
                   || action == CombatAction.DefendKeep
                   || action == CombatAction.StanceSwitch
                   || action == CombatAction.StanceHold
                   || action == CombatAction.Parry;
        }

        public static int AdjustBlockAngleToDiscrete(int angle)
        {
            return angle;
        }
        
        /// <summary>
        /// Gives the shorter way round the circle for inputs in 0..360; for example a=350, b=10
        /// gives a raw difference of 340, which becomes 20.
        /// </summary>
        public static int GetAngleDifference(int a, int b)
        {
            int diff = Math.Abs(a - b);
            if (diff > 180)
                return 360 - diff;
            return diff;
        }

        public static int GetInputAngle(float angle)
        {
            // Multiplies by 180/π, so a value in radians becomes degrees, and the cast truncates
            // toward zero; for example 1.0 becomes 57.
            return (int)(angle * 57.29577951308232);
        }

        public static int GetInputAngle(Vector2 angle)
        {
            return GetInputAngle(MathHelper.GetAngle(angle));
        }

        /// <summary>
        /// Maps an angle to its position inside a move's arc, from 0 at DegreeStart to 1 at
        /// DegreeEnd. An arc that wraps past 0 is split so that each side of 0 gets half the
        /// output. For example, with start 300 and end 60, an angle of 330 gives 0.25 and an angle
        /// of 30 gives 0.75.
        /// </summary>
        public static float GetDirectionPercentage(int angle, StanceCombatAngle move)
        {
            if (move.DegreeStart > move.DegreeEnd)
            {
                if (angle >= move.DegreeStart)
                    return Rescale(angle, move.DegreeStart, 360, 0, 0.5f);
                return Rescale(angle, 0, move.DegreeEnd, .5f, 1);
            }
            return Rescale(angle, move.DegreeStart, move.DegreeEnd, 0, 1);
        }

        public static float Rescale(float value, float minBefore, float maxBefore, float minAfter, float maxAfter, bool cap = true)
        {
            // Linear map of value from [minBefore, maxBefore] onto [minAfter, maxAfter]; for
            // example 5 in [0,10] mapped to [0,1] gives 0.5. Equal before-bounds divide by zero.
            float after = (((value - minBefore)*(maxAfter - minAfter))/(maxBefore - minBefore)) + minAfter;
            if (!cap)
                return after;
            // The clamp assumes maxAfter is not below minAfter.
            if (after > maxAfter)
                return maxAfter;
            if (after < minAfter)
                return minAfter;
            return after;
        }
        
        public static bool BetweenAngles(float checkAngle, float angleStart, float angleEnd)
        {
            // Inclusive at both ends. When start exceeds end, the range wraps through 0; for
            // example start 300, end 60 accepts 10 and 330 but rejects 100. When start equals end,
            // neither branch matches, so the result is false.
            if ((angleStart < angleEnd && checkAngle >= angleStart && checkAngle <= angleEnd) ||
                (angleStart > angleEnd && (checkAngle >= angleStart || checkAngle <= angleEnd)))
                return true;
            return false;
        }

        public static TCombatAngle GetMoveByAngle<TCombatAngle>(List<TCombatAngle> angles, int angle) where TCombatAngle : CombatMove
        {
            // Returns the first move in list order whose arc contains the angle. If no arc
            // matches, the result is default, which is null for these reference types.
            return angles.FirstOrDefault(combatAngle =>
                BetweenAngles(angle, combatAngle.DegreeStart, combatAngle.DegreeEnd));
        }

        public static WeaponStance GetStanceRelativeToStance(WeaponType weaponType, WeaponStance stance, int angle)
        {
            // Starts from the current stance and the worst possible difference. The current stance
            // is kept unless another stance lies within 90 degrees of the requested direction. The
            // strict less-than keeps the earlier stance on ties.
            WeaponStance prevStance = stance;
            float prevDiff = 360;
            foreach (WeaponStance weaponStance in WeaponData.Weapons[weaponType].Stances.Where(weaponStance => weaponStance != stance))
            {
                // The candidate's direction is measured from the current stance's position to the
                // candidate's position.
                float diff = GeomHelper.AngleDifference(
                    Mathf.Degrees(GeomHelper.Get2DAngleFromY(weaponStance.Position - stance.Position)), angle);
                if (diff < prevDiff)
                {
                    prevDiff = diff;
                    prevStance = weaponStance;
                }
            }
            return prevDiff <= 90 ? prevStance : stance;
        }

        public static WeaponStance GetStanceRelativeToPoint<TStance>(List<TStance> stances, TStance stance, Vector2 point, int angle) where TStance : WeaponStance
        {
            TStance prevStance = stance;
            float prevDiff = 360;
            foreach (TStance weaponStance in stances.Where(weaponStance => weaponStance != stance))
            {
                // Same selection as GetStanceRelativeToStance, but directions are measured from an
                // arbitrary point over the given list rather than the weapon's stance table.
                float diff = GeomHelper.AngleDifference(
                    Mathf.Degrees(GeomHelper.Get2DAngleFromY(weaponStance.Position - point)), angle);
                if (diff < prevDiff)
                {
                    prevDiff = diff;
                    prevStance = weaponStance;
                }
            }
            return prevDiff <= 90 ? prevStance : stance;
        }
        
        public static TStance GetMainStanceRelativeToPoint<TStance>(List<TStance> stances, TStance stance, Vector2 point, int angle, bool returnSame = false) where TStance : MainCombatStance
        {
            TStance prevStance = stance;
            float prevDiff = 360;
            // With returnSame set, the current stance also competes, so it can win outright when
            // its own input position is the closest match.
            foreach (TStance candidate in stances.Where(candidate => returnSame || candidate != stance))
            {
                float diff = GeomHelper.AngleDifference(
                    Mathf.Degrees(GeomHelper.Get2DAngleFromY(candidate.InputPosition - point)), angle);
                if (diff < prevDiff)
                {
                    prevDiff = diff;
                    prevStance = candidate;
                }
            }
            return prevDiff <= 90 ? prevStance : stance;
        }

        public static int Invert(int angle, bool x = true, bool y = true)
        {
            // -1 passes through unchanged as a no-angle value.
            if (angle == -1)
                return -1;
            if (x)
            {
                // Mirrors across the vertical axis; 0 becomes 360, which the check folds back to
                // 0.
                angle = 360 - angle;
                if (angle > 359)
                    angle -= 360;
            }
            if (y)
            {
                // Mirrors across the horizontal axis; for example 30 gives 510, which folds to
                // 150. With both flags set, 30 becomes 330 and then 210.
                angle = 360 + (180 - angle);
                if (angle > 359)
                    angle -= 360;
                if (angle < 0)
                    angle += 360;
            }
            return angle;
        }

        public static float CalculateSweetSpotPercentage(float attackProgress, float animPeakStart, float animPeakMiddle, float animPeakEnd)
        {
            float sweetSpotPercentage;

            const float spotEndStartFactor = 0.85f;
            const float spotStartEndFactor = 0.85f;
            const float spotMid = 1;
            
            // Splits progress into four segments at the peak marks, which must be in ascending
            // order. The endpoint values passed rise from 0 to 0.85, then to 1 at the middle, fall
            // back to 0.85 at the end, and reach 0 at progress 1.
            if (attackProgress <= animPeakStart)
            {
                sweetSpotPercentage = MathHelper.CalcQuadraticBezier(0, animPeakStart, attackProgress, 0,
                    spotEndStartFactor, animPeakStart, 0);
            }
            else if (attackProgress <= animPeakMiddle)
            {
                sweetSpotPercentage = MathHelper.CalcQuadraticBezier(animPeakStart, animPeakMiddle, attackProgress, spotStartEndFactor,
                    spotMid, animPeakStart, 1);
            }
            else if (attackProgress <= animPeakEnd)
            {
                sweetSpotPercentage = MathHelper.CalcQuadraticBezier(animPeakMiddle, animPeakEnd, attackProgress, spotMid,
                    spotStartEndFactor, animPeakEnd, 1);
            }
            else
            {
                sweetSpotPercentage = MathHelper.CalcQuadraticBezier(animPeakEnd, 1, attackProgress, spotEndStartFactor,
                    0, animPeakEnd, 0);
            }

            return sweetSpotPercentage;
        }

        public static Transform GetWeaponPosition(Agent agent)
        {
            var animator = agent.Entity.Animator;
            // Starts from bone 8's local transform and walks up the parent chain, wrapping it in
            // each ancestor's local transform. The loop body runs before the check, so bone 0's
            // transform is included, and the result is expressed in the skeleton's root space.
            Transform finalTransform = animator.GetBoneLocalTransform(8);
            int currentBone = 8;
            do
            {
                var nextBone = animator.GetBoneParent(currentBone);
                var localTransform = animator.GetBoneLocalTransform(nextBone);
                finalTransform = localTransform.Parent(finalTransform);
                currentBone = nextBone;
            } while (currentBone != 0);
            return finalTransform;
        }
        
        public static Transform GetBonePositionForAnimation(int bone, AgentAction action, float progress = 0)
        {
            // Progress is a 0..1 fraction of the action's time span; for example start 1, end 3
            // and progress 0.25 sample time 1.5.
            float time = action.StartTime + (action.EndTime - action.StartTime) * progress;
            Skeleton skeleton = action.Skeleton;
            return action.Animation.CalculateBoneTransform(skeleton, bone, time);
        }
        
        #region Stamina
        
        public static float CalculateStaminaSpeedMultiplier(HumanAgentData agentData, float minMultiplier)
        {
            AgentStamina stamina = agentData.Stamina;
            float staminaFactor;
            switch (stamina.State)
            {
                case StaminaState.Normal:
                    staminaFactor = 1;
                    break;
                case StaminaState.Warning:
                    // Warning scales the factor linearly from 0.9 at stamina 0.1 up to 1 at
                    // stamina 0.4.
                    staminaFactor = 0.9f + 0.1f * (stamina.Stamina - 0.1f) / 0.3f;
                    break;
                case StaminaState.Danger:
                    // Danger scales the factor from 0.5 at stamina 0 up to 0.9 at stamina 0.1. For
                    // example, stamina 0.05 gives 0.7.
                    staminaFactor = 0.5f + 0.4f * stamina.Stamina / 0.1f;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Blends between minMultiplier and 1, weighted by the stamina factor and balance. For
            // example, min 0.9, factor 0.7 and balance 1 give 0.97.
            return minMultiplier + (1 - minMultiplier) * staminaFactor * stamina.Balance;
        }

        #endregion

        public static float GetWeaponPosDifference(Transform sourcePos, Transform targetPos, float metersPerDegree = 0.05f)
        {
            float linDistance = GeomHelper.GetDistance(sourcePos.Translation, targetPos.Translation, false);
            // The up-vector difference is halved before the larger angular term is taken.
            float angDistance = Math.Max(GeomHelper.GetAngleDifferenceInDegrees(sourcePos.Forward, targetPos.Forward), GeomHelper.GetAngleDifference(sourcePos.Up, targetPos.Up) / 2);
            // Angle is converted to distance at metersPerDegree, so with the default 0.05, 30
            // degrees counts as 1.5 and is compared with the straight-line gap.
            return Math.Max(linDistance, angDistance * metersPerDegree);
        }

        #region AttackSpeed

        public static float GetASMeleeEncumbranceFactor(HumanAgentData data)
        {
            float encumbrance = data.GetEncumbrance();
            if (encumbrance <= 20)
                return 1f;
            // No penalty up to 20; beyond that the penalty grows with excess^1.7 and the result is
            // floored at 0. For example, an encumbrance of 30 gives about 0.978.
            return Mathf.Max(0.0f, 1f - Mathf.Pow(encumbrance - 20, 1.7f) * 0.00044f);
        }

        public static float GetASRangedEncumbranceFactor(HumanAgentData data)
        {
            float encumbrance = data.GetEncumbrance();
            if (encumbrance <= 20)
                return 1f;
            // For example, an encumbrance of 30 gives 1 - 15² × 0.00022 ≈ 0.95, floored at 0.
            return Mathf.Max(0.0f, 1f - Mathf.Pow(encumbrance - 15, 2) * 0.00022f);
        }

        public static float CalcMeleeAttackSpeed(HumanAgentData data)
        {
            AbstractWeaponInstance weapon = data.Inventory.WeaponEquipped;
            float attackSpeedModifier = data.GetAttackSpeedModifier();
            float encumbranceFactor = GetASMeleeEncumbranceFactor(data);
            // The base is 1 when weapon speed is 50 and skill is 1; speed 60 with skill 11 gives 1
            // + 40/500 = 1.08. Melee alone also applies the stamina multiplier, with a floor of
            // 0.9.
            return (1 + (weapon.Speed + (data.CombatSkills[global::BelroTo.Common.Common.CombatSkills.MeleeCombat] - 1) * 3 - 50f) / 500) *
                attackSpeedModifier * CalculateStaminaSpeedMultiplier(data, 0.9f) * encumbranceFactor;
        }

        public static float CalcBowAttackSpeed(HumanAgentData data)
        {
            AbstractWeaponInstance weapon = data.Inventory.WeaponEquipped;
            float attackSpeedModifier = data.GetAttackSpeedModifier();
            float encumbranceFactor = GetASRangedEncumbranceFactor(data);
            // Same base as melee, but divided by 200, so stats move bow speed 2.5 times as much,
            // and stamina is not applied.
            return (1 + (weapon.Speed + (data.CombatSkills[global::BelroTo.Common.Common.CombatSkills.RangedCombat] - 1) * 3 - 50f) / 200) *
                attackSpeedModifier * encumbranceFactor;
        }

        public static float CalcCrossbowAttackSpeed(HumanAgentData data)
        {
            AbstractWeaponInstance weapon = data.Inventory.WeaponEquipped;
            float attackSpeedModifier = data.GetAttackSpeedModifier();
            float encumbranceFactor = GetASRangedEncumbranceFactor(data);
            // Each ranged skill point adds 5 rather than the bow's 3.
            return (1 + (weapon.Speed + (data.CombatSkills[global::BelroTo.Common.Common.CombatSkills.RangedCombat] - 1) * 5 - 50f) / 200) *
                attackSpeedModifier * encumbranceFactor;
        }

        public static float CalcBowAttackStrength(HumanAgentData data)
        {
            return 1.1333333f * Battlegrounds.Logic.Combat.Ranged.BowCombat.BowSystemConstants.Coef;
        }

        public static float CalcCrossbowAttackStrength(HumanAgentData data)
        {
            // The equipped weapon must be a RangedWeaponInstance; otherwise the as-cast yields
            // null and reading Power throws. Power 80 gives a multiplier of 1.1.
            RangedWeaponInstance weapon = data.Inventory.WeaponEquipped as RangedWeaponInstance;
            return (1 + ((weapon.Power - 50f) / 300f)) * Battlegrounds.Logic.Combat.Ranged.BowCombat.BowSystemConstants.Coef;
        }

        #endregion

        #region Hit
        
        public static bool HitCanBeBlocked(Agent defender, HumanAgentData attackerData, Vector3 connectPosition, int attackedAngleDiff = 60, int hitAngleDiff = 45)
        {
            // Only the XY plane is used, so height differences between the agents and the contact
            // point are ignored.
            Vector2 directionToAttacker = (attackerData.Agent.Position.Translation - defender.Position.Translation).XY.Normalize();
            Vector2 directionPosition = (connectPosition - defender.Position.Translation).XY.Normalize();
            float angleDiffAttacker = GeomHelper.Get2DAngleDifferenceInDegrees(defender.Position.Forward.XY, directionToAttacker);
            float angleDiffPosition = GeomHelper.Get2DAngleDifferenceInDegrees(defender.Position.Forward.XY, directionPosition);
            // A hit is blockable when either the attacker or the contact point lies within its
            // cone around the defender's facing. The 360-minus test accepts angles reported on the
            // far side of the wrap.
            return (angleDiffAttacker <= attackedAngleDiff || angleDiffAttacker >= 360 - attackedAngleDiff) || (angleDiffPosition <= hitAngleDiff || angleDiffPosition >= 360 - hitAngleDiff);
        }

        #endregion
    }
}
