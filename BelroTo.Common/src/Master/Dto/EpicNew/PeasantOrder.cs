/*
 * Peasant orders; Capitalize is an alias sharing the value of Castle.
 */
using System;

namespace BelroTo.Common.Master.Dto.EpicNew {
	public enum PeasantOrder {
		Default,
		Convert,
		Castle,
		TeleportCheat,
		Claim,
		Capitalize = Castle,
	}
}
