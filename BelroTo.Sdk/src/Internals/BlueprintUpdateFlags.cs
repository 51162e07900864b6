namespace BelroTo.Sdk.Internals
{
    /// <summary>
    /// Specifies granularity to update bounds in a blueprint after the post-physics phase.
    /// </summary>
    [System.Flags]
    public enum BlueprintUpdateFlags : uint
    {
        /// <summary>
        /// Do not update any bounds, this is the default behavior.
        /// </summary>
        None = 0,

        /// <summary>
        /// Update the physics AABB of this blueprint each post-physics simulation step.
        /// </summary>
        PhysicsBounds = (1 << 0),

        /// <summary>
        /// Update the visual AABB of this blueprint each post-physics simulation step.
        /// </summary>
        VisualBounds = (1 << 1)
    }
}
