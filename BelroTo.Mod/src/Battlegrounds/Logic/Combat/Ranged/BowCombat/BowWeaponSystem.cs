/*
 * Holds the bow's animation actions. There is one field for each animation the bow combat compares
 * against, and each is resolved by name from a JSON block. ReadJsonInternal reads every field from
 * the token key of the same name through WeaponData.GetAgentAction. The combat code then tells
 * actions apart by comparing the playing animation with these fields. Every key must be present: a
 * missing key makes the JObject indexer yield null, and the ToString call then throws.
 */
using Newtonsoft.Json.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat
{
    class BowWeaponSystem : AbstractWeaponSystem
    {
        /// <summary>
        /// These are compared by reference when BowAgentCombat maps an animation back to a combat
        /// action.
        /// </summary>
        public AgentAction AttackHold;
        public AgentAction AttackReady;
        public AgentAction AttackRelease;
        public AgentAction AttackReturn;
        public AgentAction Bash;
        public AgentAction Bashed;
        public AgentAction BashStagger;
        public AgentAction BashStaggerRecover;
        public AgentAction Idle;
        public AgentAction Kick;
        public AgentAction KickStagger;
        public AgentAction KickStaggerRecover;

        public AgentAction Nocked;
        public AgentAction Nocking;
        public AgentAction NockingFromHold;
        public AgentAction UnNocking;

        public AgentAction Hurt;

        /// <summary>
        /// The token must be a JSON object with all seventeen keys, from "Idle" through
        /// "AttackReturn". Each value is turned into a string before lookup.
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

            Nocking = WeaponData.GetAgentAction(token["Nocking"].ToString());
            NockingFromHold = WeaponData.GetAgentAction(token["NockingFromHold"].ToString());
            UnNocking = WeaponData.GetAgentAction(token["UnNocking"].ToString());
            Nocked = WeaponData.GetAgentAction(token["Nocked"].ToString());
            AttackReady = WeaponData.GetAgentAction(token["AttackReady"].ToString());
            AttackHold = WeaponData.GetAgentAction(token["AttackHold"].ToString());
            AttackRelease = WeaponData.GetAgentAction(token["AttackRelease"].ToString());
            AttackReturn = WeaponData.GetAgentAction(token["AttackReturn"].ToString());
        }
    }
}
