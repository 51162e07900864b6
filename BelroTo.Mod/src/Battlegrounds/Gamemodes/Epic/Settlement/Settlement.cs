/*
 * A named settlement that owns its claimed areas. AddDefaultClaim seeds a new area with six points
 * around an entity, initialises it and records it.
 */
using System.Collections.Generic;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Settlement
{
    public class Settlement
    {
        public string Name;
        List<SettlementArea> Area;

        public Settlement()
        {
            Area = new List<SettlementArea>();
        }

        public SettlementArea AddDefaultClaim(Entity entity)
        {
            var area = new SettlementArea(entity);
            List<Vector2> list = new List<Vector2>();
            // i takes six values, 0 to 300 in steps of 60, and each is offset from the entity's XY
            // position by RadialPosition(i, 10, 10).
            for (int i = 0; i < 360; i += 60)
            {
                list.Add(entity.Position.Translation.XY + MathHelper.RadialPosition(i, 10.0f, 10.0f));
            }

            area.Initialise(list);
            Area.Add(area);
            return area;

        }
    }
}
