using System.Collections.Generic;
using Newtonsoft.Json;

namespace BelroTo.Common
{
    /// <summary>
    /// The player's squad as the master server reports it; PlayerIsLeader and PlayerJoinedBattle
    /// are seen from the asking player.
    /// </summary>
    public class SquadDto
    {
        public long SteamLobbyId { get; set; }
        public string AssignedServer { get; set; }
        public bool PlayerIsLeader { get; set; }
        public bool PlayerJoinedBattle { get; set; }
        public bool LookingForBattle { get; set; }
        public List<SquadPlayerDto> Players { get; set; }

        /// <summary>
        /// Equal when every field and every player match, so an unchanged update can be told apart.
        /// </summary>
        public override bool Equals(object obj) => obj is SquadDto && JsonConvert.SerializeObject(obj) == JsonConvert.SerializeObject(this);

        public override int GetHashCode() => JsonConvert.SerializeObject(this).GetHashCode();
    }

    public class SquadPlayerDto
    {
        public long SteamId { get; set; }
        public string Name { get; set; }
        public bool IsLeader { get; set; }
        public bool IsAccepted { get; set; }
    }
}
