/*
 * Troop kinds, numbered 0 to 3 from PeasantsTroops through Heavy.
 */
namespace BelroTo.Common.Master.Dto.EpicNew {
	public enum EpicTroopsType {
		PeasantsTroops,
		Light,
		Medium,
		Heavy
	}
}
