/*
 * Defines four clan views: full details, a map status card with stronghold id and days since a
 * stronghold, details extended with a status message and our clan's upkeep and chest currency, and
 * a short summary.
 */
using System;
using Newtonsoft.Json;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class ClanDetailsDto
    {
        public Int32 Id { get; set; }
        public String Name { get; set; }
        public String PreferredDataCenter { get; set; }
        public String Description { get; set; }
        public ClanPrivacy Privacy { get; set; }
        public String Tag { get; set; }
        public String Emblem { get; set; }
        /// <summary>
        /// A UInt32, the same type as the values in ClanCreationInfoDto.BackgroundColours.
        /// </summary>
        public UInt32 BackgroundColour { get; set; }
        public String Leader { get; set; }
        public Int32 MemberCount { get; set; }
        public Int32 NumStrongholdsCreated { get; set; }
    }

    public class ClanMapStatusDto
    {
        public Int32 Id { get; set; }
        public String Name { get; set; }
        public String Emblem { get; set; }
        public UInt32 BackgroundColour { get; set; }
        public Int32 MemberCount { get; set; }
        public Int64 StrongholdID { get; set; }
        public Int32 DaysSinceStronghold { get; set; }
    }

    /// <summary>
    /// Inherits every ClanDetailsDto member, so it can be passed wherever ClanDetailsDto is
    /// expected, and adds StatusMessage as a StringID rather than text.
    /// </summary>
    public class ClanDetailsWithStatusMessageDto : ClanDetailsDto
    {
        public StringID StatusMessage { get; set; }
        public Int32 OurClanWeeklyUpkeep { get; set; }
        public Int32 OurClanChestCurrency { get; set; }
    }

    /// <summary>
    /// Shares Id, Name, MemberCount, PreferredDataCenter and Privacy with ClanDetailsDto but is a
    /// separate type, not its base, so neither converts to the other.
    /// </summary>
    public class ClanSummaryDto
    {
        public Int32 Id { get; set; }
        public String Name { get; set; }
        public Int32 MemberCount { get; set; }
        public String PreferredDataCenter { get; set; }
        public ClanPrivacy Privacy { get; set; }
    }
}
