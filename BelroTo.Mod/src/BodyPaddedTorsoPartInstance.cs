/*
 * Spawns the padded torso part through the base SimplePartInstance, except on a dedicated server
 * or when certain mail body armor is already worn.
 */
using BelroTo.Sdk.Internals;
using static BelroTo.Mod.HumanAgentData;

namespace BelroTo.Mod
{
    class BodyPaddedTorsoPartInstance : SimplePartInstance
    {
        public BodyPaddedTorsoPartInstance(SimpleItemPart parent, int styleId) : base(parent, styleId)
        {
        }

        public override void Spawn(Agent agent)
        {
            if (Game.IsDedicatedServer)
                return;

            var gentityData = agent.Get<HumanAgentData>();

            // A BodyLink part in the BodyMail slot is enough to skip this part entirely.
            if (gentityData.Inventory.HasArmorPart(ArmorSlot.BodyMail, ItemPartEnum.BodyLink))
                return;

            base.Spawn(agent);
        }
    }
}
