using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BelroTo.Common.Battlegrounds.Dto {
	/// <summary>
	/// Sent as names, but the explicit numbers also pin the values used anywhere the state is
	/// stored as an integer.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum ArmyOrderState {
		Enlisting = 0,
		Marching = 1,
		Ambushed = 2,
		WaitForChooseTimeslot = 3,
		WaitForOtherAttack = 4,
		AttackScheduled = 5,
		DefendScheduled = 6,
		Attacking = 7,
		Defending = 8,
		Disbanded = 9,
		Arrived,
		Attack,
		ENGAGED,
		// the map draws the armies in the states before InCombat (StrategicMapUI.UpdateArmies): a moving army is among them
		Moving,
		InCombat,
		InObjective,
		InRetreat,
		RespawningRaiders,
		SIEGE,
		AMBUSHED = Ambushed,
		ENLIST = Enlisting,
		March = Marching,
		MARCH = Marching,
		WaitForOtherBattle = WaitForOtherAttack,
	}
}
