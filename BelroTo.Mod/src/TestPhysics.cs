/*
 * Runs a weapon overlap query at the end of every battle frame. Only valid, living agents that
 * have combat data, a melee weapon and active combat physics are checked. For each of these, the
 * shape of the body behind the weapon's first part is placed at the right-grip bone transform. It
 * is then tested against weapon, shield and hitbox objects, and the result lands in a shared
 * overlapHit.
 */
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod;

internal class TestPhysics {
    public TestPhysics() {
        BattleEvent.BattleFrameEnded(Update, true);
    }

    private void Update(float time) {
        // The Where query is lazy, so these conditions are evaluated during the foreach rather
        // than here.
        var agents = World.Agents.Where(agent => agent.Valid && agent.IsAlive && agent.Get<HumanAgentData>().Combat != null);
        OverlapHit overlapHit = default;

        foreach (Agent agent in agents) {
            MeleeWeaponInstance weapon = agent.Get<HumanAgentData>().Inventory.MeleeWeapon;

            if (weapon != null && agent.Get<HumanAgentData>().Combat.PhysicsActive) {
                // Only the first part is used, and the cast throws InvalidCastException if that
                // part is not a SimplePartInstance.
                EntityBodyId bodyId = ((SimplePartInstance)weapon.Parts[0]).BodyId;
                Body currentInstanceAsset = agent.Entity.GetBodyInstanceBody(agent.Entity.FindBodyInstance(bodyId));
                Transform bonePosition = agent.GetBonePosition((int)Common.Common.Bones.RGrip);

                World.Scene.Overlap(currentInstanceAsset.GetShape(0),
                                    bonePosition,
                                    OverlapFlags.Default,
                                    PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.Weapon |
                                                                 PhysicsObjectFlags.Shield |
                                                                 PhysicsObjectFlags.Hitbox),
                                    ref overlapHit);
            }
        }
    }
}
