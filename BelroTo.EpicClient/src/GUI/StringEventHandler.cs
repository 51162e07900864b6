namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui
{
    /// <summary>
    /// Represents string events.
    /// </summary>
    /// <param name="item">The string event.</param>
    internal delegate void StringEventHandler(string item);
}
