namespace BelroTo.Mod
{
    /// <summary>
    /// Armour layer a hit must get through (ArmorStats indexer, DamageSystem factors).
    /// </summary>
    public enum ArmorType
    {
        Plate,
        Mail,
        Padded
    }
}
