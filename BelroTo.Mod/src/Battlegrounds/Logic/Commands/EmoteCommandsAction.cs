namespace BelroTo.Mod
{
    /// <summary>
    /// Emote key actions, bound in emoteCommandsKeyBindings.json; the emote entries in
    /// emoteCommands.json name them by their member names.
    /// </summary>
    public enum EmoteCommandsAction
    {
        Shortcut_Key,

        Open_Emotes_Menu,

        Wave,

        Stop,

        Salute,

        OnMe,

        No,

        Clap,

        Bow,
    }
}
