/*
 * Bot task that performs one harvesting action. On the wire the action is its 16-bit id, which is
 * looked up in the harvesting action table when read. The server starts harvesting from the
 * action, and the client keeps the bot standing still instead of steering it anywhere.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Tasks
{
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
    using global::BelroTo.Sdk.Internals.Network;

    internal class EpicGatheringAiTask : AbstractEpicAiTask
    {
        protected override AiTaskProcessingType ProcessingType => AiTaskProcessingType.Discrete;

        public override EpicAiTaskType Type => EpicAiTaskType.Gathering;

        public HarvestingAction Action { get; set; }

        public override void NetmsgPut(Message message)
        {
            message.PutInt(this.Action.Id, 16);
        }

        public override void FromNetmsg(Message message, Player sender)
        {
            this.Action = EpicTypesClasses.Self.HarvestingActions[message.TakeInt(16)];
        }

        public override void UpdateServer(EpicCharacter bot, float time = 0)
        {
            // Harvesting starts from the action alone, with no prop or position involved.
            EpicControllers.Harvesting.StartHarvesting(bot, this.Action);
        }

        public override string ToString() => this.Action.MachineName;

        /// <summary>
        /// Interrupting stops harvesting through the controller, while cancelling on the client
        /// only stops the animation; these are separate paths.
        /// </summary>
        public override void InterruptTask(EpicCharacter bot)
        {
            EpicControllers.Harvesting.StopHarvestingForAgent(bot);
        }

        public override void CancelTaskOnClient(EpicCharacter bot)
        {
            EpicControllers.Animation.StopAnimation(bot);

        }

        public override void UpdateClient(EpicCharacter bot)
        {
            bot.EngineAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.None;
        }
    }
}
