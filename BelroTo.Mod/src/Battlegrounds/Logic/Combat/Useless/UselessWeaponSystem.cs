/*
 * Reads the idle, kicked and bashed actions of the weapon-less combat system from its JSON token,
 * looking each up by name in WeaponData.
 */
using Newtonsoft.Json.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Useless
{
    class UselessWeaponSystem : AbstractWeaponSystem
    {

        public AgentAction Idle;
        public AgentAction Kicked;
        public AgentAction Bashed;

        protected override void ReadJsonInternal(JToken token)
        {
            // Each key is required; a missing key gives a null token, and calling ToString on it
            // throws.
            this.Idle = WeaponData.GetAgentAction(token["Idle"].ToString());
            this.Kicked = WeaponData.GetAgentAction(token["Kicked"].ToString());
            this.Bashed = WeaponData.GetAgentAction(token["Bashed"].ToString());
        }
    }
}
