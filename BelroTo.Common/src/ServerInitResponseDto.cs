namespace BelroTo.Common
{
    /// <summary>
    /// The master server's answer to a game server joining the servers list: the mode to run and,
    /// for raids, the fief, loot level and troop rules.
    /// </summary>
    public class ServerInitResponseDto
    {
        public ServerType Type { get; set; }
        public string FiefName { get; set; }
        public int LootLevel { get; set; }
        public float AttackerTroopsPerAttackPlayer { get; set; }
        public float DefenderTroopsPerDefendPlayer { get; set; }
        public TroopLossDto AttackerTroopLossOnWin { get; set; }
        public TroopLossDto AttackerTroopLossOnLose { get; set; }
        public TroopLossDto DefenderTroopLossOnWin { get; set; }
        public TroopLossDto DefenderTroopLossOnLose { get; set; }
    }

    /// <summary>
    /// Troops lost = troops died × UsedMultiplier + AddConstant.
    /// </summary>
    public class TroopLossDto
    {
        public float UsedMultiplier { get; set; }
        public float AddConstant { get; set; }
    }
}
