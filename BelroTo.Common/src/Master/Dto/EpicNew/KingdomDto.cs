using System.Collections.Generic;
using System.Drawing;
using BelroTo.Common.Master.Dto.Epic;

namespace BelroTo.Common.Master.Dto.EpicNew
{
    /// <summary>
    /// A playing faction of one campaign instance.
    /// </summary>
    public class KingdomDto : System.IEquatable<KingdomDto>
    {
        public long Id { get; set; }
        public short InstanceId { get; set; }
        public string Name { get; set; }
        //Kingdom colors are saved in one uint value as Abgr (we can also use it to send this type of information through Json.NET
        public uint Color { get; set; }
        public List<long> PlayerIds { get; set; }
        /// <summary>
        /// Map point where the kingdom's home castle stands.
        /// </summary>
        public DiscretePointDto StartPosition { get; set; }

        /// <summary>
        /// Equality is by Id alone; a null other gives false.
        /// </summary>
        public bool Equals(KingdomDto other)
        {
            return Id == other?.Id;
        }

        /// <summary>
        /// Compares two kingdoms by Id; two nulls count as equal. It is not the IEquatable method.
        /// </summary>
        public bool Equals(KingdomDto x, KingdomDto y)
        {
            return x?.Id == y?.Id;
        }

    }
}
