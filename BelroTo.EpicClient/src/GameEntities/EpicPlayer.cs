/*
 * Wraps an epic player by keeping only its id; SourceData looks up the player data through
 * TheEpic.Entity on each read.
 */
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GameEntities {
    class EpicPlayer {
        public EpicPlayer(EpicPlayerDto epicPlayerDto) {
            SourceId = epicPlayerDto.Id;
        }

        public long SourceId { get; set; }
        public EpicPlayerDto SourceData => TheEpic.Entity<EpicPlayerDto>(SourceId);
    }
}
