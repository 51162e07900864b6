/*
 * Turns rarity requests into chest rewards and reports them. GenerateRarity rolls against the
 * cumulative table BattlegroundsConstants.RarityProbabilities. The grant methods send chest and
 * troop rewards to the master server. A world chest grant answers through
 * WorldChestGranted_HandleResponse, which broadcasts the outcome to clients.
 * ChestsRecievedNotification builds a coloured client message listing chest counts.
 */
using Newtonsoft.Json;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Utils;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod
{
    public class RewardsManager
    {
        protected Random _r = new Random();
        /// <summary>
        /// This array is indexed by (int)Rarity in ChestsRecievedNotification, so it needs an entry
        /// for every rarity value passed there; four are defined.
        /// </summary>
        public static GuiColor[] RarityColours = new GuiColor[]
        {
            new GuiColor(255, 255, 255, 100),
            new GuiColor(255, 100, 255, 100),
            new GuiColor(255, 100, 100, 255),
            new GuiColor(255, 255, 178, 100)
        };

        public static GuiColor[] PrizeColours = new GuiColor[]
        {
            new GuiColor(255, 193, 128, 209),
            GuiColor.Goldenrod,
            new GuiColor(255, 255, 100, 100),
            new GuiColor(255, 134, 179, 75)
        };

        public Rarity GenerateRarity(Rarity rarity = Rarity.legendary, int rarity_roll_bonus = 0)
        {
            Rarity outcome = Rarity.common;
            if (rarity is Rarity.legendary)
            {
                // The roll falls in rarity_roll_bonus to 99, so a higher bonus skips the low end
                // of the table, which maps to lower indices. Random.Next needs the bonus to be at
                // most 100.
                int player_roll = _r.Next(rarity_roll_bonus, 100);
                int current_rarity_roll = 0;
                // The loop adds each probability in turn, and the first index whose running total
                // exceeds the roll wins. With example weights 60, 30 and 10, a roll of 75 passes
                // 60, stops at 90 and yields index 1. A roll beyond the total leaves common.
                for (int i = 0; i < BattlegroundsConstants.RarityProbabilities.Length; i++)
                {
                    current_rarity_roll += BattlegroundsConstants.RarityProbabilities[i];
                    if (player_roll < current_rarity_roll)
                    {
                        outcome = (Rarity)i;
                        break;
                    }
                }
            }
            else
            {
                // Any rarity other than legendary is returned unchanged, with no roll.
                outcome = rarity;
            }
            return outcome;
        }

        public static void ChestsRecievedNotification(List<ChestCountDto> chest_values, string reason)
        {
            GeneralClientMessages.AddMessage("You received: ", GuiColor.White);
            // The entries join into one sentence. With [rare x1, common x3], the first entry gets
            // " and " and prints "a rare and ". The last gets " Chests" and prints "3common
            // Chests", with colour codes wrapped around each rarity name.
            for (int i = 0; i < chest_values.Count; i++)
            {
                ChestCountDto chest_value = chest_values[i];
                string prefix = chest_value.Rarity is Rarity.uncommon ? "an " : "a ";
                string result = TextHelper.GetColor(RarityColours[(int)chest_value.Rarity]) + chest_value.Rarity.ToString() + TextHelper.GetColor(GuiColor.White);
                string count_suffix = " ";
                if (i == chest_values.Count - 1)
                {
                    count_suffix += chest_values[chest_values.Count - 1].Count == 1 ? " Chest" : "Chests";

                }
                else if (chest_values.Count > 1)
                {
                    // Middle entries get a comma, and the second-to-last entry gets " and ". A
                    // lone entry takes the last-entry branch above.
                    count_suffix = i == chest_values.Count - 2 ? " and " : ", ";
                }
                if (chest_value.Count == 1)
                {
                    GeneralClientMessages.AddMessage(prefix + result + count_suffix, GuiColor.White);
                }
                else
                {
                    GeneralClientMessages.AddMessage(chest_value.Count.ToString() + result + count_suffix, GuiColor.White);
                }
            }

            GeneralClientMessages.AddMessage(reason, GuiColor.White);
        }

        public void GrantChestToPlayer(Player player, Rarity reward)
        {
            List<ChestCountDto> chest_values = new List<ChestCountDto> { new ChestCountDto(reward, 1) };
            GrantChestsAndTroopsToPlayer(player, chest_values);
        }

        public void GrantWorldChestToPlayer(Player player)
        {
            BattlegroundsPlayerData pd = player.Get<BattlegroundsPlayerData>();
            // The request is asynchronous, and its answer arrives in
            // WorldChestGranted_HandleResponse. That handler matches the answer to a player by
            // CharacterId, not by the player passed here.
            My.MasterServer.Get($"api/BattlegroundsServers/GrantWorldChest/{pd.CharacterId}?steamid=" + pd.SteamId, WorldChestGranted_HandleResponse);
        }

        private void WorldChestGranted_HandleResponse(MasterServer.ResponseToHttpTask task)
        {
            if (!task.Response.IsSuccessStatusCode)
            {
                Game.Message("World Chest Grant Failed");
                return;
            }
            // The code blocks on reading the response body before deserializing it.
            AwardedWorldChestDto reward_value = JsonConvert.DeserializeObject<AwardedWorldChestDto>(task.Response.Content.ReadAsStringAsync().Result);
            Player recipient = (from a in Network.Players
                              where a.Get<BattlegroundsPlayerData>() != null && a.Get<BattlegroundsPlayerData>().CharacterId == reward_value.CharacterId
                              select a).FirstOrDefault();
            // The player has left since the request, so no one is announced.
            if (recipient == null)
            {
                return;
            }
            ChestNetworkMessages.WorldChestOpenedMessage.SendToInitializedClients((Rarity)reward_value.Rarity, recipient.Id, reward_value.WorldChestsObtained);
        }

        public void GrantChestsAndTroopsToPlayer(Player player, List<ChestCountDto> rewards, bool firstWin = false)
        {
            int troops = 0;
            if (firstWin)
            {
                troops = BattlegroundsConstants.DailyWinTroops;
            }
            BattlegroundsPlayerData pd = player.Get<BattlegroundsPlayerData>();

            // Troops are nonzero only on a first win. The reward list is serialized as the POST
            // body, while the character, troops and win flag travel in the query string.
            My.MasterServer.SerializeAndPost($"api/BattlegroundsServers/GrantChestsAndTroops/{pd.CharacterId}?steamid=" + pd.SteamId + "&troops=" + troops + "&firstWin=" + firstWin.ToString(), rewards);
        }
    }

    public class Reward
    {
        public Rarity SelectedRarity;
    }
}
