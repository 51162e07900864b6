using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    /// <summary>
    /// Per-player state of the conquest battle: the unit the player fights as and the spawnpoint
    /// the player waits at.
    /// </summary>
    internal class ConquestBattlePlayerData : PlayerData
    {
        public ConquestBattlePlayerData(Player player) : base(player)
        {
        }

        public ConquestBattlePlayerData()
        {
        }

        public virtual ConquestBattleUnit SelectedUnit { get; set; }

        public AbstractConquestBattleSpawnpoint SelectedSpawnpoint { get; set; }
    }

    /// <summary>
    /// A kind of troop a team can spawn as: its gear and how many troops of it are left. Read
    /// from conquestBattleConfig.json on the server and sent to the clients by id.
    /// </summary>
    internal class ConquestBattleUnit
    {
        public ConquestBattleUnit()
        {
        }

        public ConquestBattleUnit(int id)
        {
            Id = id;
        }

        public int Id { get; set; }

        public string Name { get; set; }

        public int Count { get; set; }

        public List<AbstractItemPart> Gear { get; set; } = new List<AbstractItemPart>();

        /// <summary>
        /// Item part keys of the unit's gear as written in the config file.
        /// </summary>
        public string[] GearKeys { get; set; }

        /// <summary>
        /// Turns GearKeys into Gear on the server; unknown keys are skipped (Items.PartByKey
        /// logs them).
        /// </summary>
        public void LoadGear()
        {
            Gear = GearKeys
                .Select(Items.PartByKey)
                .Where(part => part != null)
                .ToList();
        }
    }
}
