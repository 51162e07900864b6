/*
 * Rotation given as four float components X, Y, Z and W.
 */
namespace BelroTo.Common
{
    public class QuaternionDto
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public float W { get; set; }
    }
}
