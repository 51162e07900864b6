/*
 * Full player record: id, selected home, name, password field, characters, armies, waypoints and
 * faction info.
 */
using System.Collections.Generic;

namespace BelroTo.Common
{
    public class PlayerDto
    {
        public virtual int Id { get; set; }
        public virtual GridTileIdDto SelectedHomeId { get; set; }
        public virtual string Name { get; set; }
        public virtual string PlayerPassword { get; set; }
        public virtual IList<CharacterDto> Characters { get; set; }
        public virtual IList<DeprecatedArmyDto> Armies { get; set; }
        /// <summary>
        /// Waypoints and FactionInfo are not virtual, unlike the members above, so subclasses
        /// cannot override them.
        /// </summary>
        public List<WaypointDto> Waypoints { get; set; }
        public FactionInfoDto FactionInfo { get; set; }
    }
}
