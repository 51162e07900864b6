/*
 * Terrain types with fixed values 0 to 5; Farm, Plain, Forrest and Plateau are aliases of existing
 * values.
 */
namespace BelroTo.Common.Master.Dto.EpicNew {
	public enum TileTerrainType {
		Field = 0,
		Forest = 1,
		Water = 2,
		Mountain = 3,
		Hill = 4,
		Settlement = 5,
		Farm = Field,
		Plain = Field,
		Forrest = Forest,
		Plateau = Hill,
	}
}
