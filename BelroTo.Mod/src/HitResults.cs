/*
 * Each method builds one hit-result object from its arguments and passes it to the combat logic of
 * the current game mode through AddHitResult. The result is always filed under the method's first
 * argument, which is also the first argument given to the result. DealtDamage also carries the
 * target inside the result. No method keeps state of its own, so results are recorded in the order
 * the methods are called.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Melee;

namespace BelroTo.Mod
{
    /// <summary>
    /// Thin wrappers that queue hit outcomes on the current game mode's combat logic, keyed by the
    /// agent the result belongs to.
    /// </summary>
    internal static class HitResults
    {
        public static void DealtImpactOnBlock(HumanAgentData data)
        {
            // My.Gamemode is read again on every call, so the result goes to whichever game mode
            // is current when the hit is recorded.
            My.Gamemode.LogicCombat.AddHitResult(data, new DealtImpactOnBlockHitResult(data));
        }

        public static void DealtImpactOnArmor(HumanAgentData data)
        {
            My.Gamemode.LogicCombat.AddHitResult(data, new DealtImpactOnArmorHitResult(data));
        }

        /// <summary>
        /// hitAngle and blockQuality are passed on unchanged to the result.
        /// </summary>
        public static void ReceivedBlock(HumanAgentData agentData, int hitAngle, float blockQuality, Vector3 position)
        {
            My.Gamemode.LogicCombat.AddHitResult(agentData, new ReceivedBlockHitResult(agentData, hitAngle, blockQuality, position));

        }

        /// <summary>
        /// Recorded against the attacker (origin), not the target.
        /// </summary>
        public static void DealtDamage(HumanAgentData origin, HumanAgentData target, int damage, float percentageOfWeaponLength)
        {
            // The damage and weapon-length fraction are stored as given; this wrapper does no
            // clamping or validation.
            My.Gamemode.LogicCombat.AddHitResult(origin, new DealtDamageHitResult(origin, target, damage, percentageOfWeaponLength));
        }

        public static void ReceivedDeath(HumanAgentData data, AgentAction action)
        {
            My.Gamemode.LogicCombat.AddHitResult(data, new ReceivedDeathHitResult(data, action));
        }

        public static void ReceivedBodyHit(HumanAgentData data, int damage, AgentAction action)
        {
            My.Gamemode.LogicCombat.AddHitResult(data, new ReceivedBodyHitMeleeResult(data, damage, action));
        }

        public static void ReceivedImpactOnWeaponClash(HumanAgentData data)
        {
            My.Gamemode.LogicCombat.AddHitResult(data, new ReceivedImpactOnWeaponclashHitResult(data));
        }

        public static void ShieldBroken(HumanAgentData data)
        {
            My.Gamemode.LogicCombat.AddHitResult(data, new ShieldBrokenHitResult(data));
        }

        public static void DealtImpactOnParry(HumanAgentData data)
        {
            My.Gamemode.LogicCombat.AddHitResult(data, new DealtImpactOnParryHitResult(data));
        }

        public static void ReceivedParry(HumanAgentData data)
        {
            My.Gamemode.LogicCombat.AddHitResult(data, new ReceivedParryHitResult(data));
        }

        public static void ShieldBlock(HumanAgentData data, int angle)
        {
            // The angle is passed through unchanged, with no range check at this level.
            My.Gamemode.LogicCombat.AddHitResult(data, new ShieldBlockHitResult(data, angle));
        }

        public static void DefenseStagger(HumanAgentData data, int angle)
        {
            // The public name drops the "Received" prefix, but the result created is the received
            // defense stagger type.
            My.Gamemode.LogicCombat.AddHitResult(data, new ReceivedDefenseStaggerHitResult(data, angle));
        }

        public static void Kicked(HumanAgentData data, float strength, Vector3 direction)
        {
            // Kicked and Bashed take the same strength and direction arguments but create
            // different result types, so callers pick the method by the kind of push.
            My.Gamemode.LogicCombat.AddHitResult(data, new KickedHitResult(data, strength, direction));
        }

        public static void Bashed(HumanAgentData data, float strength, Vector3 direction)
        {
            My.Gamemode.LogicCombat.AddHitResult(data, new BashedHitResult(data, strength, direction));
        }
    }
}
