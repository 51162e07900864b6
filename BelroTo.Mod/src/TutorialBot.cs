using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// What the tutorial's opponent does, as set by the tutorial lessons.
    /// </summary>
    public enum ETutorialBotState
    {
        Idle,
        Moving,
        Fighting,
        HoldingStance
    }

    internal class TutorialBlackboard
    {
        public ETutorialBotState BotState;
    }

    /// <summary>
    /// The tutorial's practice opponent. It carries the named weapon and does what the current
    /// lesson sets in its blackboard.
    /// </summary>
    internal class TutorialBot : Bot
    {
        public TutorialBlackboard TutorialBlackboard { get; } = new TutorialBlackboard();

        public string WeaponName { get; }

        public TutorialBot(WeaponType type, Difficulty difficulty, string weaponName)
            : base(type, difficulty, typeof(BotState_TutorialRoot))
        {
            WeaponName = weaponName;
        }
    }

    internal class TutorialPlayerData : BattlegroundsPlayerData
    {
        /// <summary>
        /// The bot wears the same clothes as the tutorial player and carries its named weapon in
        /// front of the weapons of its type.
        /// </summary>
        public override Agent SpawnAgent(Transform position)
        {
            var bot = (TutorialBot)Bot;
            Agent agent = HumanAgentData.Spawn(position, (int)bot.WeaponType, new List<string> { "tunic", "gambeson_upper", "hosen", bot.WeaponName });
            agent.Get<HumanAgentData>().PlayerData = this;
            Agent = agent;
            return agent;
        }
    }

    internal class TutorialAiManager : AbstractAiManager
    {
    }

    /// <summary>
    /// Root state of the tutorial bot: its target is the player's agent, and the blackboard's
    /// state picks the child: none (Idle), walking to TargetLocation (Moving), free combat
    /// (Fighting) or stance drills (HoldingStance).
    /// </summary>
    internal class BotState_TutorialRoot : BotState
    {
        public override HSMTransition OnUpdate(HSM hsm, float deltaTime, HSMState activeChildState)
        {
            TutorialBot bot = GetBot<TutorialBot>(hsm);
            if (!bot.Agent.IsAlive)
            {
                return HSM.Transition_Continue();
            }

            bot.TargetAgent = World.Agents.FirstOrDefault(a => a.IsAlive && a.Player != null);
            switch (bot.TutorialBlackboard.BotState)
            {
                case ETutorialBotState.Moving:
                    Vector3 toLocation = bot.TargetLocation - bot.Position;
                    toLocation.Z = 0;
                    if (toLocation.LengthSqr() > 1f)
                    {
                        bot.SetMoveParams(Bot.ELookAtType.Ahead, false);
                        return HSM.Transition_RunChild<BotState_MoveToTargetLocation>(activeChildState);
                    }
                    break;
                case ETutorialBotState.Fighting:
                    if (bot.TargetAgent != null)
                    {
                        bot.CheckWeaponSwitch();
                        return HSM.Transition_RunChild<BotState_Combat>(activeChildState);
                    }
                    break;
                case ETutorialBotState.HoldingStance:
                    if (bot.TargetAgent != null)
                    {
                        return HSM.Transition_RunChild<BotState_TutoHoldStance>(activeChildState);
                    }
                    break;
            }

            // Idle, or nothing to do: the bot stands still.
            bot.HumanAgentData.ControlFlags = AgentControlFlags.None;
            return HSM.Transition_Continue();
        }
    }
}
