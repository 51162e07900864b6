/*
 * Discrete task in which a bot puts the resources it carries into a construction site and starts
 * the next build stage. On the client the agent walks toward the site until it is within 6 units
 * of the site's outline. On the server, the task checks whether the carried and stored resources
 * exactly cover the current stage. If they do, it opens the site's container, deposits the
 * resources, starts construction and closes the interactions. If the prop is no longer a
 * construction site, the current order decides what happens next, and on a shortfall the bot moves
 * to the next order.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.InputEntries;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Tasks
{
    internal class EpicConstructionSiteUpdateAiTask : AbstractEpicAiTask
    {
        /// <summary>
        /// Static serializer for the prop's grid tile id, shared by every instance of this task.
        /// </summary>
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
                return EpicAiTaskType.ConstructionSiteUpdate;
            }
        }

        public PropGridCellObject Prop { get; set; }

        public override void NetmsgPut(Message message)
        {
            // The prop is sent as a grid tile id and looked up again on the receiving side, so
            // both sides must have the same grid.
            _propIdNetworkElement.MessagePut(message, PropObjectMapper.GridTileId(Prop));
        }

        public override void FromNetmsg(Message message, Player sender)
        {
            _propIdNetworkElement.MessageGet(message, sender);
            Prop = GridHelper.GetProp(_propIdNetworkElement.Value);
        }

        public override void UpdateServer(EpicCharacter bot, float time = 0)
        {
            // If the prop is no longer a construction site, nothing is built and the current order
            // is updated to pick the next step.
            var csProp = Prop.Prop as ConstructionSiteProp;
            if (csProp == null)
            {
                bot.AiSettings.CurrentOrder.Update(bot);
                return;
            }

            // Stage is the site's current stage and indexes into the building action's Stages.
            var resourecesNeeded = csProp.BuildingAction.Stages[csProp.Stage].Resources;
            var resourcesHas = csProp.Container.Resources.ToList();
            bool resourcesExact;
            List<ResourceInputEntry> resourcesLeft;

            // Checks the site's stored resources together with the bot's carried ones.
            // resourcesExact says whether the stage can be met, and usedResources is the list
            // added to the container below.
            var usedResources = Converters.GetResourcesForConstruction(resourecesNeeded, resourcesHas,
                bot.ContainedResources.ToList(), out resourcesExact, out resourcesLeft);
            // On a shortfall the bot drops this order and goes on to the next one, or to idle if
            // this was the last.
            if (!resourcesExact)
            {
                bot.AiSettings.ExecuteNextOrder(bot);
                return;
            }

            // The interaction must be open before resources are added. The two stop calls after
            // construction starts close it on both the container side and the bot side.
            EpicControllers.Containers.StartInteractionWithContainer(bot,
                ((ConstructionSiteProp)Prop.Prop).Container, Prop);

            usedResources.ForEach(res => EpicControllers.Containers.AddResourceToContainer(bot, res));
            EpicControllers.Constructing.StartConstructionProcess(bot, Prop);

            EpicControllers.Containers.StopAllInteractionsWithContainer(((ConstructionSiteProp)Prop.Prop).Container, bot);
            EpicControllers.Containers.StopInteractionsForAgent(bot);
        }

        public override void UpdateClient(EpicCharacter bot)
        {
            // With no prop, or within 6 units of the prop box's 2D outline, the agent stands
            // still; otherwise it faces the prop's origin and walks forward on each client update.
            if (Prop == null || GeomHelper.DistanceFromPointToPolygon2D(bot.PositionOrigin,
                    PropsHelper.GetPropBox(Prop.Blueprint, Prop.Transform)) < 6)
            {
                bot.EngineAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.None;
            }
            else
            {
                bot.EngineAgent.LookDir = Helper.DirectionToLookAt(bot.EngineAgent.Position,
                    Prop.Position.GlobalOrigin);
                bot.EngineAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.MoveForward;
            }
        }

        public override void InterruptTask(EpicCharacter bot) { }

        public override void CancelTaskOnClient(EpicCharacter bot)
        { }
    }
}
