namespace BelroTo.Mod
{
    public enum ItemPartEnum
    {
        /// <summary>
        /// Part numbers come from the order, so append new parts at the end to keep stored values
        /// the same.
        /// </summary>
        Gloves,
        Helmet,
        Coif,
        Aventail,
        BodyClothingLower,
        BodyClothingUpper,
        BodyPaddedTorso,
        BodyPaddedArms,
        BodyMailTorso,
        BodyMailArms,
        BodyTopTorso,
        BodyTopArms,
        BodyTopSkirt,
        BodyTopShoulders,
        LegsHosen,
        LegsUpper,
        LegsLower,
        Boots,
        Weapon,
        Shield,
        ProjectilePack,
    }
}
