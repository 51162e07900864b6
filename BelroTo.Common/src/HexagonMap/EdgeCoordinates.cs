/*
 * Identifies a hex edge as a hex's cube coordinates plus a direction index, converted from a
 * discrete point.
 */
using BelroTo.Common.Master.Dto.Epic;

namespace BelroTo.Common.HexagonMap
{
    public struct EdgeCoordinates
    {
        public EdgeCoordinates(DiscretePointDto coords, int direction)
        {
            Coordinates = (CubeCoordinates) coords;
            Direction = direction;
        }

        public CubeCoordinates Coordinates;
        public int Direction;
    }
}
