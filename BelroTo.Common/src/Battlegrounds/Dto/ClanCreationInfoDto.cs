/*
 * Supplies the choices for creating a clan: background colour values and colour names in separate
 * lists, emblem names, data centers by id and name, and whether a minimum generation has been
 * reached.
 */
using System;
using System.Collections.Generic;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class ClanCreationInfoDto
    {
        public List<UInt32> BackgroundColours { get; set; }
        public List<String> BackgroundColourNames { get; set; }
        public List<String> Emblems { get; set; }
        public List<DataCenterNameDto> DataCenters { get; set; }
        public bool MinGenerationReached { get; set; }
    }

    /// <summary>
    /// Pairs a data center id with its display name.
    /// </summary>
    public class DataCenterNameDto
    {
        public Int32 Id { get; set; }
        public String Name { get; set; }
    }
}
