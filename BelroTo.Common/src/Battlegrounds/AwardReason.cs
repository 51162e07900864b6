/*
 * Award reasons, written to JSON as names; the upper-case members are aliases sharing existing
 * values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BelroTo.Common.Battlegrounds {
	[JsonConverter(typeof(StringEnumConverter))]
	public enum AwardReason {
		None,
		LevelUp,
		Retirement,
		Chest,
		AUTHORIZED,
		LEVEL = LevelUp,
		LOOTCHEST = Chest,
		RETIRE = Retirement,
	}
}
