/*
 * Lists sound channels 1 to 9, with None at 0 for no channel.
 */
namespace BelroTo.Mod
{
    public enum SoundChannels
    {
        None = 0,
        Footsteps = 1,
        Voice = 2,
        Music = 3,
        Background = 4,
        Foley = 5,
        Dialog = 6,
        SFX = 7,
        UI = 8,
        Personal = 9
    }
}
