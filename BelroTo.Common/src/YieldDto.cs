/*
 * Yield record: type, tile, id, byte quality and a 3D position.
 */
namespace BelroTo.Common
{
    public class YieldDto
    {
        public int TypeId { get; set; }
        public int TileId { get; set; }
        public long Id { get; set; }
        public byte Quality { get; set; }
        public Vector3Dto Position { get; set; }
    }
}
