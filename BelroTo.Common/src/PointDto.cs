/*
 * 2D point stored as two public float fields rather than properties.
 */
namespace BelroTo.Common
{
    public class PointDto
    {
        public float X;
        public float Y;
    }
}
