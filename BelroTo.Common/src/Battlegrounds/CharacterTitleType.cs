/*
 * Title placement kinds; None is last with value 2, so the default value is Prefix.
 */
namespace BelroTo.Common.Battlegrounds {
	public enum CharacterTitleType {
		Prefix,
		Suffix,
		None,
	}
}
