/*
 * Lists the main menu screens, numbered 0 to 11, including the options submenus and key bindings.
 */
namespace BelroTo.Mod.Systems.MainMenu
{
    internal enum State
    {
        Menu = 0,
        Help = 1,
        Options = 2,
        Loading = 3,
        Graphics = 4,
        Sound = 5,
        Controls = 6,
        GameSettings = 7,
        KeyBindings = 8,
        VoiceKeyBindings = 9,
        EmoteKeyBindings = 10,
        Credits = 11,
    }
}
