using System;
using System.Collections.Generic;
using BelroTo.Common.Master.Dto.Epic;

namespace BelroTo.Common.Master.Dto.EpicNew
{
    /// <summary>
    /// A fight on the campaign map between an attacking and a defending kingdom.
    /// </summary>
    class BattleDto : IMapEntity
    {
        public long Id { get; set; }
        public long OwnerId { get; set; }
        public DiscretePointDto Position { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Attacking kingdom; the defender is in DefenderKingdomId.
        /// </summary>
        public long KingdomId { get; set; }
        public long DefenderKingdomId { get; set; }

        /// <summary>
        /// Winning kingdom once resolved.
        /// </summary>
        public long WinnerId { get; set; }


        /// <summary>
        /// Participants are kept as ids; the units themselves are sent in their own lists.
        /// </summary>
        public virtual IList<long> AttackerArmiesIds { get; set; }
        public virtual IList<long> DefenderArmiesIds { get; set; }
        public virtual IList<long> AttackerPeasantsIds { get; set; }
        public virtual IList<long> DefenderPeasantsIds { get; set; }

        /// <summary>
        /// Stores the time the Server was started. Use it to compare other ticks or to calculate
        /// turns and time
        /// </summary>
        public virtual long ServerTickStarted { get; set; }

        /// <summary>
        /// This is the turn number when the attackers are allowed to act
        /// </summary>
        public virtual long AttackTurn { get; set; }

        /// <summary>
        /// This is the tick number when the battle should be resolved. (last turn)
        /// </summary>
        public virtual long BattleResolveTick { get; set; }

        public virtual bool Deleted { get; set; }
        public virtual long ServerTurnEnds { get; set; }
    }

    /// <summary>
    /// Full setup handed to a battle server to run one battle.
    /// </summary>
    public class BattleServerDataDto
    {

        public long Id { get; set; }
        public string Name { get; set; }
        public KingdomDto AttackerKingdom { get; set; }
        public KingdomDto DefenderKingdom { get; set; }
        public KingdomDto Winner { get; set; }
        public virtual IList<BattleServerTroopsDto> AttackerUnits { get; set; }
        public virtual IList<BattleServerTroopsDto> DefenderUnits { get; set; }
        public virtual IList<BattlePropsDto> Props { get; set; }
        public virtual string MapName { get; set; }
        /// <summary>
        /// Corners bounding the part of the map the battle is fought on.
        /// </summary>
        public virtual DiscretePointDto MapLowerLeft { get; set; }
        public virtual DiscretePointDto MapUpperRight { get; set; }
        public virtual DateTime StartTime { get; set; }
        public virtual TimeSpan Duration { get; set; }
    }

    /// <summary>
    /// One unit placed on the battle map, with its owner, side and loadout.
    /// </summary>
    public class BattleServerTroopsDto
    {
        public long Id;
        public EpicPlayerWithPassphraseDto Owner;
        public KingdomDto Side;
        public PointDto Position;
        /// <summary>
        /// Facing of the unit on the battle map.
        /// </summary>
        public float Direction;
        public TroopLoadoutDto TroopLoadout;

        public int TroopAmount;
    }

    /// <summary>
    /// A scenery object placed on the battle map.
    /// </summary>
    public class BattlePropsDto
    {
        public string BlueprintPath;
        public PointDto Position;
        public float Direction;
    }
}
