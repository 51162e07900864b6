/*
 * Polygons convert to and from their DTO form one vertex at a time through the point mappers, so
 * vertices keep their order and come back with Z of 0.
 */
using System.Linq;
using BelroTo.Common;

namespace BelroTo.Mod
{
    static class PolygonMapper
    {
        public static Polygon Map(this PolygonDto dto)
        {
            // ToList builds a new list, so the result shares no vertex list with the source.
            return new Polygon()
            {
                Vertices = dto.Vertices.Select((pointDto) => pointDto.Map()).ToList()
            };
        }
        
        public static PolygonDto Map(this Polygon polygon)
        {
            return new PolygonDto()
            {
                Vertices = polygon.Vertices.Select((vertex) => vertex.MapToPoint()).ToList()
            };
        }
    }
}
