/*
 * Weapon types written to JSON as names; Empty has value 0 and is the default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BelroTo.Mod
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ItemWeaponTypeEnum
    {
        Empty,
        TwoHand,
        OneHand,
        Polearm,
        Bow,
        Crossbow,
        Spear,
    }
}
