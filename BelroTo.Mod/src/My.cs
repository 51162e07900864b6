/*
 * Static access point for the mod's singleton systems, the current game mode and a shared
 * MasterServer client.
 */
using BelroTo.Mod.Systems.Account;
using BelroTo.Mod.Systems.Barracks;
using BelroTo.Mod.Systems.MainMenu;
using BelroTo.Mod.Utils;

namespace BelroTo.Mod
{
      internal static class My
    {

        public static MainMenuSystem MainMenu => MainMenuSystem.Instance;
        public static AccountSystem Account => AccountSystem.Instance;
        public static BarracksSystem Barracks => BarracksSystem.Instance;

        /// <summary>
        /// The ??= pattern builds the client on the first read only, and later reads return that
        /// same instance.
        /// </summary>
        public static MasterServer MasterServer => _masterServer ?? (_masterServer = new MasterServer());

        public static Gamemode Gamemode => BelroTo.Game;

        private static MasterServer _masterServer;

        public static Items HACK_Items;
    }
}
