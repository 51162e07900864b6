/*
 * Board contract for directed pathfinding: an on-board test, a range heuristic, landmarks, and
 * per-exit step costs that take a zone-of-control layer.
 */
namespace PGNapoleonics.HexUtilities.Pathfinding
{
    public interface IDirectedNavigableBoard
    {
        #region Methods and Properties

        LandmarkCollection Landmarks { get; }
        int Heuristic(int range);
        bool IsOnboard(HexCoords coords);
        int DirectedStepCost(
          IHex hex, Hexside hexsideExit, int zoneOfControlLayer);
        int DirectedStepDefaultCost(IHex hex, Hexside hexsideExit, int zoneOfControlLayer);
        #endregion


    }
}
