/*
 * Spawns the upper clothing part through the base SimplePartInstance only on non-dedicated
 * instances, and only when the agent wears no body armor.
 */
using BelroTo.Sdk.Internals;
using static BelroTo.Mod.HumanAgentData;

namespace BelroTo.Mod
{
    class BodyUpperClothingPartInstance : SimplePartInstance
    {
        public BodyUpperClothingPartInstance(SimpleItemPart parent, int styleId) : base(parent, styleId)
        {
        }

        public override void Spawn(Agent agent)
        {
            if (Game.IsDedicatedServer)
                return;

            var gentityData = agent.Get<HumanAgentData>();

            var inventory = gentityData.Inventory;

            // Any entry in either the BodyPadded or the BodyMail slot skips spawning, whatever
            // part that entry holds.
            if (
                inventory.Armor.ContainsKey(ArmorSlot.BodyPadded) ||
                inventory.Armor.ContainsKey(ArmorSlot.BodyMail))
                return;

            base.Spawn(agent);
        }
    }
}
