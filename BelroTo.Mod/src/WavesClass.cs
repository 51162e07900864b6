namespace BelroTo.Mod
{
    /// <summary>
    /// Spawn classes for bot waves.
    /// </summary>
    public enum WavesClass
    {
        Peasant = 0,
        Warrior = 1,
        Assassin = 2,
        Knight = 3,
        Scout = 4,
        Guard = 5,
        Charger = 6,
        Boss = 7,
        /// <summary>
        /// Length is the count of the real classes, 8. Keep it last and one more than Boss, or
        /// loops and arrays sized by it break.
        /// </summary>
        Length = 8,

        // Other spelling callers use (OnBotBreachedCastle): the light skirmishing class
        Skirmisher = Scout,
    }
}
