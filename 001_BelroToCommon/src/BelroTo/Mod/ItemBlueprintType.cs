namespace BelroTo.Mod {
    public enum ItemBlueprintType {
        /// <summary>
        /// The order gives the numeric value; append new types at the end.
        /// </summary>
        Gloves,
        HeadArmor,
        LegArmor,
        BodyClothing,
        BodyPadded,
        BodyMail,
        BodyTop,
        MeleeWeapon,
        RangedWeapon,
        Shield,
        Projectiles
    }
}
