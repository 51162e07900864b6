/*
 * Represents a computer-controlled player whose agent is steered by one of two AI helpers, chosen
 * from the equipped weapon. AiAction, called each frame by its owner, binds both helpers to the
 * current agent. It re-picks the nearest living human or bot within a range of 300 whenever the
 * old target is gone or five seconds have passed. It then hands control to the bow helper for bows
 * and crossbows, or to the duelling helper otherwise. BotDisconnect clears every agent reference
 * held by the player and both helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    class AgentAiFakePlayer : PlayerData
    {
        private DuellingAi _duellingAi;
        private BowmanAi _bowmanAi;


        /// <summary>
        /// Stored only on the duelling helper; the bow helper has no settings.
        /// </summary>
        public CombatAiSettings CombatAiSettings
        {
            get => _duellingAi.CombatAiSettings;
            set => _duellingAi.CombatAiSettings = value;
        }

        public Agent TargetAgent;
        public Transform BotsRallyPoint = Transform.Identity;
        public float RecalculateTargetTime = 0f;

        /// <summary>
        /// The duelling helper is created before the CombatAiSettings setter runs, since that
        /// setter writes through it.
        /// </summary>
        public AgentAiFakePlayer(CombatAiSettings settings, string name = "") : base(null)
        {
            if (name != "")
            {
                this.Name = name;
            }
            else
            {
                this.Name = Battlegrounds.Helpers.AiHelper.GetRandomName();
            }

            _duellingAi = new DuellingAi();
            _bowmanAi = new BowmanAi();

            CombatAiSettings = settings;
        }

        internal void BotDisconnect()
        {
            TargetAgent = null;

            // Only a living agent has its HumanAgentData removed.
            if (Agent != null && Agent.IsAlive)
            {
                Agent.Get<HumanAgentData>().Remove();
            }

            _duellingAi.BotAgent = null;
            _duellingAi.TargetAgent = null;
            _bowmanAi.BotAgent = null;
            _bowmanAi.TargetAgent = null;
        }

        internal void AiAction(float frameTime)
        {
            if (Agent == null)
            {
                return;
            }

            _duellingAi.BotAgent = Agent;
            _bowmanAi.BotAgent = Agent;
            
            // Identity means unset, so the helpers keep their previous rally point until a real
            // one is given.
            if (BotsRallyPoint != Transform.Identity)
            {
                _duellingAi.BotsRallyPoint = BotsRallyPoint;
                _bowmanAi.BotsRallyPoint = BotsRallyPoint;
            }
            
            if (TargetAgent != null && !TargetAgent.Valid)
            {
                TargetAgent = null;
            }

            // recalculate if was killed
            if (TargetAgent == null || !TargetAgent.Valid || TargetAgent.IsDead || RecalculateTargetTime < World.Time)
            {
                // Candidates are human agents other than this bot that are alive and either belong
                // to a player or are bots themselves.
                List<Agent> spottedTargetList = TransformHelper.GetAgentInRange(Agent.Position.Translation, 300).Where(
                    x => (x.UserData is HumanAgentData) && (x.Player != null || x.GetPlayerData<PlayerData>().IsBot) && x != Agent && x.IsAlive).ToList();
                // Nearest by straight-line distance. An empty list leaves TargetAgent null, which
                // triggers another search on the next frame.
                TargetAgent = spottedTargetList.OrderBy(p => (p.Position.Translation - Agent.Position.Translation).Length()).FirstOrDefault();

                // Forces a fresh search five seconds after this one, even if the target is still
                // valid.
                RecalculateTargetTime = (float) World.Time + 5;
            }
            
            // An unarmed bot still gets a target but takes no action.
            if (Agent.Get<HumanAgentData>().Inventory.WeaponEquipped == null)
                return;

            if (Agent.Get<HumanAgentData>().Inventory.WeaponEquipped.WeaponType.Equals(WeaponType.Bow) 
                    || Agent.Get<HumanAgentData>().Inventory.WeaponEquipped.WeaponType.Equals(WeaponType.Crossbow))
            {
                // The bow helper ignores TargetAgent and takes the first agent in range that is
                // owned by a player, in whatever order GetAgentInRange returns, so it never
                // targets bots here.
                _bowmanAi.TargetAgent = TransformHelper.GetAgentInRange(Agent.Position.Translation, 300)
                    .FirstOrDefault(x => x.Player != null);
                _bowmanAi.UpdateAction(frameTime);
            }
            else
            {
                _duellingAi.TargetAgent = TargetAgent;
                _duellingAi.UpdateAction(frameTime);
            }
        }

        private static System.Random _random = new System.Random();
    }
}
