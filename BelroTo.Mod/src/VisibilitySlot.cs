/*
 * Lists ten body visibility slots, from Head (0) down to LowerFeet (9).
 */
namespace BelroTo.Mod
{
    public enum VisibilitySlot
    {
        Head = 0,
        Neck = 1,
        Torso = 2,
        UpperArms = 3,
        LowerArms = 4,
        Hands = 5,
        UpperLegs = 6,
        LowerLegs = 7,
        UpperFeet = 8,
        LowerFeet = 9
    }
}
