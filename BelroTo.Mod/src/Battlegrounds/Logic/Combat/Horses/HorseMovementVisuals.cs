/*
 * Provides a per-frame visual update entry for a horse agent; its Update body is empty.
 */
using BelroTo.Sdk.Internals;
using PhysicsFilter = BelroTo.Sdk.Internals.PhysicsFilter;
using Shape = BelroTo.Sdk.Internals.Shape;
using Vector3 = BelroTo.Sdk.Internals.Vector3;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Horses
{
    class HorseMovementVisuals
    {
        public void Update(Agent agent, float time)
        {

        }
    }
}
