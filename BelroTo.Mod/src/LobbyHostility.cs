/*
 * Lists lobby hostility levels, from Passive (0) to Agressive (3).
 */
namespace BelroTo.Mod
{
    public enum LobbyHostility
    {
        Passive = 0,
        Busy = 1,
        Duelist = 2,
        Agressive = 3
    }
}
