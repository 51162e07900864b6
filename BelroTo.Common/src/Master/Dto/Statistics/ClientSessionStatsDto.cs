/*
 * Per-session client statistics: the player's Steam id, start and end times, frame rate, ping and
 * chat data. It also holds one long counter per game mode or screen, vote proposals, gained
 * experience and location.
 */
using System;
using System.Collections.Generic;
using BelroTo.Common.Master.Dto.Statistics;

namespace BelroTo.Common.Master.Dto.Statistics
{
    public class ClientSessionStatsDto
    {
        public long SteamId { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime GamePurchaseDate { get; set; }
        public int FPS { get; set; }
        public int Ping { get; set; }
        public string LastChatMessage { get; set; }
        public int ChatMessagesNumber { get; set; }
        /// <summary>
        /// These counters, along with CountryCode and City, are public fields rather than
        /// properties. Json.NET serializes public fields by default, but code that reads only
        /// properties will skip them.
        /// </summary>
        public long Duel;
        public long SequentialBattle;
        public long Deathmatch;
        public long Development;
        public long EpicBattle;
        public long Skirmish;
        public long MapEditor;
        public long MainMenu;
        public long Tutorial;
        public long Epic;
        public long Barracks;
        public long BarracksEquipment;
        public long BarracksCharacter;
        public long BarracksMatchmaking;
        public List<VotingStatisticsDto> VoteProposals { get; set; }
        public int SessionGainedXp { get; set; }
        public int SessionGainedCp { get; set; }
        public string CountryCode;
        public string City;
    }
}
