/*
 * Tile contract with a settable terrain type and a 16-bit Alt value.
 */
using System;
using BelroTo.Common.Master.Dto.EpicNew;

namespace BelroTo.Common.Master.Epic {
	public interface ITile {
		TileTerrainType TerrainType { get; set; }
		Int16 Alt { get; set; }
	}
}
