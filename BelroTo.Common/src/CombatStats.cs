/*
 * Lists combat stat identifiers, valued 0 to 14 in declaration order; Health is an alias that
 * shares Hp's value.
 */
namespace BelroTo.Common
{
    public enum CombatStats
    {
        Damage,
        Hp,
        MovementSpeed,
        AttackSpeed,
        Attributes,
        Block,
        cmbDamageModifier,
        Dodge,
        Kick,
        MaxStamina,
        Punch,
        Constitution,
        Dexterity,
        Speed,
        Strength,
        Health = Hp,
    }
}
