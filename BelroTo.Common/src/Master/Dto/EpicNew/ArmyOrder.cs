/*
 * Army orders; Default has value 0, so an unset order reads as Default.
 */
namespace BelroTo.Common.Master.Dto.EpicNew {
	public enum ArmyOrder {
		Default,
		Charge
	}
}
