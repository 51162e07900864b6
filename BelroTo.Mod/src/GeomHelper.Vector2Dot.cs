/*
 * Adds a Dot extension on Vector2 that sums the products of the matching X and Y components.
 */
namespace BelroTo.Mod
{
    using global::BelroTo.Sdk.Internals;

    internal static partial class GeomHelper
    {
        #region Public Methods

        public static float Dot(this Vector2 vector1, Vector2 vector2)
        {
            return vector1.X * vector2.X + vector1.Y * vector2.Y;
        }
        #endregion
    }
}
