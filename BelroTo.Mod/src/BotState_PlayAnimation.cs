/*
 * Plays the bot's target animation, if it has one, and ends itself when that animation's duration
 * has run out, or after two seconds when there is no animation. OnStart sets the timer and each
 * OnUpdate counts it down by the frame time.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class BotState_PlayAnimation : BotState
    {
        //  ---------------------------------------------------------------------------------------
        public override void OnStart(HSM hsm, HSMState parent)
        {
            Bot bot             = GetBot(hsm);

            if (bot.TargetAnimation != null)
            {
                // The second argument is the inverse of LoopAnimation.
                AgentExtension.Get<HumanAgentData>(bot.Agent).Combat.SpecificCombat.StartSpecialAction(bot.TargetAnimation, !bot.LoopAnimation);
                _TimeLeft       = bot.TargetAnimation.Duration;
            }
            else
            {
                _TimeLeft       = 2f;
            }
        }

        //  ---------------------------------------------------------------------------------------
        public override HSMTransition OnUpdate(HSM hsm, float deltaTime, HSMState activeChildState)
        {
            _TimeLeft           -= deltaTime;
            // The test is strictly below zero, so a 1.5 second duration with 0.5 second frames
            // goes 1.0, 0.5, 0.0, -0.5 and stops on the fourth update.
            if (_TimeLeft < 0.0f)
                return HSM.Transition_Stop();

            return HSM.Transition_Continue();
        }

        //  ---------------------------------------------------------------------------------------
        //  Internal
        //  ---------------------------------------------------------------------------------------
        float               _TimeLeft;
    }
}
