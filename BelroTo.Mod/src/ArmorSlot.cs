namespace BelroTo.Mod
{
    /// <summary>
    /// Slot an armour blueprint is worn in (AbstractArmorBlueprint.Slot, AgentItems.Armor).
    /// </summary>
    public enum ArmorSlot
    {
        Head,
        BodyMail,
        BodyPadded,
        BodyClothing,
        BodyTop,
        LegArmor,
        Gloves,
        // Names the troop designer (BelroTo.EpicClient) uses for the same slots.
        Helmet = Head,
        ChestPiece = BodyTop,
        Greaves = LegArmor,
        Gauntlet = Gloves
    }
}
