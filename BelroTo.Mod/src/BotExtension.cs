/*
 * Provides a base for scripted bots that register with the game's AI manager on creation, plus a
 * lookup from an agent to its bot.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public abstract class AbstractBot
    {
        private Agent _Agent;

        public abstract void Update(float time);

        // Default constructor (called from child, first line)
        protected AbstractBot()
        {
            // Runs before the subclass constructor body, so the manager receives the bot before
            // that body has set it up; clients never register bots.
            if (!Sdk.Internals.Network.Network.IsClient)
            {
                BelroTo.Game.AiManager.AddBot(this);
            }
        }

        public virtual void SetAgent(Agent agent)
        {
            _Agent = agent;
        }
        public Agent Agent { get { return _Agent; } }

        /// <summary>
        /// Only checks that an agent was set, not whether it is still alive.
        /// </summary>
        public virtual bool Valid 
        { 
            get 
            { 
                return _Agent != null; 
            } 
        }

        /// <summary>
        /// Needs an agent, so check Valid first.
        /// </summary>
        public Vector3 Position 
        { 
            get 
            { 
                return Agent.Position.Translation; 
            }
        }

        public virtual void OnBotHit(Agent agentDamager, int damage, bool bDeath)
        {

        }
    }

    static class BotExtension
    {
        /// <summary>
        /// Returns null when the agent has no player data or bot, or when the bot is not a T.
        /// </summary>
        public static T GetBot<T>(this Agent agent) where T : AbstractBot
        {
            var playerData = agent.GetPlayerData<PlayerData>();

            if (playerData == null || playerData.Bot == null)
                return null;

            return playerData.Bot as T;
        }
    }
}
