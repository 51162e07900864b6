namespace BelroTo.Sdk.Internals
{
    /// <summary>
    /// Specifies granularity to update state in a body after the post-physics phase.
    /// </summary>
    [System.Flags]
    public enum BodyUpdateFlags : uint
    {
        /// <summary>
        /// Do not update any state, this is the default behavior.
        /// </summary>
        None = 0,

        /// <summary>
        /// Update the bounds AABB of this body each post-physics simulation step.
        /// </summary>
        Bounds = (1 << 0),

        // Members callers use; the ones set to an existing member are other spellings of it
        Default = Bounds,
        Mass = (1 << 1),
    }
}
