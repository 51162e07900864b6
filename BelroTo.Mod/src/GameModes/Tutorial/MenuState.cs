/*
 * Tracks the tutorial menu as inactive, active or closing.
 */
namespace BelroTo.Mod.GameModes.Tutorial
{
    public enum MenuState
    {
        Inactive,
        Active,
        Closing
    }
}
