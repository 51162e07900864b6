/*
 * Converts waypoints both ways between EpicWaypoint and WaypointDto, copying id, name, position
 * and prop id; the prop type travels in the DTO as its machine name.
 */
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;

namespace BelroTo.Mod
{
    static class WaypointMapper
    {
        public static WaypointDto Map(this EpicWaypoint waypoint)
        {
            // A waypoint without a prop type gives a null name, which the reverse mapping reads as
            // having no prop.
            return new WaypointDto()
            {
                Id = waypoint.Id,
                Name = waypoint.Name,
                Position = Vector3Map.Map(waypoint.Position),
                PropId = waypoint.PropId,
                PropType = waypoint.PropType?.MachineName
            };
        }
        
        public static EpicWaypoint Map(this WaypointDto waypoint)
        {
            // HasProp is not carried in the DTO: it becomes true exactly when a prop type name is
            // present, and only then is the type looked up by name.
            return new EpicWaypoint()
            {
                Id = waypoint.Id,
                Name = waypoint.Name,
                Position = Vector3Map.Map(waypoint.Position),
                PropId = waypoint.PropId,
                HasProp = waypoint.PropType != null,
                PropType = waypoint.PropType != null ? EpicTypesClasses.TypeByName<PropType>(waypoint.PropType) : null,
            };
        }
    }
}
