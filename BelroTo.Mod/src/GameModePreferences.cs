namespace BelroTo.Mod
{
    /// <summary>
    /// Which game modes the player wants to be matched into; stored in the config file.
    /// </summary>
    public class GameModePreferences
    {
        public bool Conquest;
        public bool Duel;
        public bool EpicBattle;
        public bool Skirmish;
    }
}
