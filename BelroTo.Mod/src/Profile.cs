/*
 * Forwards messages to Game.Message only while Enabled is set, and drops them while an Epic server
 * controller exists but has not finished loading; uint.MaxValue is the default colour.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal static class Profile
    {
        public static bool Enabled;

        public static void Message(object s)
        {
            Message(s, uint.MaxValue);
        }

        public static void Message(object s, uint color)
        {
            CheckMessage(s, color);
        }

        
        private static void CheckMessage(object s, uint color)
        {
            if (!Enabled)
                return;

            if (Epic.Main != null && Epic.Main.ServerController != null && !Epic.Main.ServerController.IsLoaded)
                return;

            Game.Message(s, color);
        }
    }
}
