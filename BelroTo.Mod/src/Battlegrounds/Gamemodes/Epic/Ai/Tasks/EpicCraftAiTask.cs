/*
 * Bot task that runs one crafting action. The action travels over the network as its 16-bit id.
 * The server hands the action to the crafting controller, and the client only clears the bot's
 * movement flags while the work goes on.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Tasks
{
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
    using global::BelroTo.Sdk.Internals.Network;

    internal class EpicCraftAiTask : AbstractEpicAiTask
    {
        protected override AiTaskProcessingType ProcessingType => AiTaskProcessingType.Discrete;

        public override EpicAiTaskType Type => EpicAiTaskType.Craft;

        public CraftingAction Action { get; set; }

        public override void NetmsgPut(Message message)
        {
            // The 16-bit width must match TakeInt(16) in FromNetmsg, which uses the value read as
            // an index into the crafting action table.
            message.PutInt(this.Action.Id, 16);
        }

        public override void FromNetmsg(Message message, Player sender)
        {
            this.Action = EpicTypesClasses.Self.CraftingActions[message.TakeInt(16)];
        }

        public override void UpdateServer(EpicCharacter bot, float time = 0)
        {
            EpicControllers.Crafting.StartCrafting(bot, this.Action);
        }

        public override string ToString()
        {
            return this.Action.MachineName;
        }

        public override void InterruptTask(EpicCharacter bot)
        {
            // Interrupting stops crafting through the crafting controller, whereas
            // CancelTaskOnClient only stops the bot's animation.
            EpicControllers.Crafting.StopCraftingForAgent(bot);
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
