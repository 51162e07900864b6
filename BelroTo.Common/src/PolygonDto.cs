/*
 * Polygon given as a list of 2D vertices.
 */
using System.Collections.Generic;

namespace BelroTo.Common
{
    public class PolygonDto
    {
        public List<PointDto> Vertices { get; set; }
    }
}
