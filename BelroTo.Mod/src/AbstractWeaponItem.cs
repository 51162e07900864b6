/*
 * This is the base for weapon parts: it adds a weapon type and a speed and attaches the weapon to
 * the right-hand bone. FromJToken picks the melee or ranged class from the JSON weapon type before
 * any parsing happens.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;

namespace BelroTo.Mod
{
    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal abstract class AbstractWeaponItem : SimpleItemPart
	{
        [JsonConverter(typeof(StringEnumConverter))] public WeaponType WeaponType = WeaponType.Default;

        public int Speed { get; set; }
        [JsonIgnore] public override int AttachmentBone => (int)Common.Common.Bones.Hand03R;

        public override void ParseJson(JToken token)
        {
            base.ParseJson(token);
			
            // This parse is case-sensitive. On failure, the out argument resets the field to the
            // enum's zero value rather than to its initializer.
            Enum.TryParse(token["WeaponType"].ToString(), out WeaponType);
        }

        /// <summary>
        /// This only constructs the object, so the caller still has to call ParseJson on the
        /// result. The parse here is case-insensitive, and an unknown type name throws.
        /// </summary>
        public static AbstractWeaponItem FromJToken(JToken token)
        {
            bool isRanged = WeaponTypeExtension.IsRanged((WeaponType) Enum.Parse(typeof(WeaponType), token["WeaponType"].ToString(), true));
            return isRanged ? new RangedWeaponItem() : new MeleeWeaponItem();
        }
    }
}
