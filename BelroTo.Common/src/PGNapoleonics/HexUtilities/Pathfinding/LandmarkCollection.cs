namespace PGNapoleonics.HexUtilities.Pathfinding
{
    /// <summary>
    /// Landmarks for the distance estimate; the boards here keep none and estimate by Heuristic alone.
    /// </summary>
    public class LandmarkCollection
    {
    }
}
