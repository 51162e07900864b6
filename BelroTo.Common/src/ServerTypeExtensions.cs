namespace BelroTo.Common
{
    public static class ServerTypeExtensions
    {
        /// <summary>
        /// The casual modes joined straight from the lobby or a menu (Lobby, Duel, Hold Your
        /// Ground, Arena) skip the matchmaking queue without a bypass permission; every other
        /// server type is matched.
        /// </summary>
        public static bool BypassableWithoutPermission(this ServerType serverType)
        {
            switch (serverType)
            {
                case ServerType.Lobby:
                case ServerType.Duel:
                case ServerType.Waves:
                case ServerType.Arena:
                case ServerType.BattlegroundsDmArena:
                    return true;
                default:
                    return false;
            }
        }
    }
}
