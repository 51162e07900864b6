using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// Scene.Raycast takes its hit by ref; callers that receive the hit as an out argument come
    /// here (C# tries extension methods when no instance overload fits).
    /// </summary>
    internal static class SceneExtensions
    {
        public static bool Raycast(this Scene scene, Vector3 origin, Vector3 direction, RaycastFlags flags, PhysicsFilter filter, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            return scene.Raycast(origin, direction, flags, filter, ref hit);
        }
    }
}
