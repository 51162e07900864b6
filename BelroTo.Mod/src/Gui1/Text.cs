namespace BelroTo.Mod.Gui1
{
    /// <summary>
    /// Fixed texts of the GUI.
    /// </summary>
    internal static class Text
    {
        internal static class Chat
        {
            public const string SayMessageHint = "Press Enter to say something...";
        }
    }
}
