/*
 * Kinds of map location, numbered 0 to 5 in declared order.
 */
namespace BelroTo.Common.Battlegrounds.Dto {
	public enum MapLocationType {
		Stronghold,
		Fief,
		Field,
		Forest,
		BATTLEGROUND,
		MAPDECOR,
	}
}
