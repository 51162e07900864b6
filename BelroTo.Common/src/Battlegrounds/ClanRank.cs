/*
 * Clan ranks; NotInClan aliases None at 0, so an unset rank reads as not in a clan.
 */
namespace BelroTo.Common.Battlegrounds {
	public enum ClanRank {
		None,
		Member,
		Lieutenant,
		Leader,
		Captain,
		Grunt,
		Officer,
		NotInClan = None,
	}
}
