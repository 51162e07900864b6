/*
 * Assigns players to the attacker team (Teams[1]) and the defender team (Teams[2]) and measures
 * how far apart the two are. Members of a squad or clan, keyed by GetSquadOrClan, weigh SquadCoef
 * (1.15) and solo players weigh 1. SelectTeamForPlayer places one joining player by these weights
 * and by squad affinity, while RebalanceTeams reshuffles every player at once. GetUnbalancedTeam
 * and NumVolunteerSwapsRequired count both sides as they will be after pending swap flags.
 * ScheduleSwapRandomPlayers or ScheduleSwapPlayers then act on one side through
 * ScheduleSwapPlayer, which defers a live player's move by setting TeamSwapScheduled and moves a
 * dead player at once. All state lives in the shared game teams and player data; the class itself
 * holds only the PredeterminedTeams switch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.GameModes.SequentialBattle;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class BattlegroundsTeamBalancer
    {
        /// <summary>
        /// Weight of one squad or clan member against 1 for a solo player, used in
        /// CalculateTeamWeight and RebalanceTeams; a squad of 4 weighs 4.6.
        /// </summary>
        private const float SquadCoef = 1.15f;
        /// <summary>
        /// Percentage used only by GetUnbalancedTeam: the smaller side must fall below this share
        /// of the larger side before a rebalance is asked for.
        /// </summary>
        private const int RebalanceTeamDifferencePercent = 85;

        /// <summary>
        /// When true, SelectTeamForPlayer puts players whose TeamAssignedByMasterServer is 1 or 2
        /// directly on that team; any other value still goes through the weight logic.
        /// </summary>
        public static bool PredeterminedTeams = false;

        /// <summary>
        /// Counts each side as it will be after pending swaps, then returns the team with too many
        /// players, whose members the rebalance vote asks to swap, or 0 when balanced. A side counts
        /// as short when it is below 85% of the other side and more than 1 player behind. For
        /// example, 10 attackers against 13 defenders gives 10 &lt; 11 and a gap of 3, so 2 is returned.
        /// </summary>
        public static int GetUnbalancedTeam()
        {
            // Only sequential battle and skirmish modes are balanced, and Teams must hold indices
            // 1 and 2; in any other case 0 is reported.
            if ((My.Gamemode is SequentialBattle || My.Gamemode is Skirmish) &&
                BelroTo.Game.Teams != null && BelroTo.Game.Teams.Length >= 3)
            {
                Team attTeam = BelroTo.Game.Teams[1];
                Team defTeam = BelroTo.Game.Teams[2];

                // && binds tighter than ||, so each clause reads as (own team and flag) or (other
                // team and flag). Only entries in this team's Players list are looked at, and each
                // entry's current Team is checked as well.
                int attPlayers = attTeam.Players.Count(playerData =>
                    ((BattlegroundsPlayerData) playerData).Team == attTeam &&
                    playerData.TeamSwapScheduled != (int) TeamSwapScheduling.Denied ||
                    ((BattlegroundsPlayerData) playerData).Team == defTeam &&
                    playerData.TeamSwapScheduled == (int) TeamSwapScheduling.Requested);

                int defPlayers = defTeam.Players.Count(playerData =>
                    ((BattlegroundsPlayerData) playerData).Team == defTeam &&
                    playerData.TeamSwapScheduled != (int) TeamSwapScheduling.Requested ||
                    ((BattlegroundsPlayerData) playerData).Team == attTeam &&
                    playerData.TeamSwapScheduled == (int) TeamSwapScheduling.Denied);

                if (attPlayers < (defPlayers * RebalanceTeamDifferencePercent / 100) && defPlayers - attPlayers > 1)
                {
                    return 2;
                }

                // At most one of the two tests can pass, because the first needs attackers to
                // trail and this one needs defenders to trail.
                if (defPlayers < (attPlayers * RebalanceTeamDifferencePercent / 100) && attPlayers - defPlayers > 1)
                {
                    return 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Schedules each listed player toward toTeam in list order; ScheduleSwapPlayer skips
        /// invalid players and players without PlayerData.
        /// </summary>
        public static void ScheduleSwapPlayers(int toTeam, List<Player> players)
        {
            foreach (var player in players)
            {
                ScheduleSwapPlayer(player, toTeam);
            }
        }

        /// <summary>
        /// Builds the grouping key used throughout the balancer. A positive Squad number wins over
        /// a clan tag, and the prefixes keep squad 7 ("Squad7") apart from a clan tagged "7"
        /// ("Clan7"). Null means the player counts as solo.
        /// </summary>
        public static string GetSquadOrClan(BattlegroundsPlayerData playerData)
        {
            if (playerData.Squad > 0)
            {
                return $"Squad{playerData.Squad}";
            }

            if (!string.IsNullOrEmpty(playerData.ClanTag))
            {
                return $"Clan{playerData.ClanTag}";
            }

            return null;
        }

        /// <summary>
        /// Picks up to numPlayersToSwap random players still on currentTeamID, schedules each to
        /// the other team (1 goes to 2, any other id goes to 1) and returns them. Only valid
        /// players whose Team matches and whose TeamSwapScheduled is -1 are eligible, so fewer
        /// players than asked for may be returned.
        /// </summary>
        public static List<Player> ScheduleSwapRandomPlayers(int currentTeamID, int numPlayersToSwap)
        {
            Random random = new Random();
            List<Player> playersToSwap = new List<Player>();
            Team currentTeam = BelroTo.Game.Teams[currentTeamID];

            for (int squaded = 0; squaded <= 1; squaded++)
            {
                //unsquaded players first, squaded second
                //squaded players are ignored if we have run out of unsquaded players

                List<PlayerData> players = BelroTo.Game.Teams[currentTeamID].Players.Where(p =>
                    {
                        if (p.Team == currentTeam && p.TeamSwapScheduled == -1 &&
                            (squaded == 0
                                ? GetSquadOrClan((BattlegroundsPlayerData) p) == null
                                : GetSquadOrClan((BattlegroundsPlayerData) p) != null))
                        {
                            return p.Player.Valid;
                        }

                        return false;
                    }).ToList();

                // numPlayersToSwap is shared by both passes, so the squad pass only takes what the
                // solo pass could not. Asking for 3 with 2 eligible solos takes both solos, then 1
                // random squad or clan member.
                for (; numPlayersToSwap > 0 && players.Count > 0; numPlayersToSwap--)
                {
                    // The upper bound is exclusive, so any index in the list can come out;
                    // removing that entry afterwards stops the same player from being picked
                    // twice.
                    int indexToTake = random.Next(0, players.Count);

                    ScheduleSwapPlayer(players[indexToTake].Player,
                        (currentTeamID == 1) ? 2 : 1);
                    playersToSwap.Add(players[indexToTake].Player);

                    players.RemoveAt(indexToTake);
                }
            }

            return playersToSwap;
        }

        /// <summary>
        /// Alive players only get TeamSwapScheduled set, and their Team is left unchanged here;
        /// dead players have Team changed immediately. Invalid players and players without
        /// PlayerData are ignored.
        /// </summary>
        public static void ScheduleSwapPlayer(Player player, int toTeam)
        {
            if (!player.Valid)
            {
                return;
            }

            if (player.Get<PlayerData>() != null)
            {
                Game.Message(
                    $"ScheduleSwapPlayer for {player.Get<PlayerData>().Name} to team {toTeam}", 0xFFFFFFFF);

                if (player.Get<PlayerData>().IsAlive())
                {
                    player.Get<PlayerData>().TeamSwapScheduled = toTeam;
                }
                else
                {
                    player.Get<PlayerData>().Team = BelroTo.Game.Teams[toTeam];
                }
            }
        }

        /// <summary>
        /// Counts both sides the same way as GetUnbalancedTeam but with no percentage rule. A gap
        /// of 2 or more returns the gap minus 1, so 12 attackers against 9 defenders returns 2; a
        /// gap of 0 or 1 returns 0.
        /// </summary>
        public static int NumVolunteerSwapsRequired()
        {
            if ((My.Gamemode is SequentialBattle || My.Gamemode is Skirmish) &&
                BelroTo.Game.Teams.Length >= 3)
            {
                Team attTeam = BelroTo.Game.Teams[1];
                Team defTeam = BelroTo.Game.Teams[2];

                int attPlayers = attTeam.Players.Count(
                    playerData => (((BattlegroundsPlayerData) playerData).Team == attTeam &&
                                   playerData.TeamSwapScheduled !=
                                   (int) TeamSwapScheduling.Denied) ||
                                  (((BattlegroundsPlayerData) playerData).Team == defTeam &&
                                   playerData.TeamSwapScheduled ==
                                   (int) TeamSwapScheduling.Requested));
                int defPlayers = defTeam.Players.Count(
                    playerData => (((BattlegroundsPlayerData) playerData).Team == defTeam &&
                                   playerData.TeamSwapScheduled !=
                                   (int) TeamSwapScheduling.Requested) ||
                                  (((BattlegroundsPlayerData) playerData).Team == attTeam &&
                                   playerData.TeamSwapScheduled == (int) TeamSwapScheduling.Denied));

                if (attPlayers - defPlayers >= 2)
                {
                    return (attPlayers - defPlayers) - 1;
                }

                if (defPlayers - attPlayers >= 2)
                {
                    return (defPlayers - attPlayers) - 1;
                }
            }

            return 0;
        }


        /// <summary>
        /// Places one joining player. With PredeterminedTeams set, a master-server assignment of 1
        /// or 2 wins and raises the raid peak count for that side when exceeded. Otherwise a squad
        /// or clan member follows the side holding more of its other members, unless that side is
        /// clearly heavier. Everyone else goes to the lighter side.
        /// </summary>
        public static void SelectTeamForPlayer(BattlegroundsPlayerData data, bool forceSquadAffinity)
        {
            Team attTeam = BelroTo.Game.Teams[1];
            Team defTeam = BelroTo.Game.Teams[2];

            if (PredeterminedTeams)
            {
                if (data.TeamAssignedByMasterServer == 1)
                {
                    Game.Message("Player " + data.Name + " is pre assigned to team 1", 0xFFFFFFFF);
                    data.Team = attTeam;
                    // PeakAttackers is raised only when the game is a RaidGamemode and the team
                    // now holds more players than the stored peak.
                    if (BelroTo.Game is RaidGamemode && attTeam.Players.Count > BelroTo.Raid.PeakAttackers)
                    {
                        BelroTo.Raid.PeakAttackers = attTeam.Players.Count;
                    }

                    return;
                }

                if (data.TeamAssignedByMasterServer == 2)
                {
                    Game.Message("Player " + data.Name + " is pre assigned to team 2", 0xFFFFFFFF);
                    data.Team = defTeam;
                    if (defTeam.Players.Count > BelroTo.Raid.PeakDefenders)
                    {
                        BelroTo.Raid.PeakDefenders = defTeam.Players.Count;
                    }

                    return;
                }
            }

            float attWeight = CalculateTeamWeight(attTeam);
            float defWeight = CalculateTeamWeight(defTeam);

            string squad = GetSquadOrClan(data);

            Game.Message("Player " + data.Name + " is in squad: " + (squad ?? "none"), 0xFFFFFFFF);

            if (squad != null)
            {
                // The joining player is excluded, so only teammates already placed are counted.
                // Equal counts, including none on either side, skip both branches and fall through
                // to the weight choice at the end.
                int attPlayersInSquad = attTeam.Players.Count(
                    playerData => playerData != data && GetSquadOrClan((BattlegroundsPlayerData) playerData) == squad);
                int defPlayersInSquad = defTeam.Players.Count(
                    playerData => playerData != data && GetSquadOrClan((BattlegroundsPlayerData) playerData) == squad);

                if (attPlayersInSquad > defPlayersInSquad)
                {
                    // Joins the squad's side if forced, or if that side is less than 10% heavier
                    // or less than 1 unit heavier. With attWeight 5.3 and defWeight 5.0 the ratio
                    // is 1.06, so the player joins attackers. With 8 against 6 the ratio is 1.33
                    // and the gap is 2, so the player goes to defenders. An empty defending side
                    // (weight 0) also sends the player to defenders unless forced.
                    if (forceSquadAffinity || (defWeight > 0f && ((attWeight / defWeight < 1.1f) || (attWeight - defWeight < 1f))))
                    //attWeight - defWeight < 1 to allow squads to join if there's only 1 player difference
                    {
                        data.Team = attTeam;
                        return;
                    }
                    else
                    {
                        data.Team = defTeam;
                        return;
                    }
                }

                if (defPlayersInSquad > attPlayersInSquad)
                {
                    // The same rule, mirrored for a squad that sits mostly on defenders; an empty
                    // attacking side sends the player to attackers unless forced.
                    if (forceSquadAffinity || (attWeight > 0f && ((defWeight / attWeight < 1.1f) || (defWeight - attWeight < 1f))))
                    {
                        data.Team = defTeam;
                        return;
                    }
                    else
                    {
                        data.Team = attTeam;
                        return;
                    }
                }
            }

            // The lighter side wins; equal weights go to attackers.
            data.Team = attWeight > defWeight ? defTeam : attTeam;
        }

        /// <summary>
        /// Reassigns every networked player that has BattlegroundsPlayerData. Squads and clans are
        /// handed out whole, largest first, each to whichever side has the lower balance value at
        /// that moment. Solo players follow one by one. Then single entries are moved off the end
        /// of the heavier list until the sides differ by at most 1. Squad members are gathered
        /// whatever their team, but solo players take part only if their Team.Id is 1 or 2.
        /// </summary>
        public static void RebalanceTeams()
        {
            List<BattlegroundsPlayerData> attackerList = new List<BattlegroundsPlayerData>();
            List<BattlegroundsPlayerData> defenderList = new List<BattlegroundsPlayerData>();

            float attTeamBalanceValue = 0;
            float defTeamBalanceValue = 0;

            // squads only records which keys have been seen; squadMembers holds each key's member
            // count among networked players.
            List<string> squads = new List<string>();
            Dictionary<string, int> squadMembers = new Dictionary<string, int>();

            List<int> attSoloes = new List<int>();
            List<int> defSoloes = new List<int>();

            foreach (Player player in Network.Players)
            {
                var data = player.Get<BattlegroundsPlayerData>();

                if (data != null)
                {
                    string squad = GetSquadOrClan(data);

                    if (squad != null)
                    {
                        if (!squads.Contains(squad))
                        {
                            squads.Add(squad);
                            squadMembers.Add(squad, 1);
                        }
                        else
                        {
                            squadMembers[squad] += 1;
                        }
                    }
                    else
                    {
                        if (data.Team.Id == 1)
                        {
                            attSoloes.Add(data.Id);
                        }
                        else if (data.Team.Id == 2)
                        {
                            defSoloes.Add(data.Id);
                        }
                    }
                }
            }

            List<string> squadsForAttackers = new List<string>();
            List<string> squadsForDefenders = new List<string>();

            //squads are added to teams largest to smallest
            foreach (var squadName in squadMembers.OrderByDescending(pair => pair.Value).Select(pair => pair.Key))
            {
                // A squad prefers attackers only when strictly more of its members are already
                // there; ties prefer defenders. This preference only decides which list a squad is
                // drawn from first.
                if (BelroTo.Game.Teams[1].Players.Count(data => GetSquadOrClan((BattlegroundsPlayerData) data) == squadName) >
                    BelroTo.Game.Teams[2].Players.Count(data => GetSquadOrClan((BattlegroundsPlayerData) data) == squadName))
                {
                    squadsForAttackers.Add(squadName);
                }
                else
                {
                    squadsForDefenders.Add(squadName);
                }
            }

            int indexOfNextAttSquad = 0;
            int indexOfNextDefSquad = 0;

            int indexOfNextAttSolo = 0;
            int indexOfNextDefSolo = 0;

            // Each pass gives the next squad to the side with the lower balance value, with ties
            // going to defenders. It draws from that side's preferred list and falls back to the
            // other list once that one runs out. Example: squads A (3 members, preferring
            // attackers) and B (2 members, preferring defenders) give B to defenders (2.3), then A
            // to attackers (3.45).
            while (indexOfNextAttSquad < squadsForAttackers.Count || indexOfNextDefSquad < squadsForDefenders.Count)
            {
                bool assignAttacker = attTeamBalanceValue < defTeamBalanceValue;

                var currentList = assignAttacker ? attackerList : defenderList;

                string squad = assignAttacker ? (indexOfNextAttSquad < squadsForAttackers.Count
                    ? squadsForAttackers[indexOfNextAttSquad++]
                    : squadsForDefenders[indexOfNextDefSquad++])
                    : (indexOfNextDefSquad < squadsForDefenders.Count
                        ? squadsForDefenders[indexOfNextDefSquad++]
                        : squadsForAttackers[indexOfNextAttSquad++]);

                //add to balance
                //balance calculated by adding squadCoef for squads
                if (assignAttacker)
                {
                    attTeamBalanceValue += squadMembers[squad] * SquadCoef;
                }
                else
                {
                    defTeamBalanceValue += squadMembers[squad] * SquadCoef;
                }

                AddSquadToTeam(squad, currentList);
            }

            // Solos continue the same alternation at weight 1. Continuing the example with one
            // attacking solo x and defending solos y and z: 3.45 is not below 2.3, so y goes to
            // defenders (3.3), then z (4.3), then x goes to attackers (4.45). The correction loops
            // below then find no gap above 1.
            while (indexOfNextAttSolo < attSoloes.Count || indexOfNextDefSolo < defSoloes.Count)
            {
                bool assignAttacker = attTeamBalanceValue < defTeamBalanceValue;

                var currentList = assignAttacker ? attackerList : defenderList;

                int dataId = assignAttacker ? (indexOfNextAttSolo < attSoloes.Count
                        ? attSoloes[indexOfNextAttSolo++]
                        : defSoloes[indexOfNextDefSolo++])
                    : (indexOfNextDefSolo < defSoloes.Count
                        ? defSoloes[indexOfNextDefSolo++]
                        : attSoloes[indexOfNextAttSolo++]);

                if (assignAttacker)
                {
                    attTeamBalanceValue += 1;
                }
                else
                {
                    defTeamBalanceValue += 1;
                }

                currentList.Add((BattlegroundsPlayerData) BelroTo.Game.Players.First(data => data.Id == dataId));
            }

            //attempted rebalance
            while (attTeamBalanceValue > defTeamBalanceValue + 1f && attackerList.Count > 0)
            {
                var squad = GetSquadOrClan(attackerList[attackerList.Count - 1]);
                float balanceAdjustment = squad != null ? SquadCoef : 1f;
                defenderList.Add(attackerList[attackerList.Count - 1]);
                attackerList.RemoveAt(attackerList.Count - 1);
                attTeamBalanceValue -= balanceAdjustment;
                defTeamBalanceValue += balanceAdjustment;
            }

            while (defTeamBalanceValue > attTeamBalanceValue + 1f && defenderList.Count > 0)
            {
                var squad = GetSquadOrClan(defenderList[defenderList.Count - 1]);
                float balanceAdjustment = squad != null ? SquadCoef : 1f;
                attackerList.Add(defenderList[defenderList.Count - 1]);
                defenderList.RemoveAt(defenderList.Count - 1);
                attTeamBalanceValue += balanceAdjustment;
                defTeamBalanceValue -= balanceAdjustment;
            }

            // Team is only written here, after both lists are final.
            for (int i = 0; i < attackerList.Count; i++)
            {
                attackerList[i].Team = BelroTo.Game.Teams[1];
            }

            for (int i = 0; i < defenderList.Count; i++)
            {
                defenderList[i].Team = BelroTo.Game.Teams[2];
            }
        }

        /// <summary>
        /// Appends every game player whose key equals squad, in BelroTo.Game.Players order.
        /// </summary>
        private static void AddSquadToTeam(string squad, List<BattlegroundsPlayerData> players)
        {
            foreach (BattlegroundsPlayerData data in BelroTo.Game.Players)
            {
                if (GetSquadOrClan(data) == squad)
                {
                    players.Add(data);
                }
            }
        }

        /// <summary>
        /// Sums 1.15 per squad or clan member and 1 per solo player, so 2 squad members and 3 solos
        /// give 5.3; an empty team gives 0.
        /// </summary>
        private static float CalculateTeamWeight(Team team)
        {
            float totalWeight = 0;

            for (var i = 0; i < team.Players.Count; i++)
            {
                var data = (BattlegroundsPlayerData) team.Players[i];
                totalWeight += GetSquadOrClan(data) != null ? SquadCoef : 1;
            }

            return totalWeight;
        }
    }
}
