/*
 * Movement order that stores a path as a start point plus up to 21 hex steps, packed as 3-bit
 * direction codes in one long. Assigning MovementDirections encodes points relative to
 * StartPosition, and reading it decodes them back. StartPosition must therefore be set before the
 * path. Json.NET serializes only Id, StartPosition and the packed long.
 */
using BelroTo.Common.HexagonMap;
using BelroTo.Common.Master.Dto.Epic;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BelroTo.Common.Master.Dto.EpicNew
{
    public class MovementOrderDto
    {
        public MovementOrderDto()
        {
        }

        public MovementOrderDto(DiscretePointDto epicCoords)
        {
            StartPosition = epicCoords;
            MovementDirectionsData = 0;
        }

        /// <summary>
        /// StartPosition is assigned first because the path setter encodes each step relative to
        /// it.
        /// </summary>
        public MovementOrderDto(DiscretePointDto epicCoords, List<DiscretePointDto> path)
        {
            StartPosition = epicCoords;
            MovementDirections = path;
        }

        public virtual long Id { get; set; }
        public virtual DiscretePointDto StartPosition { get; set; }
        public virtual long MovementDirectionsData { get; set; }

        [JsonIgnore]
        public IEnumerable<DiscretePointDto> MovementDirections
        {
            get
            {
                CubeCoordinates position = (CubeCoordinates)StartPosition;
                yield return StartPosition;

                for (var i = 0; i < 21; i++)
                {
                    // Code 0 ends the path and codes 1 to 7 map to directions 0 to 6. For data 51,
                    // step 0 reads 3 (direction 2), step 1 reads 6 (direction 5), and step 2 reads
                    // 0 and stops.
                    var direction = (int)((MovementDirectionsData >> (i * 3)) & 0x7) - 1;
                    if (direction == -1)
                        yield break;
                    var next = position.Neighbour(direction);
                    yield return (DiscretePointDto)(position = next);
                }
            }
            set
            {
                MovementDirectionsData = 0;
                var i = 0;
                var last = (CubeCoordinates)StartPosition;
                foreach (var dto in value)
                {
                    // Leading points equal to the start are skipped, so a given path may include
                    // or omit the start.
                    if (i == 0 && last == (CubeCoordinates)dto)
                        continue;
                    // Each point must be an adjacent hex of the one before. Steps past the 21st
                    // do not fit and are dropped.
                    if (i >= 21)
                        break;
                    long direction = last.Direction((CubeCoordinates)dto) + 1;
                    MovementDirectionsData |= direction << (i * 3);
                    last = (CubeCoordinates)dto;
                    i++;
                }
            }
        }
    }
}
