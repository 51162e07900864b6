/*
 * Chest reward tables for raid results by loot level 1 to 5, granted per player and reported to
 * that player's client. Each grant method picks the row for its outcome. GrantRewards turns the
 * row into chest counts, grants them with troops and sends a notification. The method then returns
 * the counts plus a royal flag. Only winners at level 5 can receive a royal chest.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Sdk.Gui;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Common;
using System;
using System.Collections.Generic;

namespace BelroTo.Mod
{
    public class RaidRewardsManager : RewardsManager
    {
        /// <summary>
        /// Each row is (common, rare, epic) chest counts, indexed by loot level minus one.
        /// </summary>
        private List<Tuple<int, int, int>> WinnersRewards = new List<Tuple<int, int, int>>
        {
            new Tuple<int, int, int>(7, 5, 1),
            new Tuple<int, int, int>(8, 5, 1),
            new Tuple<int, int, int>(8, 6, 1),
            new Tuple<int, int, int>(9, 6, 2),
            new Tuple<int, int, int>(10, 8, 2)
        };

        private List<Tuple<int, int, int>> AttackersLosersRewards = new List<Tuple<int, int, int>>
        {
            new Tuple<int, int, int>(4, 2, 0),
            new Tuple<int, int, int>(5, 2, 0),
            new Tuple<int, int, int>(6, 3, 0),
            new Tuple<int, int, int>(7, 4, 0),
            new Tuple<int, int, int>(8, 5, 0)
        };

        private List<Tuple<int, int, int>> DefendersLosersRewards = new List<Tuple<int, int, int>>
        {
            new Tuple<int, int, int>(4, 3, 0),
            new Tuple<int, int, int>(5, 3, 0),
            new Tuple<int, int, int>(6, 4, 0),
            new Tuple<int, int, int>(7, 5, 0),
            new Tuple<int, int, int>(8, 6, 0)
        };

        public Tuple<int, int, int, int> GrantWinnerRewards(Player player, int loot_level, bool dailyWin)
        {
            // A loot level outside 1 to 5 makes the list indexer throw.
            Tuple<int, int, int> rewards = WinnersRewards[loot_level - 1];

            bool got_royal = false;

            // A royal chest is possible only at level 5, and only when _r.NextFloat() returns at
            // least 0.99.
            if (loot_level == 5)
                got_royal = _r.NextFloat() >= 0.99f;

            GrantRewards(player, rewards, "For winning a raid battle!", got_royal, dailyWin);

            // The fourth item is 1 when a royal chest was granted, otherwise 0.
            return new Tuple<int, int, int, int>(rewards.Item1, rewards.Item2, rewards.Item3, got_royal ? 1 : 0);
        }

        public Tuple<int, int, int, int> GrantAttackersLosersRewards(Player player, int loot_level)
        {
            Tuple<int, int, int> rewards = AttackersLosersRewards[loot_level - 1];

            // Losers never get a royal chest, and the daily-win flag stays false.
            GrantRewards(player, rewards, "For participating in a raid battle!");

            return new Tuple<int, int, int, int>(rewards.Item1, rewards.Item2, rewards.Item3, 0);
        }

        public Tuple<int, int, int, int> GrantDefendersLosersRewards(Player player, int loot_level)
        {
            Tuple<int, int, int> rewards = DefendersLosersRewards[loot_level - 1];

            GrantRewards(player, rewards, "For participating in a raid battle!");

            return new Tuple<int, int, int, int>(rewards.Item1, rewards.Item2, rewards.Item3, 0);
        }

        private void GrantRewards(Player player, Tuple<int, int, int> rewards, string reason, bool royal_chest = false, bool dailyWin = false)
        {
            List<ChestCountDto> chests = new List<ChestCountDto>();

            // Zero counts are left out. Example: the attackers' level 1 row (4, 2, 0) yields 4
            // common and 2 rare chests and no epic.
            if (rewards.Item1 > 0)
                chests.Add(new ChestCountDto(Rarity.Common, rewards.Item1));

            if (rewards.Item2 > 0)
                chests.Add(new ChestCountDto(Rarity.Rare, rewards.Item2));

            if (rewards.Item3 > 0)
                chests.Add(new ChestCountDto(Rarity.Epic, rewards.Item3));

            if (royal_chest)
                chests.Add(new ChestCountDto(Rarity.Royal, 1));

            GrantChestsAndTroopsToPlayer(player, chests, dailyWin);

            // The client is told the same counts and reason after the grant.
            BattlegroundsNetworkMessages.ChestsReceivedNotification.SendToClient(player, rewards.Item1, rewards.Item2, rewards.Item3, royal_chest ? 1 : 0, reason);
        }
    }
}
