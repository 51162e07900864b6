using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Common;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// Server-side bot: a player data without a connection whose agent is driven by a hierarchical
    /// state machine. Each subclass names the root state; the machine (re)starts whenever the bot
    /// gets a new agent and is updated by the AI manager every battle frame.
    /// </summary>
    internal abstract class Bot : AbstractBot
    {
        /// <summary>
        /// Values start at 1 so the casts callers use ((Difficulty)Random.Next(3, 6), i + 2) all
        /// name a member.
        /// </summary>
        public enum Difficulty
        {
            Trivial = 1,
            Very_Easy = 2,
            Easy = 3,
            Normal = 4,
            Hard = 5
        }

        public enum ELookAtType
        {
            Ahead,
            TargetAgent,
            FollowMovementDir = Ahead,
            LookAtTarget = TargetAgent
        }

        public static readonly Random Random = new Random();

        protected static readonly string[] _botnames =
        {
            "Clint Eastbot", "Bot Marley", "Bot Dylan", "The Botfather", "Bot Bernanke", "Vladimir Botin",
            "Johann Sebastian Bot", "Napoleon Botaparte", "Barack Botama", "Botney Spears", "George W. Bot",
            "Humphrey Botgart", "Pol Bot", "Harry Botter", "Bot Springsteen", "Bot Dog", "Botweiser",
            "Bothole Surfer", "Ludwig van Bothoven", "Jon Bot Jovi", "Albot Einstein", "Steven Spielbot",
            "Greta Garbot", "Ozzy Osbot", "Robot De Niro", "Botthead", "David Botie"
        };

        /// <summary>
        /// Bot ids start above the ids of connected players and stay within 12 bits, the size the
        /// player data id is sent with.
        /// </summary>
        private const int BOT_ID_START = 2048;
        private const int BOT_ID_COUNT = 2000;
        private static int _nextBotId;

        /// <summary>
        /// Seconds a bot waits after a decision before the next one may be taken, by difficulty.
        /// </summary>
        private static readonly Dictionary<Difficulty, float> ReactionTime = new Dictionary<Difficulty, float>
        {
            { Difficulty.Trivial, 1.2f },
            { Difficulty.Very_Easy, 0.9f },
            { Difficulty.Easy, 0.6f },
            { Difficulty.Normal, 0.4f },
            { Difficulty.Hard, 0.25f }
        };

        private readonly HSM _hsm;
        private double _lastDecisionTime;

        public WeaponType WeaponType { get; }
        public Difficulty SelectedDifficulty { get; set; }
        public BattlegroundsPlayerData PlayerData { get; private set; }

        public Agent TargetAgent;
        public Vector3 TargetLocation;
        public Chest TargetChest;
        public AgentAction TargetAnimation;
        public bool LoopAnimation;
        public bool ForcedToRanged;
        public double TimeNextAttackMin;
        public double TimeNextPathingAllowed;
        public float StoppingRadius = 0.3f;
        public ELookAtType LookAtType { get; private set; }
        public bool bSprint { get; private set; }

        public WanderBlackboard WanderBlackboard { get; } = new WanderBlackboard();
        public PatrolBlackboard PatrolBlackboard { get; } = new PatrolBlackboard();

        protected Bot(WeaponType type, Difficulty difficulty, Type rootState)
        {
            WeaponType = type;
            SelectedDifficulty = difficulty;
            _hsm = new HSM(this, rootState);
        }

        public HumanAgentData HumanAgentData => Agent.Get<HumanAgentData>();

        public HumanAgentData TargetHumanAgentData => TargetAgent.Get<HumanAgentData>();

        /// <summary>
        /// Precision of the bot's guesses on a 0-180 scale: 30 for Trivial up to 150 for Hard.
        /// </summary>
        public int DifficultyLevel => (int)SelectedDifficulty * 30;

        /// <summary>
        /// Builds the bot's player data. Given stats or skills replace the defaults and make it a
        /// custom bot; the items, when given, are the gear its agent spawns with.
        /// </summary>
        public void CreatePlayerData<T>(Team team, Dictionary<CombatStats, int> combatStats = null, Dictionary<CombatSkills, int> combatSkills = null, List<AbstractItemBlueprint> items = null)
            where T : BattlegroundsPlayerData, new()
        {
            var data = new T();
            data.Bot = this;
            data.Team = team;
            data.Name = _botnames[Random.Next(_botnames.Length)];
            data.Id = BOT_ID_START + _nextBotId++ % BOT_ID_COUNT;
            if (combatStats != null)
            {
                foreach (var stat in combatStats)
                {
                    data.CombatStats[stat.Key] = stat.Value;
                }
            }
            if (combatSkills != null)
            {
                foreach (var skill in combatSkills)
                {
                    data.CombatSkills[skill.Key] = skill.Value;
                }
            }
            if (items != null)
            {
                data.SelectedItems = items;
            }
            PlayerData = data;
            InitPlayerData(data, combatStats != null || combatSkills != null);
        }

        /// <summary>
        /// Called once the player data exists: subclasses adjust it and announce the bot.
        /// </summary>
        public virtual void InitPlayerData(BattlegroundsPlayerData playerData, bool bCustomBot)
        {
        }

        /// <summary>
        /// The running states stop while the old agent is still set, since their OnStop acts on it.
        /// </summary>
        public override void SetAgent(Agent agent)
        {
            _hsm.StopHSM();
            base.SetAgent(agent);
            if (agent != null)
            {
                _hsm.StartHSM();
            }
        }

        public override void Update(float time)
        {
            if (Valid && Agent.Valid)
            {
                _hsm.Update(time);
            }
        }

        public void SetMoveParams(ELookAtType lookAtType, bool bNearmovement)
        {
            LookAtType = lookAtType;
            bSprint = bNearmovement;
        }

        /// <summary>
        /// Chance to take a decision in a frame of deltaTime seconds: none during the reaction time
        /// after the last decision, then on average 4 decisions a second, whatever the frame rate.
        /// </summary>
        public float GetProbabilityToAct(float deltaTime)
        {
            if (Engine.Time - _lastDecisionTime < ReactionTime[SelectedDifficulty])
            {
                return 0f;
            }
            return 1f - (float)Math.Exp(-4f * deltaTime);
        }

        public void RegisterNewDecision()
        {
            _lastDecisionTime = Engine.Time;
        }

        /// <summary>
        /// A ranged bot that drew another weapon for close combat goes back to its ranged weapon
        /// once the target is out of reach again (at once when forced to ranged).
        /// </summary>
        public void CheckWeaponSwitch()
        {
            if (!WeaponType.IsRanged() || TargetAgent == null || HumanAgentData.Combat.SpecificCombat.WeaponType.IsRanged())
            {
                return;
            }
            if (!HumanAgentData.Inventory.Weapons.Any(w => w.WeaponType.IsRanged()))
            {
                return;
            }
            Vector3 toTarget = TargetAgent.Position.Translation - Position;
            if (ForcedToRanged || toTarget.Length() > 5f)
            {
                HumanAgentData.Combat.ReceivedWeaponSwitchMessage(true);
            }
        }

        /// <summary>
        /// True when no terrain or prop lies between the bot's eyes and the target's upper body.
        /// </summary>
        public bool CanSee(Agent target)
        {
            Vector3 from = Position + Vector3.Up * 1.6f;
            Vector3 toTarget = target.Position.Translation + Vector3.Up * 1.2f - from;
            PhysicsFilter filter = PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.Terrain | PhysicsObjectFlags.Prop, PhysicsQueryFlags.None, 0U, PhysicsFilterType.Any);
            return !World.Scene.Raycast(from, toTarget, RaycastFlags.ClosestHit, filter, out var hit);
        }
    }
}
