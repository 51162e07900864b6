using System.Collections.Generic;
using System.Linq;
using BelroTo.Common.Master.Dto.Epic;
using PGNapoleonics.HexUtilities;

namespace BelroTo.Common.HexagonMap
{
    /// <summary>
    /// A set of hexes of a board (those off the board are left out) and its outline.
    /// </summary>
    internal class HexArea<THex, TData> where THex : IHex
    {
        private readonly HashSet<CubeCoordinates> _hexes;

        public HexArea(IBoard<IHex> board, IEnumerable<DiscretePointDto> coordinates)
        {
            _hexes = new HashSet<CubeCoordinates>(coordinates.Select(c => (CubeCoordinates)c)
                .Where(c => board.IsOnboard(new HexCoords(c))));
        }

        /// <summary>
        /// The edges between the area and the hexes outside it, one closed outline after another,
        /// each walked edge by edge around the corners the edges share.
        /// </summary>
        public IEnumerable<EdgeCoordinates> OrderedOutlinesEdges()
        {
            var walked = new HashSet<(CubeCoordinates, int)>();
            foreach (CubeCoordinates first in _hexes)
            {
                for (int firstDirection = 0; firstDirection < 6; firstDirection++)
                {
                    if (_hexes.Contains(first.Neighbour(firstDirection)) || walked.Contains((first, firstDirection)))
                        continue;

                    CubeCoordinates hex = first;
                    int direction = firstDirection;
                    do
                    {
                        walked.Add((hex, direction));
                        yield return new EdgeCoordinates((DiscretePointDto)hex, direction);

                        // Sides d and d + 1 share a corner with the neighbours in those directions;
                        // when the second is inside, the outline goes on along its side d - 1.
                        int next = (direction + 1) % 6;
                        if (_hexes.Contains(hex.Neighbour(next)))
                        {
                            hex = hex.Neighbour(next);
                            direction = (direction + 5) % 6;
                        }
                        else
                        {
                            direction = next;
                        }
                    } while (hex != first || direction != firstDirection);
                }
            }
        }
    }
}
