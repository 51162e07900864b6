/*
 * Answers two questions about item blueprint types: whether a type is armour, and whether a given
 * item part may belong to it. IsArmor rests only on the declared order of ItemBlueprintType, so
 * every type declared at or before BodyTop counts as armour, and inserting or moving enum members
 * changes the result. IsValidPart looks the type up in a fixed private table and then scans that
 * type's part array. A type with no entry rejects every part. The table is filled once by the
 * static initializer and never changed afterwards.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod
{
    /// <summary>
    /// Part names may repeat across types. Weapon is accepted for both MeleeWeapon and
    /// RangedWeapon, so IsValidPart alone can't tell those two apart. A new blueprint type needs
    /// its own table entry. A second entry under the same key would make the dictionary initializer
    /// throw when the class is first used.
    /// </summary>
    public static class ItemBlueprintTypeExtensions
    {
        /// <summary>
        /// The parts each blueprint type is built from, under every name the item data uses.
        /// </summary>
        private static readonly Dictionary<ItemBlueprintType, ItemPartEnum[]> _parts = new Dictionary<ItemBlueprintType, ItemPartEnum[]>
        {
            { ItemBlueprintType.Gloves, new[] { ItemPartEnum.Gloves, ItemPartEnum.hands_cloth, ItemPartEnum.hands_leather } },
            { ItemBlueprintType.HeadArmor, new[] { ItemPartEnum.Helmet, ItemPartEnum.Coif, ItemPartEnum.Aventail, ItemPartEnum.HeadMain, ItemPartEnum.HeadBefelenVisor,
                ItemPartEnum.head_cloth, ItemPartEnum.head_padded, ItemPartEnum.head_mail } },
            { ItemBlueprintType.LegArmor, new[] { ItemPartEnum.LegsHosen, ItemPartEnum.LegsUpper, ItemPartEnum.LegsLower, ItemPartEnum.Boots, ItemPartEnum.LegArmor,
                ItemPartEnum.Pants, ItemPartEnum.leg_cloth, ItemPartEnum.leg_mail, ItemPartEnum.foot_cloth, ItemPartEnum.foot_leather } },
            { ItemBlueprintType.BodyClothing, new[] { ItemPartEnum.BodyClothingLower, ItemPartEnum.BodyClothingUpper, ItemPartEnum.BodyClothing,
                ItemPartEnum.BodyUndergarment, ItemPartEnum.Shirt, ItemPartEnum.ShirtUnderPad, ItemPartEnum.upper_body_cloth, ItemPartEnum.upper_body_cloth_sleeves_short,
                ItemPartEnum.upper_body_cloth_sleeves_short_cutout, ItemPartEnum.lower_body_cloth, ItemPartEnum.lower_body_cloth_sleeves_short, ItemPartEnum.lower_body_leather } },
            { ItemBlueprintType.BodyPadded, new[] { ItemPartEnum.BodyPaddedTorso, ItemPartEnum.BodyPaddedArms, ItemPartEnum.BodyPadded, ItemPartEnum.BodyPaddedMain,
                ItemPartEnum.BodyPaddedSleeveCutout, ItemPartEnum.Padded, ItemPartEnum.PaddedBodyLength, ItemPartEnum.upper_body_padded } },
            { ItemBlueprintType.BodyMail, new[] { ItemPartEnum.BodyMailTorso, ItemPartEnum.BodyMailArms, ItemPartEnum.BodyMail, ItemPartEnum.BodyMailSleeveCutout,
                ItemPartEnum.Mail, ItemPartEnum.BodyLink, ItemPartEnum.chainmail_patch, ItemPartEnum.upper_body_mail } },
            { ItemBlueprintType.BodyTop, new[] { ItemPartEnum.BodyTopTorso, ItemPartEnum.BodyTopArms, ItemPartEnum.BodyTopSkirt, ItemPartEnum.BodyTopShoulders,
                ItemPartEnum.BodyTop, ItemPartEnum.Coat, ItemPartEnum.BodyCovering, ItemPartEnum.BodyLength } },
            { ItemBlueprintType.MeleeWeapon, new[] { ItemPartEnum.Weapon, ItemPartEnum.Blade, ItemPartEnum.AttackWeapon } },
            { ItemBlueprintType.RangedWeapon, new[] { ItemPartEnum.Weapon, ItemPartEnum.Bow, ItemPartEnum.Weapon_RangedRigidBody } },
            { ItemBlueprintType.Shield, new[] { ItemPartEnum.Shield, ItemPartEnum.ShieldItemPart, ItemPartEnum.DefaultShield } },
            { ItemBlueprintType.Projectiles, new[] { ItemPartEnum.ProjectilePack, ItemPartEnum.arrow_pack, ItemPartEnum.PackMaterial, ItemPartEnum.Projectile } },
        };

        /// <summary>
        /// The seven armour slots, whose weight and encumbrance the armour skill reduces.
        /// </summary>
        public static bool IsArmor(this ItemBlueprintType type) => type <= ItemBlueprintType.BodyTop;

        /// <summary>
        /// False for a type that is built from no parts (Box, Cloak, LongSword).
        /// </summary>
        public static bool IsValidPart(this ItemBlueprintType type, ItemPartEnum part) =>
            _parts.TryGetValue(type, out var parts) && parts.Contains(part);
    }
}
