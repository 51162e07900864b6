namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged
{
    /// <summary>
    /// Projectile kind sent in 4 bits by CombatNetworkMessages.ShootProjectile: the bow release
    /// handler sends 0, the crossbow one 1.
    /// </summary>
    public enum ProjectileTypes
    {
        Arrow = 0,
        Bolt = 1
    }
}
