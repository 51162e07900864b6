namespace BelroTo.Sdk.Internals
{
    /// <summary>
    /// Defines common behaviors for an animator.
    /// </summary>
    [System.Flags]
    public enum AnimatorFlags : int
    {
        /// <summary>
        /// No special flags are set.
        /// </summary>
        None = 0,

        /// <summary>
        /// Prevents the animator from taking fading progress from other animations.
        /// </summary>
        PreventFadeProgress = (1 << 0),

        // Members callers use; the ones set to an existing member are other spellings of it
        ResetTriggers = (1 << 1),
        Forward = None,
    }
}
