using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common.Battlegrounds.Dto;

namespace BelroTo.Common
{
    /// <summary>
    /// Tuning values shared by client and server. The backend's own numbers are not in the code;
    /// the ones here are chosen so that every rule reading them works. Arrays indexed by
    /// ServerType have an entry for every server type.
    /// </summary>
    public static class BattlegroundsConstants
    {
        public const int DailyWinTroops = 100;

        /// <summary>
        /// Chance in percent of each rarity, in enum order from Common; the rest of 100 stays Common.
        /// </summary>
        public static readonly int[] RarityProbabilities = { 60, 25, 10, 5 };

        private static int[] PerServerType(int other, params Tuple<ServerType, int>[] values)
        {
            var result = Enumerable.Repeat(other, (int)ServerType.Max).ToArray();
            foreach (var value in values)
                result[(int)value.Item1] = value.Item2;
            return result;
        }

        public static class Server
        {
            public const int MaxLateJoinSeconds = 600;
            public const int MaxRaidTeamDifference = 2;

            public static readonly int[] RequiredPlayersPerServer = PerServerType(2,
                Tuple.Create(ServerType.SequentialBattle, 16), Tuple.Create(ServerType.TwoVsTwo, 4),
                Tuple.Create(ServerType.Skirmish, 10), Tuple.Create(ServerType.EpicBattle, 20),
                Tuple.Create(ServerType.Raid, 10), Tuple.Create(ServerType.Waves, 1), Tuple.Create(ServerType.Lobby, 1));

            /// <summary>
            /// 0: no switch to that server type is recommended.
            /// </summary>
            public static readonly int[] MinPlayersOnOtherServerToRecommendSwitch = PerServerType(0,
                Tuple.Create(ServerType.Skirmish, 10), Tuple.Create(ServerType.SequentialBattle, 10));

            public static readonly int[] MaxPlayersOnServerForPlayerCountNotification = PerServerType(0,
                Tuple.Create(ServerType.Duel, 4), Tuple.Create(ServerType.Skirmish, 4), Tuple.Create(ServerType.SequentialBattle, 4));
        }

        public static class Xp
        {
            /// <summary>
            /// XP at which each level from 1 to 50 starts (index 0 is unused); each level takes 500 more than the last.
            /// </summary>
            public static readonly int[] LevelXp = Enumerable.Range(0, 51).Select(level => level < 2 ? 0 : 250 * (level - 1) * level).ToArray();

            public static readonly int MaxXp = LevelXp[50];

            /// <summary>
            /// XP past MaxXp needed for each succession; a generation beyond Count can't retire again.
            /// </summary>
            public static readonly List<int> SuccessionXp = new List<int> { 100000, 200000, 300000, 400000, 500000 };

            /// <summary>
            /// Chests given on reaching a level.
            /// </summary>
            public static readonly Dictionary<int, List<ChestCountDto>> LootBoxes = new Dictionary<int, List<ChestCountDto>>
            {
                { 10, new List<ChestCountDto> { new ChestCountDto(Rarity.Common, 1) } },
                { 20, new List<ChestCountDto> { new ChestCountDto(Rarity.Uncommon, 1) } },
                { 30, new List<ChestCountDto> { new ChestCountDto(Rarity.Rare, 1) } },
                { 40, new List<ChestCountDto> { new ChestCountDto(Rarity.Royal, 1) } },
            };

            public static readonly List<ChestCountDto> ChestsForTutorial = new List<ChestCountDto> { new ChestCountDto(Rarity.Common, 1) };

            /// <summary>
            /// The highest level whose start the XP has reached, from 1 to 50.
            /// </summary>
            public static int GetLevelForXp(int xp)
            {
                int level = 1;
                while (level < 50 && xp >= LevelXp[level + 1])
                    level++;
                return level;
            }
        }
    }
}
