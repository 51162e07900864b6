/*
 * Converts engine vectors and quaternions to and from their DTO forms as extension methods. Each
 * component is copied by name with no scaling or reordering, and quaternions keep the X, Y, Z, W
 * order in both directions.
 */
using BelroTo.Common;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    static class Vector3Map
    {
        public static Vector3Dto Map(this Vector3 vector)
        {
            return new Vector3Dto()
            {
                X = vector.X,
                Y = vector.Y,
                Z = vector.Z
            };
        }

        public static Vector3 Map(this Vector3Dto dto)
        {
            return new Vector3(dto.X, dto.Y, dto.Z);
        }

        public static Quaternion Map(this QuaternionDto dto)
        {
            return new Quaternion(dto.X, dto.Y, dto.Z, dto.W);
        }

        public static QuaternionDto Map(this Quaternion rotation)
        {
            return new QuaternionDto()
            {
                X = rotation.X,
                Y = rotation.Y,
                Z = rotation.Z,
                W = rotation.W
            };
        }
    }
}
