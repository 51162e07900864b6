/*
 * Defines a part that never spawns, because Spawn returns at once without calling the base
 * implementation.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    class InvisiblePartInstance : SimplePartInstance
    {
        public InvisiblePartInstance(SimpleItemPart parent, int styleId) : base(parent, styleId)
        {
        }

        public override void Spawn(Agent agent)
        {
            return;
        }
    }
}
