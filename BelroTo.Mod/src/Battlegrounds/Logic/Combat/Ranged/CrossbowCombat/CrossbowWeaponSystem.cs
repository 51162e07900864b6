/*
 * Loads the crossbow's animation set from a JSON token, resolving each named entry to an
 * AgentAction through WeaponData.GetAgentAction. CrossbowAgentCombat compares the playing
 * animation against these fields to pick its action. The optional AimUp and AimDown entries are
 * turned into per-bone rotation differences from AttackHold, which drive aim bending. When either
 * entry is absent, its table stays null and CrossbowAgentCombat skips the local aim bending.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat
{
    internal class CrossbowWeaponSystem : AbstractWeaponSystem
    {
        public AgentAction AttackHold;
        public AgentAction AttackReady, AttackRelease, AttackReturn;
        public AgentAction Bash;
        public AgentAction Bashed;
        public AgentAction BashStagger;
        public AgentAction BashStaggerRecover;
        public AgentAction Idle;
        public AgentAction Kick;
        public AgentAction KickStagger;
        public AgentAction KickStaggerRecover;
        public AgentAction Nocked;
        public AgentAction Pulling;
        public AgentAction Nocking;
        public AgentAction NockingFromHold;
        public AgentAction UnNocking;
        public AgentAction Hurt;
        public Dictionary<int, Quaternion> AimUpBones;
        public Dictionary<int, Quaternion> AimDownBones;

        /// <summary>
        /// Every key except AimUp and AimDown is required: on a JObject a missing key makes the
        /// indexer return null, and ToString then throws.
        /// </summary>
        protected override void ReadJsonInternal(JToken token)
        {
            Idle = WeaponData.GetAgentAction(token["Idle"].ToString());
            Bashed = WeaponData.GetAgentAction(token["Bashed"].ToString());
            Hurt = WeaponData.GetAgentAction(token["Hurt"].ToString());

            Kick = WeaponData.GetAgentAction(token["Kick"].ToString());
            KickStagger = WeaponData.GetAgentAction(token["KickStagger"].ToString());
            KickStaggerRecover = WeaponData.GetAgentAction(token["KickStaggerRecover"].ToString());

            Bash = WeaponData.GetAgentAction(token["Bash"].ToString());
            BashStagger = WeaponData.GetAgentAction(token["BashStagger"].ToString());
            BashStaggerRecover = WeaponData.GetAgentAction(token["BashStaggerRecover"].ToString());

            Pulling = WeaponData.GetAgentAction(token["Pulling"].ToString());
            Nocking = WeaponData.GetAgentAction(token["Nocking"].ToString());
            NockingFromHold = WeaponData.GetAgentAction(token["NockingFromHold"].ToString());
            UnNocking = WeaponData.GetAgentAction(token["UnNocking"].ToString());
            Nocked = WeaponData.GetAgentAction(token["Nocked"].ToString());
            AttackReady = WeaponData.GetAgentAction(token["AttackReady"].ToString());
            AttackHold = WeaponData.GetAgentAction(token["AttackHold"].ToString());
            AttackRelease = WeaponData.GetAgentAction(token["AttackRelease"].ToString());
            AttackReturn = WeaponData.GetAgentAction(token["AttackReturn"].ToString());

            // AttackHold is read above because both differences are taken against it at its start
            // time; moving these blocks before that assignment would pass a null action.
            if (token["AimUp"] != null)
            {
                var aimUp = WeaponData.GetAgentAction(token["AimUp"].ToString());
                AimUpBones = AnimationsHelper.GetBonesUpperBonesDifference(AttackHold, aimUp, AttackHold.StartTime, 0);
            }

            if (token["AimDown"] != null)
            {
                var aimDown = WeaponData.GetAgentAction(token["AimDown"].ToString());
                AimDownBones = AnimationsHelper.GetBonesUpperBonesDifference(AttackHold, aimDown, AttackHold.StartTime, 0);
            }
        }
    }
}
