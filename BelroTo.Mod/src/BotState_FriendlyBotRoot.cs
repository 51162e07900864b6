/*
 * Root state of a friendly bot's state machine: each update it runs the animation-playing child
 * state while the bot has a target animation, and otherwise returns a continue transition.
 */
using BelroTo.Common;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class BotState_FriendlyBotRoot : BotState
    {
        public override HSMTransition OnUpdate(HSM hsm, float deltaTime, HSMState activeChildState)
        {
            var bot = GetBot<FriendlyBot>(hsm);

            // A missing or dead bot never starts an animation, even if one is set.
            if (bot == null || !bot.Agent.IsAlive)
            {
                return HSM.Transition_Continue();
            }

            if(bot.TargetAnimation != null)
            {
                // Play the triggered animation.
                return HSM.Transition_RunChild<BotState_PlayAnimation>(activeChildState); 
            }
            else
            {
                return HSM.Transition_Continue();
            }
        }
    }
}
