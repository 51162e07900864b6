/*
 * Drives a bot to open its target chest. An open chest clears the target and stops the state. An
 * inactive chest is approached and then opened. Any other status stops the state.
 */
using BelroTo.Sdk;

namespace BelroTo.Mod
{
    // OpenChest State

    class BotState_OpenChest : BotState
    {
        public override HSMTransition OnUpdate(HSM hsm, float deltaTime, HSMState activeChildState)
        {
            Bot bot = GetBot(hsm);
            if (bot.TargetChest.CurrentStatus == Chest.Status.Open)
            {
                bot.TargetChest = null;
                return HSM.Transition_Stop();
            }
            else if (bot.TargetChest.CurrentStatus == Chest.Status.Inactive)
            {
                // Compares squared distance against 3 * 3 to skip a square root; a bot 4 units
                // away gives 16 > 9, so it walks to the chest first.
                if ((bot.Position - bot.TargetChest.VisualEntity.Position.Translation).LengthSqr() > 3 * 3)
                {
                    bot.TargetLocation = bot.TargetChest.VisualEntity.Position.Translation;
                    bot.SetMoveParams(Bot.ELookAtType.Ahead, true);
                    return HSM.Transition_RunChild<BotState_MoveToTargetLocation>(activeChildState);
                }
                bot.TargetChest.StartChestOpening(bot.Agent);
                return HSM.Transition_Continue();
            }
            return HSM.Transition_Stop();
        }
    }

}
