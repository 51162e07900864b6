/*
 * Two castle map entities. HomeCastleDto is built from a kingdom, reuses that kingdom's id as its
 * own id, owner id and kingdom id, and sits at the kingdom's start position. CastleDto is a named
 * castle with an area, a count of committed peasants and a deletion flag.
 */
using BelroTo.Common.Master.Dto.Epic;

namespace BelroTo.Common.Master.Dto.EpicNew
{
    class HomeCastleDto : IMapEntity
    {
        public HomeCastleDto(KingdomDto kingdomDto)
        {
            Id = kingdomDto.Id;
            KingdomId = kingdomDto.Id;
            OwnerId = kingdomDto.Id;
            Position = kingdomDto.StartPosition;
        }

        public long Id { get; set; }
        public long OwnerId { get; set; }
        public long KingdomId { get; set; }
        public DiscretePointDto Position { get; set; }
    }


    class CastleDto : IMapEntity  
    {
        public long Id { get; set; }
        public long OwnerId { get; set; }
        public long KingdomId { get; set; }
        public string Name { get; set; }
        public AreaDto Area { get; set; }
        public DiscretePointDto Position { get; set; }
        public int CommittedPeasants { get; set; }

        public bool Deleted { get; set; }
    }
}
