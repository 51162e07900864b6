/*
 * Holds one player as a battleground session uses them: character and Steam ids, inventory and
 * item parts, team and squad assignment, mute expiry, progression blocks, perks, title, clan
 * marking and quests. The type is internal, so only its own assembly can name it. Unlike the other
 * members, CharMorphData is a public field rather than a property.
 */
using System;
using System.Collections.Generic;

namespace BelroTo.Common.Battlegrounds.Dto
{
    internal class BattlegroundsPlayerDto
    {
        public long CharacterId { get; set; }
        public string Name { get; set; }
        public long SteamId { get; set; }
        public List<ItemDto> Inventory { get; set; }
        public List<ItemPartDto> Parts { get; set; }
        public string CharMorphData;
        public int Level { get; set; }
        public int AssignedTeam { get; set; }
        public DateTime MutedUntil { get; set; }
        public long Squad { get; set; }
        public CharacterPointsDto Points { get; set; }
        public CharacterStatsDto Stats { get; set; }
        public CharacterSkillsDto Skills { get; set; }
        public List<PerkDto> Perks { get; set; }
        public List<string> VisualFeatures { get; set; }
        public TitleDto Title { get; set; }
        public DateTime MostRecentFirstWin { get; set; }
        public string ClanEmblem { get; set; }
        public uint ClanEmblemColour { get; set; }
        public string ClanTag { get; set; }
        public bool IsEventInitiator { get; set; }
        public List<QuestDto> Quests { get; set; }
    }
}
