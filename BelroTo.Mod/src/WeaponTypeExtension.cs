
/*
 * Classifies weapon types: bow and crossbow are ranged, and every other type counts as melee.
 * WithShield maps the one-hand, two-hand and spear types to their shield variants, and every other
 * type to Default.
 */
namespace BelroTo.Mod;

public static class WeaponTypeExtension
{
    public static bool IsRanged(this WeaponType weaponType)
    {
        return weaponType is WeaponType.Bow or WeaponType.Crossbow;
    }

    public static bool IsMelee(this WeaponType weaponType)
    {
        return !weaponType.IsRanged();
    }
    
    /// <summary>
    /// Shield variants map to themselves; for example, SpearShield stays SpearShield.
    /// </summary>
    public static WeaponType WithShield(this WeaponType weaponType) => weaponType switch
    {
        WeaponType.OneHand or WeaponType.OneHandShield => WeaponType.OneHandShield,
        WeaponType.TwoHand or WeaponType.TwoHandShield => WeaponType.TwoHandShield,
        WeaponType.Spear or WeaponType.SpearShield => WeaponType.SpearShield,
        _ => WeaponType.Default
    };
}
