/*
 * Settings and progress for one epic world instance. These cover its identity and websocket
 * endpoint, tick and turn counters and timings, an optional pause, battle timing and capacity
 * limits, peasant spawning and distribution rates, per-player caps, and tile claim and conversion
 * costs.
 */
using System;
using BelroTo.Common.Master.Dto.EpicNew.Events;

namespace BelroTo.Common.Master.Dto.EpicNew
{
    class EpicInstanceDto
    {
        public short InstanceId { get; set; }
        public string Name { get; set; }
        public string World { get; set; }
        public string WebsocketUri { get; set; }
        public int WebsocketPort { get; set; }
        public int ElapsedTicks { get; set; }
        public int ElapsedTurns { get; set; }
        public TimeSpan PrimeTime { get; set; }
        public TimeSpan TickTime { get; set; }
        /// <summary>
        /// TurnTime is a plain short count, while PrimeTime and TickTime are TimeSpan values.
        /// </summary>
        public short TurnTime { get; set; }
        public PauseEventDto PauseEvent { get; set; }
        public TimeSpan BattleFightTime { get; set; }
        public TimeSpan BattleWarmupTime { get; set; }
        /// <summary>
        /// Battle server and slot limits are 16-bit, the same width as
        /// EpicBattleSlotDto.ServerNumber.
        /// </summary>
        public Int16 BattleMaxServers { get; set; }
        public Int16 BattleMaxSlots { get; set; }
        /// <summary>
        /// Spawn and distribution rates are floats, so they can be fractional per tile or per kill;
        /// the guaranteed individual spawn is a whole number.
        /// </summary>
        public float PeasantsSpawnPerOwnedTile { get; set; }
        public float PeasantsSpawnPerControlledTile { get; set; }
        public int PeasantsSpawnIndividualGuaranteed { get; set; }
        public float PeasantsDistributionPerOwnedTile { get; set; }
        public float PeasantsDistributionPerTroopConversion { get; set; }
        public float PeasantsDistributionPerTroopKilledEnemy { get; set; }
        public float PeasantsDistributionPerPlayerKilledEnemy { get; set; }
        public int PlayerMaximumPeasants { get; set; }
        public int PlayerMaximumArmies { get; set; }
        public int PlayerMaximumPeasantsPerUnit { get; set; }
        public int PlayerMaximumTroopsPerUnit { get; set; }
        public int TurnsToClaimCastle { get; set; }
        public int PeasantsConvertTileCost { get; set; }
        public int PeasantsClaimTileCost { get; set; }
    }
}
