namespace BelroTo.Mod
{
    /// <summary>
    /// Display names of blueprint types for the barracks screens (shop filters, gear list titles).
    /// </summary>
    internal static class ItemBlueprintTypeNames
    {
        /// <summary>
        /// Returns the singular or plural name; names that read the same either way ignore the flag.
        /// </summary>
        public static string GetName(this ItemBlueprintType type, bool plural = false)
        {
            switch (type)
            {
                case ItemBlueprintType.Gloves: return "Gloves";
                case ItemBlueprintType.HeadArmor: return plural ? "Headpieces" : "Headpiece";
                case ItemBlueprintType.LegArmor: return plural ? "Lower Armors" : "Lower Armor";
                case ItemBlueprintType.BodyClothing: return "Clothing";
                case ItemBlueprintType.BodyPadded: return "Padded";
                case ItemBlueprintType.BodyMail: return "Mail";
                case ItemBlueprintType.BodyTop: return plural ? "Tops" : "Top";
                case ItemBlueprintType.MeleeWeapon: return plural ? "Melee Weapons" : "Melee Weapon";
                case ItemBlueprintType.RangedWeapon: return plural ? "Ranged Weapons" : "Ranged Weapon";
                case ItemBlueprintType.Shield: return plural ? "Shields" : "Shield";
                case ItemBlueprintType.Projectiles: return plural ? "Projectiles" : "Projectile";
                case ItemBlueprintType.Box: return plural ? "Boxes" : "Box";
                case ItemBlueprintType.Cloak: return plural ? "Cloaks" : "Cloak";
                case ItemBlueprintType.LongSword: return plural ? "Long Swords" : "Long Sword";
                default: return type.ToString();
            }
        }
    }
}
