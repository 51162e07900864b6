/*
 * Lists the kinds of map objective that JSON carries as member names rather than numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BelroTo.Common.Battlegrounds.Dto {
	/// <summary>
	/// Serialized as names.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum MapObjectiveType {
		InnerFief,
		OuterFief,
		Stronghold,
		AbandonedVillage,
		Castle,
		/// <summary>
		/// FIEF is a distinct value, 5, not an alias of either fief above.
		/// </summary>
		FIEF,
		/// <summary>
		/// STRONGHOLD adds no new value; it shares 2 with Stronghold.
		/// </summary>
		STRONGHOLD = Stronghold,
	}
}
