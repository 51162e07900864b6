using System.Collections.Generic;
using BelroTo.Common.Master.Dto.Epic;

namespace BelroTo.Common.Master.Dto.EpicNew
{
    /// <summary>
    /// Peasants working to claim a tile over several turns.
    /// </summary>
    class TileClaimInProgressDto : IMapEntity
    {
        public long Id { get; set; }
        public long OwnerId { get; set; }
        public long KingdomId { get; set; }
        public DiscretePointDto Position { get; set; }

        // The array of peasant ids sent to the claim operation
        public List<long> PeasantIds { get; set; }

        /// <summary>
        /// Stores the time the Server was started. Use it to compare other ticks or to calculate
        /// turns and time
        /// </summary>
        public long ServerTickStarted { get; set; }

        // This is the turn number when all peasants are allowed to act upon the tile
        public long ServerTurnEnds { get; set; }

        // The amount of peasants that are required to convert a certain tile
        public int PeasantsRequired { get; set; }

        public bool Deleted { get; set; }
    }
}
