/*
 * Reads the two actions every weapon system carries, falling back to handler defaults when the
 * JSON omits them, then hands the same token to the subclass for its own fields.
 */
using Newtonsoft.Json.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal abstract class AbstractWeaponSystem
    {
        public AgentAction BarracksIdle;
        public AgentAction Unsheathing;

        protected abstract void ReadJsonInternal(JToken token);

        public virtual void ReadJson(JToken token)
        {
            if (token["BarracksIdle"] != null)
            {
                BarracksIdle = WeaponData.GetAgentAction(token["BarracksIdle"].ToString());
            }
            else
            {
                BarracksIdle = UnsheathingHandler.BarracksIdleActionDefault;
                // Only a missing barracks idle is reported; a missing Unsheathing falls back
                // silently.
                Game.Message($"Barracks Idle Animation not found for {GetType()}");
            }

            if (token["Unsheathing"] != null)
            {
                Unsheathing = WeaponData.GetAgentAction(token["Unsheathing"].ToString());
            }
            else
            {
                Unsheathing = UnsheathingHandler.UnsheathingActionDefault;
            }
            
            // Runs last, so subclass parsing can rely on both base actions being set.
            ReadJsonInternal(token);
        }
    }
}
