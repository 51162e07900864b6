using System.Collections.Generic;
using BelroTo.Common.Master.Dto.Epic;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map;
using PGNapoleonics.HexUtilities.Pathfinding;
using PGNapoleonics.HexUtilities;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic
{
    /// <summary>
    /// Converts between DiscretePointDto map coordinates and the hex board of one EpicTerrainHexMap
    /// and runs the bidirectional search on that board.
    /// </summary>
    internal class EpicPathfinding
    {
        private EpicTerrainHexMap _terrainHexMap;
        public EpicPathfinding(EpicTerrainHexMap terrainHexMap)
        {
            _terrainHexMap = terrainHexMap;
        }

        /// <summary>
        /// Path to the target
        /// </summary>
        /// <param name="start"></param>
        /// <param name="target"></param>
        /// <param name="defaultCost">If this is true we WANNA optimize for the most efficient path,
        /// regardless of terrain costs and such, this is used to find inwards edge for battlefields,
        /// since we find straight path, with default cost, this ensures that
        /// we aren't wasting it on costs and enemy loanlands</param>
        /// <returns></returns>
        public IEnumerable<DiscretePointDto> PathToPoint(DiscretePointDto start, DiscretePointDto target, int zoneOfControlLayer, bool defaultCost = false)
        {
            IDirectedPath path;
            if (defaultCost)
                path = (BidirectionalPathfinder.FindDirectedPathFwdDefaultCost(
                            _terrainHexMap.GetHexByCoordinate(start),
                                _terrainHexMap.GetHexByCoordinate(target), _terrainHexMap.Board,zoneOfControlLayer));
            else
                path = (BidirectionalPathfinder.FindDirectedPathFwd(
                                _terrainHexMap.GetHexByCoordinate(start),
                                _terrainHexMap.GetHexByCoordinate(target), _terrainHexMap.Board,zoneOfControlLayer));
            // A null path means no route was found; callers then get an empty sequence, not null.
            if (path == null)
                yield break;
            // The method is an iterator, so the search only runs when the result is first
            // enumerated.
            foreach (var pathSegment in path)
                yield return pathSegment.StepCoords.Epic;
        }

    }
}
