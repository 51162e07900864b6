/*
 * A server-side bot that stands in for a player. It takes a random name, joins a spawnpoint and,
 * when spawned, hands its agent to a melee AI and a bow AI. Each update it re-picks the nearest
 * living enemy when needed. It then runs the bow AI if the equipped weapon is a bow and the
 * duelling AI otherwise. Dying triggers a new spawnpoint choice, so the bot keeps cycling back
 * into the battle.
 */
using System;
using System.Linq;
using BelroTo.Mod.GameModes.SequentialBattle.NetworkInteraction;
using BelroTo.Mod.GameModes.SequentialBattle.SpawnPoints;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Mod.GameModes.SequentialBattle.Controllers;

namespace BelroTo.Mod.GameModes.SequentialBattle.Server
{
    class SequentialBattleBot : SequentialBattlePlayerData
    {
        /// <summary>
        /// One generator is shared by all bots, so two bots can still draw the same name.
        /// </summary>
        private static readonly Random _rnd = new Random();

        private static readonly string[] _botnames =
        {
            "Clint Eastbot", "Bot Marley", "Bot Dylan", "The Botfather", "Bot Bernanke", "Vladimir Botin",
            "Johann Sebastian Bot", "Napoleon Botaparte", "Barack Botama", "Botney Spears", "George W. Bot",
            "Humphrey Botgart", "Pol Bot", "Harry Botter", "Bot Springsteen", "Bot Dog", "Botweiser", "Bothole Surfer",
            "Ludwig van Bothoven", "Jon Bot Jovi", "Albot Einstein", "Steven Spielbot", "Greta Garbot", "Ozzy Osbot",
            "Robot De Niro", "Botthead", "David Botie"
        };

        private readonly BowmanAi _bowmanAi;
        private readonly DuellingAi _duellingAi;
        private double _lastTargetChecking;
        private Agent _targetAgent;

        /// <summary>
        /// A spawnpoint is chosen here only on the server.
        /// </summary>
        public SequentialBattleBot(SequentialBattleTeam team) : base(null)
        {
            Team = team;
            _duellingAi = new DuellingAi();
            _duellingAi.CombatAiSettings = CombatAiSettings.Default;

            _bowmanAi = new BowmanAi();

            Name = _botnames[_rnd.Next(_botnames.Length)];

            if (Network.IsServer)
            {
                SelectSpawnpoint();
            }
        }

        public override bool Valid
        {
            get { return true; }
        }

        public void UpdateAi(float time)
        {
            // Nothing is done until an agent exists, is valid and is alive.
            if ((Agent == null) || !Agent.Valid || Agent.IsDead)
            {
                return;
            }

            CheckTarget(time);

            // With no target or no equipped weapon, all control flags are cleared and neither AI
            // runs.
            if (_targetAgent == null || Agent.Get<HumanAgentData>().Inventory.WeaponEquipped == null)
            {
                Agent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.None;
                return;
            }

            if (Agent.Get<HumanAgentData>().Inventory.WeaponEquipped.WeaponType.Equals(WeaponType.Bow))
            {
                _bowmanAi.UpdateAction(time);
            }
            else
            {
                _duellingAi.UpdateAction(time);
            }
        }

        /// <summary>
        /// A new target is chosen when the old one is missing, invalid or dead, or when more than
        /// 10 units of World.Time have passed since the last check. Example: checked at 100, so at
        /// 111 it re-picks even if the target is alive. Candidates are living character agents of
        /// another team, sorted by straight-line distance, and the result is null if there are
        /// none. Both AIs get the same target.
        /// </summary>
        private void CheckTarget(float time)
        {
            var timer = World.Time;

            if ((_targetAgent == null) || !_targetAgent.Valid || _targetAgent.IsDead ||
                World.Time - _lastTargetChecking > 10)
            {
                _lastTargetChecking = timer;
                var enemies =
                    World.Agents.Where(
                        x =>
                            x.GetPlayerData<PlayerData>().Team != Team && x.IsAlive &&
                            x.Get<HumanAgentData>().IsCharacterAgent());
                _targetAgent = enemies.OrderBy(p => (p.Position.Translation - Agent.Position.Translation).Length())
                    .FirstOrDefault();

                _duellingAi.TargetAgent = _targetAgent;
                _bowmanAi.TargetAgent = _targetAgent;
            }
        }

        /// <summary>
        /// Binds the new agent to both AIs and links the agent back to this bot. It then tells
        /// clients which agent belongs to which bot id. The Died handler makes the bot choose a
        /// spawnpoint again after each death.
        /// </summary>
        public override Agent SpawnAgent(Transform pos)
        {
            var newAgent = SuperKludge.SpawnFighter(pos);
            Agent = newAgent;

            _duellingAi.BotAgent = newAgent;
            _bowmanAi.BotAgent = newAgent;

            newAgent.Get<HumanAgentData>().PlayerData = this;

            SequentialBattleNetworkAiSync.BotSpawnedMessage.SendToInitializedClientsExcludeServer(Id, newAgent.Id);
            newAgent.Get<HumanAgentData>().Died += SelectSpawnpoint;

            return (newAgent);
        }


        /// <summary>
        /// Picks one spawnpoint from the controller's full list and registers this bot with it.
        /// </summary>
        private void SelectSpawnpoint()
        {
            SelectedSpawnpoint = SequentialControllers.Spawnpoints.Spawnpoints.GetRandom();
            SelectedSpawnpoint.AddPlayer(this);
        }
    }
}
