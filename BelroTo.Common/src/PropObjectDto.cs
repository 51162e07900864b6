/*
 * Placed prop record: ids, type, existence flag, model index, position, rotation, version, quality
 * and tagged logic.
 */
namespace BelroTo.Common
{
    public class PropObjectDto
    {
        public long Id { get; set; }
        /// <summary>
        /// GridId is a signed byte (-128 to 127) and TileId is a short (-32768 to 32767), so larger
        /// values cannot be stored.
        /// </summary>
        public sbyte GridId { get; set; }
        public short TileId { get; set; }
        public int LocalId { get; set; }
        public int TypeId { get; set; }
        public bool Exists { get; set; }
        public int ModelIndex { get; set; }
        public Vector3Dto Position { get; set; }
        public QuaternionDto Rotation { get; set; }
        public int Version { get; set; }
        public byte Quality { get; set; }
        public PropLogicDto PropLogic { get; set; }
    }
}
