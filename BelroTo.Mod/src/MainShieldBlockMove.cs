/*
 * Builds a shield block move from JSON: raising and holding actions, a list of blocks, and
 * upper-bone differences for aiming up and down measured against the holding animation.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class MainShieldBlockMove : CombatMove
    {
        public AgentAction Raising;
        public AgentAction Holding;
        public Dictionary<int, Quaternion> AimUpBones;
        public Dictionary<int, Quaternion> AimDownBones;
        public List<MainCombatBlock> Blocks;

        public static MainShieldBlockMove FromJToken(JToken token)
        {
            var instance = new MainShieldBlockMove();

            // Each key read here must exist. A missing one leaves the indexer null, and ToString
            // throws.
            instance.Raising = WeaponData.GetAgentAction(token["Raising"].ToString());
            instance.Holding = WeaponData.GetAgentAction(token["Holding"].ToString());

            instance.Blocks = token["Blocks"].Select(MainCombatBlock.FromJToken).ToList();

            // The aim actions are used only to compute bone differences and are not kept.
            var aimUp = WeaponData.GetAgentAction(token["AimUp"].ToString());
            var aimDown = WeaponData.GetAgentAction(token["AimDown"].ToString());

            instance.AimUpBones = AnimationsHelper.GetBonesUpperBonesDifference(instance.Holding, aimUp,
                instance.Holding.StartTime, 0.0f);
            // Both differences start at the holding animation's start time. Aim up passes 0.0f and
            // aim down passes 2.0f as the last argument.
            instance.AimDownBones = AnimationsHelper.GetBonesUpperBonesDifference(instance.Holding, aimDown,
                instance.Holding.StartTime, 2.0f);

            return instance;
        }
    }
}
