/*
 * Supplies melee damage scaling: a fixed multiplier per armour area, and a per-hit multiplier that
 * combines the attacker's sweet-spot percentage with how fast the attacker closes in along the
 * ideal hit direction. CalculateTotalDamageMultiplier calls CalculateSpeedBonus, which in turn
 * uses CalculateIdealDirection. Subclasses decide in AgentHit how these values are applied.
 */
using System;
using BelroTo.Common.Common;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    abstract class MeleeHitProcessor : AbstractHitProcessor
    {
        protected const float STAB_ANGLE = 180f;
        protected const float STAB_LENIANCE = 20f; 
        protected const float OVERHEAD_ANGLE = 0f; 

        /// <summary>
        /// Head 1.5, torso 1.2, arms and legs 0.9; any other area falls through to 1.
        /// </summary>
        protected override float GetHitAreaDamageModifier(ArmorArea area)
        {
            switch (area)
            {
                
                case ArmorArea.Head:
                    return 1.5f;
                case ArmorArea.Torso:
                    return 1.2f;
                case ArmorArea.Arms:
                    return 0.9f;
                case ArmorArea.Legs:
                    return 0.9f;
            }

            return 1f;
        }

        protected float CalculateSpeedBonus(Agent target, Agent source)
        {
            // Velocity of both objects
            Vector3 targetVelocity = target.Velocity;
            Vector3 relativeVelocity = source.Velocity - targetVelocity; //Speed of the attacker relative to the target

            // Ideal direction of the object to receive the highest amount of damage
            Vector3 optimalHitDir = CalculateIdealDirection(target, source);

            // Calculate the speed at which the object was moving in the ideal direction
            // By calculating the dot with the ideal direction vector
            float speedSameDir = relativeVelocity.Dot(optimalHitDir);

            // Each unit of closing speed adds 10%: 5 toward the ideal direction gives 1.5 and 5
            // against it gives 0.5. Anything faster than 10 against it makes the bonus negative.
            float speedBonus = 1 + (speedSameDir / 10);

            return speedBonus;
        }

        protected Vector3 CalculateIdealDirection(Agent target, Agent source)
        {
            WeaponAttackType attackType = source.Get<HumanAgentData>().Combat.SpecificCombat.AttackType;

            // Thrusts aim straight from attacker to target. Coincident positions give a zero
            // vector, so the speed bonus is exactly 1.
            if (attackType.Equals(WeaponAttackType.Thrust))
            {
                Vector3 v = target.Position.Translation - source.Position.Translation;
                if (v.Length() < 1e-06f) return Vector3.Zero;
                return v.Normalize();
            }
            else
            {
                //Swing
                float r = Mathf.Radians(source.Get<HumanAgentData>().Combat.Angle);
                // Swings turn Combat.Angle into a local direction tilted slightly upward, then
                // ParentDir converts it with the attacker's transform. For example, angle 0 gives
                // (0, 0.2, −1) and angle 90 gives (−1, 0.2, 0).
                var transform = source.Position;
                float x = -Mathf.Sin(r);
                float y = 0.2f;
                float z = -Mathf.Cos(r);
                Vector3 v = new Vector3(x, y, z);
                return transform.ParentDir(v);
            }
        }

        protected float CalculateTotalDamageMultiplier(Agent target, Agent source)
        {
            float sweetspotBonus = source.Get<HumanAgentData>().Combat.SpecificCombat.CalculateSweetspotPercentage;
            float speedBonus = CalculateSpeedBonus(target, source);
            // Sweet spot and speed multiply, so a 0.8 sweet spot with a 1.5 speed bonus yields
            // 1.2.
            return sweetspotBonus*speedBonus;
        }

        public abstract void AgentHit(Agent target, Agent source, Vector3 position, Common.Common.Bones bone, bool isHitbox);
    }
}
