/*
 * Holds only a kingdom's numeric id, with no other state.
 */
using BelroTo.Common.Master.Dto.EpicNew;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GameEntities {
    class Kingdom {
        public long Id { get; set; }
    }
}
