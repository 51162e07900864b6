namespace BelroTo.Mod
{
    /// <summary>
    /// Body area armour values are given for; the names are the keys of "ArmorValues" in the item data.
    /// </summary>
    public enum ArmorArea
    {
        Head,
        Torso,
        Arms,
        Legs,
        Weapon
    }
}
