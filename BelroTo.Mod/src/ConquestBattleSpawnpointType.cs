/*
 * Holds the spawn settings shared by spawnpoints of one kind, with two static presets: main
 * spawnpoints wait 2 and take up to 200 players, and ordinary ones wait 1 and take up to 5.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// The network actions hand these preset instances to spawnpoints by reference, so changing a
    /// preset's property changes it for every spawnpoint that uses it.
    /// </summary>
    internal class ConquestBattleSpawnpointType
    {
        #region Public Properties

        /// <summary>
        /// Neither preset sets AttachmentModel or PropName, so both are null there.
        /// </summary>
        public ItemModel AttachmentModel { get; set; }

        public string PropName { get; set; }

        #endregion Public Properties

        #region Public Fields

        /// <summary>
        /// Default barracks spawnpoint
        /// </summary>
        public static ConquestBattleSpawnpointType MainSpawnpointType = new ConquestBattleSpawnpointType
        {
            BaseDelay = 2,
            MaxPlayers = 200,
            PlayersFactor = 0
        };

        /// <summary>
        /// Default ordinal spawnpoint
        /// </summary>
        public static ConquestBattleSpawnpointType OrdinalSpawnpointType = new ConquestBattleSpawnpointType
        {
            BaseDelay = 1,
            MaxPlayers = 5,
            PlayersFactor = 3
        };

        #endregion Public Fields

        #region Public Properties

        public int BaseDelay { get; set; }

        public int MaxPlayers { get; set; }

        public int PlayersFactor { get; set; }

        #endregion Public Properties
    }
}
