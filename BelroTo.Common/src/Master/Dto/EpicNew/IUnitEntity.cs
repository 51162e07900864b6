/*
 * Extends map entities with read-only values for a unit: its movement order, troop amount, battle
 * link, speed points, lock state and view distance.
 */
using System;
using BelroTo.Common.Master.Dto.Epic;

namespace BelroTo.Common.Master.Dto.EpicNew {
	internal interface IUnitEntity : IMapEntity {
		MovementOrderDto MovementOrder { get; }
		Int32 Amount { get; }
		Int64 BattleId { get; }
		Int32 SpeedPoints { get; }
		Int32 SpeedPointsPerTurn { get; }
		Int32 TilesPerTick { get; }
		Boolean IsLocked { get; }
		Int32 ViewDistance { get; }
	}
}
