/*
 * Task for a bot that does nothing. It carries no network payload, changes nothing on the server
 * and has nothing to undo. On the client it only clears the bot's movement flags on each update.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Tasks
{
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
    using global::BelroTo.Sdk.Internals.Network;

    internal class EpicIdleAiTask : AbstractEpicAiTask
    {
        public override EpicAiTaskType Type => EpicAiTaskType.Idle;

        protected override AiTaskProcessingType ProcessingType => AiTaskProcessingType.Discrete;

        public override void NetmsgPut(Message message)
        {
        }

        public override void FromNetmsg(Message message, Player sender)
        {
        }

        public override void UpdateServer(EpicCharacter bot, float time = 0)
        {
        }

        public override void InterruptTask(EpicCharacter bot)
        {
        }

        public override string ToString() => "Idle";

        public override void CancelTaskOnClient(EpicCharacter bot)
        {
        }

        public override void UpdateClient(EpicCharacter bot)
        {
            // Clearing every control flag keeps the bot standing in place.
            bot.EngineAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.None;
        }
    }
}
