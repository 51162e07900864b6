/*
 * Battle settings, loaded from JSON or taken from Default: a start delay, a duration, and for each
 * team a name, a 2D spawn position, gear kit names, a bot count and starting units. In Default,
 * each team gets five bots and one unit.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class ConquestBattleConfig
    {
        public static readonly ConquestBattleConfig Default = new ConquestBattleConfig
        {
            TimeForBattleToStart = 30,
            Duration = 1200,
            FirstTeam = new ConquestBattleTeamConfig
            {
                Name = "Grey Order",
                SpawnPosition = new Vector2(200, 200),
                GearKit = new[] {"teuton_a", "twohand"},
                Bots = 5,
                ConquestUnit = new[] {new ConquestBattleUnit()}
            },
            SecondTeam = new ConquestBattleTeamConfig
            {
                Name = "Druzhina",
                SpawnPosition = new Vector2(100, 100),
                GearKit = new[] {"rus_lamellar_b", "polearm"},
                Bots = 5,
                ConquestUnit = new[] {new ConquestBattleUnit()}
            }
        };

        /// <summary>
        /// Start delay. The battle's end time is this value plus Duration, so the defaults give a
        /// start at 30 and an end at 1230.
        /// </summary>
        public int TimeForBattleToStart { get; set; }

        public int Duration { get; set; }

        public ConquestBattleTeamConfig FirstTeam { get; set; }

        public ConquestBattleTeamConfig SecondTeam { get; set; }
    }

    internal class ConquestBattleTeamConfig
    {
        public string Name { get; set; }

        /// <summary>
        /// Only X and Y are given; the height comes from aligning to the ground at load.
        /// </summary>
        public Vector2 SpawnPosition { get; set; }

        public string[] GearKit { get; set; }

        /// <summary>
        /// Passed to the AI, which creates this many bots on its first update.
        /// </summary>
        public int Bots { get; set; }

        /// <summary>
        /// The team's Troops total is the sum of these units' Count.
        /// </summary>
        public ConquestBattleUnit[] ConquestUnit { get; set; }
    }
}
