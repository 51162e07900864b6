/*
 * Lists prize kinds; Length, with value 5, equals the number of kinds before it.
 */
namespace BelroTo.Common
{
    public enum Prize {
        XP,
        Gold,
        Item,
        Troops,
        RespecItems,
        Length
    }
}
