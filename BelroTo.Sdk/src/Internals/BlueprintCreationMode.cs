namespace BelroTo.Sdk.Internals
{
    /// <summary>
    /// Defines creation attributes of a given blueprint.
    /// </summary>
    public enum BlueprintCreationMode : int
    {
        /// <summary>
        /// Create a renderer and a collider for this blueprint.
        /// </summary>
        Both,

        /// <summary>
        /// Create a blueprint that is only graphically active.
        /// </summary>
        Graphics,

        /// <summary>
        /// Create a blueprint that is only physically active.
        /// </summary>
        Physics,

        // Other spellings callers use
        Default = Both,
        Full = Both,
        Instantiate = Both,
        Instanced = Both,
        InheritAll = Both,
        FinishedAtFull = Both,
        Model = Graphics,
        Phantom = Graphics,
        DesignTime = Graphics,
        CreateInactive = Graphics,
        Body = Physics,
    }
}
