/*
 * Bot task that harvests a specific prop. The 16-bit action id and the prop's grid tile id are
 * written and read in that order. The server starts harvesting against the prop rather than the
 * action. The client walks the bot to within 3 units of the prop's origin and then plays a fake
 * harvest animation once.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Tasks
{
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
    using global::BelroTo.Sdk.Internals;
    using global::BelroTo.Sdk.Internals.Network;

    internal class EpicHarvestingAiTask : AbstractEpicAiTask
    {
        /// <summary>
        /// Per-instance flag that makes the client start the fake harvest animation only on the
        /// first update that finds the bot in range.
        /// </summary>
        private bool _startedOnClient;

        /// <summary>
        /// Shared by all instances; FromNetmsg reads its Value right after MessageGet.
        /// </summary>
        private static GridTileIdNetworkElement _propIdNetworkElement = new GridTileIdNetworkElement(null);

        protected override AiTaskProcessingType ProcessingType => AiTaskProcessingType.Discrete;

        public override EpicAiTaskType Type => EpicAiTaskType.Harvesting;

        public HarvestingAction Action { get; set; }

        public PropGridCellObject Prop { get; set; }

        public override void NetmsgPut(Message message)
        {
            message.PutInt(this.Action.Id, 16);
            _propIdNetworkElement.MessagePut(message, PropObjectMapper.GridTileId(this.Prop));
        }

        public override void FromNetmsg(Message message, Player sender)
        {
            this.Action = EpicTypesClasses.Self.HarvestingActions[message.TakeInt(16)];
            _propIdNetworkElement.MessageGet(message, sender);
            this.Prop = GridHelper.GetProp(_propIdNetworkElement.Value);
        }

        public override void UpdateServer(EpicCharacter bot, float time = 0)
        {
            EpicControllers.Harvesting.StartHarvesting(bot, this.Prop);
        }

        public override void UpdateClient(EpicCharacter bot)
        {
            // A null prop counts as already arrived, so the else branch, which dereferences Prop,
            // only runs when a prop is set.
            if (this.Prop == null || GeomHelper.GetDistance(this.Prop.Position.GlobalOrigin, bot.PositionOrigin) < 3f)
            {
                bot.EngineAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.None;

                if (!this._startedOnClient)
                {
                    this._startedOnClient = true;

                    EpicControllers.Animation.StartAnimation(new AnimationProcess()
                    {
                        AnimationList = ActionAnimationInfo.FakeHarvest(),
                        Character = bot,
                        PropPosition = this.Prop?.Position.GetGlobalTransform() ?? Transform.Identity
                    });
                }
            }
            else
            {
                bot.EngineAgent.LookDir = Helper.DirectionToLookAt(bot.EngineAgent.Position, this.Prop.Position.GlobalOrigin);
                bot.EngineAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.MoveForward;
            }
        }

        public override void InterruptTask(EpicCharacter bot)
        {
            EpicControllers.Harvesting.StopHarvestingForAgent(bot);
        }

        public override void CancelTaskOnClient(EpicCharacter bot)
        {
            // Stops only the client-side animation; harvesting itself is stopped through
            // InterruptTask.
            EpicControllers.Animation.StopAnimation(bot);
        }

        public override string ToString() => this.Action.MachineName;
    }
}
