/*
 * Sets up a conquest battle for the server from config. InitBattle loads the JSON file, or Default
 * when it is missing. It then turns the spawn positions into ground-aligned transforms and battle
 * times, builds both teams with their main spawnpoints, and hands the bot counts to the AI. The
 * steps run in a fixed order because each reads fields the previous one filled: SetUpTeams needs
 * the spawn transforms, and InitComponents needs the camera spawn.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using BelroTo.Sdk.Internals;

// ReSharper disable ArrangeAccessorOwnerBody

namespace BelroTo.Mod
{
    internal class ConquestBattleInitializer
    {
        /// <summary>
        /// Props whose name starts with this prefix count as reinforcement flags.
        /// </summary>
        public static string FlagPropName = "flag_big_";
        public ConquestBattleConfig BattleConfig;
        public double BattleEnds;

        public double BattleStarts;
        private readonly ConquestBattleServer _server;
        private Transform _firstTeamSpawn;
        private Transform _freeCameraSpawn;
        private Transform _secondTeamSpawn;

        public ConquestBattleInitializer(ConquestBattleServer server)
        {
            _server = server;
        }

        public void InitBattle()
        {
            string jsonPath = BelroTo.GetDataPath("conquestBattleConfig.json");
            if (File.Exists(jsonPath))
            {
                // Replaces the whole config, so a team section missing from the file leaves that
                // team null for the steps below.
                BattleConfig = JsonConvert.DeserializeObject<ConquestBattleConfig>(File.ReadAllText(jsonPath));
            }
            else
            {
                BattleConfig = ConquestBattleConfig.Default;
                Game.Message("Couldn't find file with config, will use default one");
            }

            GetInputValues();
            SetUpTeams();
            SetUpMap();
            InitComponents();
        }

        private void GetInputValues()
        {
            Vector2 firstSpawnPosition = BattleConfig.FirstTeam.SpawnPosition;
            Vector2 secondSpawnPosition = BattleConfig.SecondTeam.SpawnPosition;
            // Z starts at 0 and is then moved onto the ground.
            _firstTeamSpawn = new Transform(new Vector3(firstSpawnPosition, 0)).GetAlignedToGround(true);
            _secondTeamSpawn = new Transform(new Vector3(secondSpawnPosition, 0)).GetAlignedToGround(true);
            // The free camera sits midway between the spawns, 20 up. Default spawns at
            // (200,200,h1) and (100,100,h2) give (150,150,(h1+h2)/2+20).
            _freeCameraSpawn = new Transform((_firstTeamSpawn.Translation + _secondTeamSpawn.Translation) / 2 +
                                             new Vector3(0, 0, 20));

            BelroTo.ConquestBattle.State.BattleStarts = BattleConfig.TimeForBattleToStart;
            BelroTo.ConquestBattle.State.BattleEnds = BattleConfig.TimeForBattleToStart + BattleConfig.Duration;
        }

        private void SetUpTeams()
        {
            // Each spawn is turned toward the other's position, so the two sides start facing each
            // other.
            _firstTeamSpawn = _firstTeamSpawn.LookAt(_secondTeamSpawn.Translation);
            _secondTeamSpawn = _secondTeamSpawn.LookAt(_firstTeamSpawn.Translation);

            // Team ids 1 and 2 match their slots in Game.Teams. Troops starts as the sum of the
            // configured unit counts, and victory points start at 500.
            var blueTeam = new ConquestBattleTeam(
                1,
                BattleConfig.FirstTeam.Name,
                true)
            {
                Troops = BattleConfig.FirstTeam.ConquestUnit.Sum(troops => troops.Count),
                GearKit = BattleConfig.FirstTeam.GearKit,
                ConquestUnits = BattleConfig.FirstTeam.ConquestUnit.ToList(),
                VictoryPoints = 500,
                TeamColor = GuiColor.Blue
            };

            var redTeam = new ConquestBattleTeam(
                2,
                BattleConfig.SecondTeam.Name,
                true)
            {
                Troops = BattleConfig.SecondTeam.ConquestUnit.Sum(troops => troops.Count),
                GearKit = BattleConfig.SecondTeam.GearKit,
                ConquestUnits = BattleConfig.SecondTeam.ConquestUnit.ToList(),
                VictoryPoints = 500,
                TeamColor = GuiColor.Red
            };
            // This installs the teams into Game.Teams and adds the spawnpoints before
            // FinishSettingUp runs on both conquest teams.
            InitializeSpawnPoints(blueTeam, redTeam);
            BelroTo.ConquestBattle.ConquestTeams[0].FinishSettingUp();
            BelroTo.ConquestBattle.ConquestTeams[1].FinishSettingUp();
        }

        private void InitializeSpawnPoints(ConquestBattleTeam firstTeam, ConquestBattleTeam secondTeam)
        {
            // Sorted by the product X·Y of each flag's position. A flag at (10,50) ranks 500, and
            // one at (30,20) ranks 600.
            var reinforcementFlags = (from p in World.Props
                where Helper.Name(p).StartsWith(FlagPropName)
                orderby p.Position.Translation.X * p.Position.Translation.Y
                select p.Position.Translation).ToList();
            Game.Message("reinforcementFlags count " + reinforcementFlags.Count);
            reinforcementFlags.FirstOrDefault();
            reinforcementFlags.LastOrDefault();

            // Slot order matters: slot 0 is an unassigned team, and slots 1 and 2 hold the teams
            // with those ids.
            BelroTo.Game.Teams = new Team[]
            {
                new Team(0, "unassigned", false),
                firstTeam,
                secondTeam
            };
            // Each team's main spawnpoint stands at its configured spawn position.
            ConquestControllers.Spawnpoints.Spawnpoints.Add(new ConquestBattleMainSpawpoint(_firstTeamSpawn) { Id = 0, Team = firstTeam, SpawnPointType = ConquestBattleSpawnpointType.MainSpawnpointType });
            ConquestControllers.Spawnpoints.Spawnpoints.Add(new ConquestBattleMainSpawpoint(_secondTeamSpawn) { Id = 1, Team = secondTeam, SpawnPointType = ConquestBattleSpawnpointType.MainSpawnpointType });
        }

        private void SetUpMap()
        {
        }

        private void InitComponents()
        {
            BelroTo.ConquestBattle.State.FreeCameraSpawn = _freeCameraSpawn;
            // This only stores the counts. Bots appear on the AI's first Update, after the
            // spawnpoints above exist.
            _server.AiManager.SetBotsCount(BattleConfig.FirstTeam.Bots, BattleConfig.SecondTeam.Bots);
        }
    }
}
