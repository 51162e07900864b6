/*
 * 3D vector with three float components.
 */
namespace BelroTo.Common
{
    public class Vector3Dto
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
    }
}
