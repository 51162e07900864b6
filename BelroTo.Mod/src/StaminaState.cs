/*
 * Grades stamina as normal, warning or danger, from 0 to 2.
 */
namespace BelroTo.Mod
{
    internal enum StaminaState
    {
        Normal = 0,
        Warning = 1,
        Danger = 2
    }
}
