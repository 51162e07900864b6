namespace BelroTo.Mod
{
    /// <summary>
    /// Kind of weapon-specific combat an agent runs (AbstractWeaponSpecificCombat.SpecificCombatType).
    /// </summary>
    public enum CombatType
    {
        Main,
        MainShield,
        Ranged,
        Unarmed,
        Useless
    }
}
