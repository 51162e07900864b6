/*
 * Extension methods convert between the 2D point DTO and the Vector3 and Point types, copying only
 * X and Y.
 */
using BelroTo.Common;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    static class PointMapper
    {
        public static Vector3 Map(this PointDto dto)
        {
            // Z is always set to 0, so a round trip through MapToPoint keeps X and Y but drops any
            // Z.
            return new Vector3(dto.X, dto.Y, 0);
        }
        
        public static PointDto MapToPoint(this Vector3 vector)
        {
            return new PointDto()
            {
                X = vector.X,
                Y = vector.Y
            };
        }

        public static PointDto MapToPoint(this Point point)
        {
            return new PointDto()
            {
                X = point.X,
                Y = point.Y
            };
        }
    }
}
