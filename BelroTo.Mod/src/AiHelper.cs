using System;

namespace BelroTo.Mod.Battlegrounds.Helpers
{
    /// <summary>
    /// Helpers for the AI players.
    /// </summary>
    internal static class AiHelper
    {
        private static readonly Random _random = new Random();

        /// <summary>
        /// A name from the bot name list (ConquestBattleBot._botnames).
        /// </summary>
        public static string GetRandomName()
        {
            return ConquestBattleBot._botnames[_random.Next(ConquestBattleBot._botnames.Length)];
        }
    }
}
