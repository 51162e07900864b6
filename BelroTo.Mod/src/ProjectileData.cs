/*
 * Mutable record of a launched projectile: its shooter, weapon, projectile object, launch position
 * and velocities, plus a HitDetected flag that starts false.
 */
using BelroTo.Mod.Battlegrounds;
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    class ProjectileData
    {
        public HumanAgentData SourceData { get; set; }
        public RangedWeaponInstance Weapon { get; set; }
        public AbstractProjectile Projectile { get; set; }
        public Vector3 AgentVelocity { get; set; }
        public Vector3 FiredPosition { get; set; }
        public Vector3 InitialProjectileVelocity { get; set; }
        public bool HitDetected { get; set; } = false;
    }
}
