/*
 * Discrete task in which a bot performs a crafting action at a prop. The server update starts the
 * crafting through the crafting controller, and InterruptTask stops it. On the client the agent
 * walks to within 6 units of the prop, then plays a harvesting animation once per task instance;
 * CancelTaskOnClient stops it. The action is sent by id and the prop by grid tile id.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Tasks
{
    internal class EpicProductionAiTask : AbstractEpicAiTask
    {
        private static readonly GridTileIdNetworkElement _propIdNetworkElement =
            new GridTileIdNetworkElement(null);

        protected override AiTaskProcessingType ProcessingType
        {
            get
            {
                return AiTaskProcessingType.Discrete;
            }
        }

        public override EpicAiTaskType Type
        {
            get
            {
                return EpicAiTaskType.Production;
            }
        }

        public CraftingAction Action { get; set; }
        public PropGridCellObject Prop { get; set; }

        public override void NetmsgPut(Message message)
        {
            // The action id is written and read back with the same arguments, then looked up in
            // CraftingActions, so both sides need the same action table.
            message.PutInt(Action.Id, 16, 0);
            _propIdNetworkElement.MessagePut(message, PropObjectMapper.GridTileId(Prop));
        }

        public override void FromNetmsg(Message message, Player sender)
        {
            Action = EpicTypesClasses.Self.CraftingActions[message.TakeInt(16, 0)];
            _propIdNetworkElement.MessageGet(message, sender);
            Prop = GridHelper.GetProp(_propIdNetworkElement.Value);
        }

        public override void UpdateServer(EpicCharacter bot, float time = 0)
        {
            EpicControllers.Crafting.StartCrafting(bot, Action, Prop);
        }

        public override void UpdateClient(EpicCharacter bot)
        {
            if (Prop == null || GeomHelper.DistanceFromPointToPolygon2D(bot.PositionOrigin,
                    PropsHelper.GetPropBox(Prop.Blueprint, Prop.Transform)) < 6)
            {
                bot.EngineAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.None;
                // The flag starts the animation only on the first client update in range, not on
                // every one. It is never reset, so walking away and coming back does not replay
                // it.
                if (!_startedOnClient)
                {
                    _startedOnClient = true;
                    EpicControllers.Animation.StartAnimation(new AnimationProcess
                    {
                        AnimationList = ActionAnimationInfo.FakeHarvest(),
                        Character = bot,
                        PropPosition = Prop?.Position.GetGlobalTransform() ?? Transform.Identity,

                    });
                }
            }
            else
            {
                bot.EngineAgent.LookDir = Helper.DirectionToLookAt(bot.EngineAgent.Position,
                    Prop.Position.GlobalOrigin);
                bot.EngineAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.MoveForward;
            }
        }

        public override void InterruptTask(EpicCharacter bot)
        {
            EpicControllers.Crafting.StopCraftingForAgent(bot);
        }

        public override void CancelTaskOnClient(EpicCharacter bot)
        {
            EpicControllers.Animation.StopAnimation(bot);
        }

        public override string ToString()
        {
            return Action.MachineName;
        }

        /// <summary>
        /// Per-instance flag, set once the client animation has been started.
        /// </summary>
        private bool _startedOnClient;
    }
}
