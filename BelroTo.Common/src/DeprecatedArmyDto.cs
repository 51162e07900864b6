/*
 * Army record holding its owner, size, garrison flag, position, destination and a list of tagged
 * army orders.
 */
using System.Collections.Generic;

namespace BelroTo.Common
{
    public class DeprecatedArmyDto
    {
        public virtual long Id { get; set; }
        public virtual string Name { get; set; }
        public virtual long Owner { get; set; }
        public virtual int Size { get; set; }
        public virtual bool Garrison { get; set; }
        public virtual PointDto Position { get; set; }
        public virtual PointDto Destination { get; set; }
        /// <summary>
        /// Each entry is a tag-plus-payload container that ArmyOrderConverter can rebuild into the
        /// matching army order class.
        /// </summary>
        public virtual IList<ArmyOrderDto> Orders { get; set; }
    }
}
