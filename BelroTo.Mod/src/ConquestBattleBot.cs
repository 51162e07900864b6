/*
 * A computer-controlled player that joins a team with a random name and fights the nearest enemy.
 * When built on the server it claims its team's first spawnpoint. SpawnAgent links the spawned
 * fighter to both a bow AI and a melee AI, and it claims the spawnpoint again each time that
 * fighter dies. Each UpdateAi call refreshes the target when needed, then runs the bow AI or the
 * melee AI depending on the equipped weapon.
 */
using System;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class ConquestBattleBot : ConquestBattlePlayerData
    {
        /// <summary>
        /// One generator is shared by all bots, for both names and unit picks, so bots created in
        /// the same moment don't draw the same sequence.
        /// </summary>
        private static readonly Random _rnd = new Random();

        /// <summary>
        /// Each bot draws from this list with replacement, so two bots can end up with the same
        /// name.
        /// </summary>
        internal static readonly string[] _botnames =
        {
            "Clint Eastbot", "Bot Marley", "Bot Dylan", "The Botfather", "Bot Bernanke", "Vladimir Botin",
            "Johann Sebastian Bot", "Napoleon Botaparte", "Barack Botama", "Botney Spears", "George W. Bot",
            "Humphrey Botgart", "Pol Bot", "Harry Botter", "Bot Springsteen", "Bot Dog", "Botweiser",
            "Bothole Surfer",
            "Ludwig van Bothoven", "Jon Bot Jovi", "Albot Einstein", "Steven Spielbot", "Greta Garbot",
            "Ozzy Osbot",
            "Robot De Niro", "Botthead", "David Botie"
        };

        private readonly BowmanAi _bowmanAi;

        private readonly DuellingAi _duellingAi;
        /// <summary>
        /// World.Time of the last target search. A new search is forced once more than 10 has
        /// passed.
        /// </summary>
        private double _lastTargetChecking;

        private Agent _targetAgent;

        public ConquestBattleBot(ConquestBattleTeam team) : base(null)
        {
            Team = team;
            _duellingAi = new DuellingAi();
            _duellingAi.CombatAiSettings = CombatAiSettings.Default;
            _bowmanAi = new BowmanAi();
            Name = _botnames[_rnd.Next(_botnames.Length)];
            // Only the server claims a spawnpoint. Elsewhere the bot is built without one.
            if (Network.IsServer)
                SelectSpawnpoint();
        }

        public Agent BotAgent { get; set; }

        public override bool Valid
        {
            get { return true; }
        }

        public override ConquestBattleUnit SelectedUnit
        {
            // If the unit is null or has run out, a new weighted random pick replaces it on read.
            // So the value can change between reads, and it stays null once the team has no
            // troops.
            get
            {
                if (base.SelectedUnit == null || base.SelectedUnit.Count == 0)
                    base.SelectedUnit = SelectRandomUnit();
                return base.SelectedUnit;
            }
            set { base.SelectedUnit = value; }
        }

        public void UpdateAi(float time)
        {
            // There is nothing to drive until SpawnAgent has provided a living agent.
            if (BotAgent == null || !BotAgent.Valid || BotAgent.IsDead)
                return;

            CheckTarget(time);

            // With no enemy or no weapon, all control flags are cleared so the bot stands idle
            // instead of repeating its last input.
            if (_targetAgent == null || BotAgent.Get<HumanAgentData>().Inventory.WeaponEquipped == null)
            {
                BotAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.None;
                return;
            }
            // A bow selects the ranged AI. Any other weapon falls to the duelling AI.
            if (BotAgent.Get<HumanAgentData>().Inventory.WeaponEquipped.WeaponType.Equals(WeaponType.Bow))
                _bowmanAi.UpdateAction(time);
            else
                _duellingAi.UpdateAction(time);
        }

        private void CheckTarget(float time)
        {
            double now = World.Time;
            // A search runs when the current target is gone or dead, or every 10 units of
            // World.Time so that a closer enemy can take over.
            if (_targetAgent == null ||
                !_targetAgent.Valid ||
                _targetAgent.IsDead ||
                World.Time - _lastTargetChecking > 10)
            {
                _lastTargetChecking = now;
                // Picks the nearest living character agent of another team by straight-line
                // distance. FirstOrDefault gives null when none exists, which UpdateAi treats as
                // idle.
                _targetAgent = World.Agents.Where(
                    x => x.GetPlayerData<PlayerData>().Team != Team &&
                         x.IsAlive &&
                         x.Get<HumanAgentData>().IsCharacterAgent())
                    .OrderBy(p => (p.Position.Translation - BotAgent.Position.Translation).Length()).FirstOrDefault();

                // Both AIs always share the same target, whichever one the weapon selects.
                _duellingAi.TargetAgent = _targetAgent;
                _bowmanAi.TargetAgent = _targetAgent;
            }
        }

        public override Agent SpawnAgent(Transform pos)
        {
            // The returned agent is also stored on both AIs, so they act through the bot's current
            // body after each respawn.
            Agent agent = SuperKludge.SpawnFighter(pos);
            // The fighter's agent data, as PlayerData.SpawnAgent gives a player's agent.
            agent.CreateAndGet<HumanAgentData>();
            BotAgent = agent;
            _duellingAi.BotAgent = agent;
            _bowmanAi.BotAgent = agent;
            agent.Get<HumanAgentData>().PlayerData = this;
            ConquestBattleNetworkAiSync.BotSpawnedMessage.SendToInitializedClientsExcludeServer(Id, agent.Id);
            // Each death runs SelectSpawnpoint again, adding the bot back to its team's spawnpoint
            // for the next spawn.
            agent.Get<HumanAgentData>().Died += SelectSpawnpoint;
            return agent;
        }

        public override bool IsAlive()
        {
            return BotAgent != null && BotAgent.Valid && BotAgent.IsAlive;
        }

        private ConquestBattleUnit SelectRandomUnit()
        {
            var team = (ConquestBattleTeam)Team;
            if (team.Troops <= 0)
                return null;
            // This is a pick weighted by unit count. With units of count 3 and 5 (Troops 8), a
            // pick of 0 to 2 returns the first unit and 3 to 7 the second.
            int pick = _rnd.Next(team.Troops);
            foreach (ConquestBattleUnit troopType in team.ConquestUnits)
            {
                pick -= troopType.Count;
                if (pick < 0)
                    return troopType;
            }
            return null;
        }

        private void SelectSpawnpoint()
        {
            // First throws when the team has no spawnpoint, so spawnpoints must already be
            // registered when a bot is built on the server.
            SelectedSpawnpoint = ConquestControllers.Spawnpoints.Spawnpoints
                .First(spawnpoint => spawnpoint.Team == Team);
            SelectedSpawnpoint.AddPlayer(this);
        }
    }
}
