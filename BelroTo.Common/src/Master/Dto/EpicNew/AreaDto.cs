/*
 * Area made of an id and a list of discrete points; equality compares ids only, and a null other
 * is never equal.
 */
using System.Collections.Generic;
using BelroTo.Common.Master.Dto.Epic;

namespace BelroTo.Common.Master.Dto.EpicNew
{
    class AreaDto:System.IEquatable<AreaDto>
    {
        public long Id { get; set; }
        public IList<DiscretePointDto> Coordinates { get; set; }

        public bool Equals(AreaDto other)
        {
            return Id == other?.Id;
        }
    }
}
