/*
 * Internal contract for map entities: a 64-bit id, owner and kingdom, plus a settable grid
 * position.
 */
using System;

namespace BelroTo.Common.Master.Dto.EpicNew {
	internal interface IMapEntity {
		Int64 Id { get; set; }
		Int64 OwnerId { get; set; }
		Int64 KingdomId { get; set; }
		BelroTo.Common.Master.Dto.Epic.DiscretePointDto Position { get; set; }
	}
}
