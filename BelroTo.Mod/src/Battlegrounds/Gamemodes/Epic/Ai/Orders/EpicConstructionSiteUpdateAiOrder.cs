/*
 * Sends a character to advance a construction site prop by one stage, fetching missing tools and
 * resources from a container first when one is given. The first update finds the site from the
 * construction waypoint's prop. It reads the current stage's resources and tools and checks them
 * against the site's container and what the character carries. If resources are short and a
 * container waypoint exists, the character walks to the container and takes what is missing; with
 * no container it skips to the next order. Within 5 units of the site's box it starts the
 * construction task and marks the order finished.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Tasks;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.InputEntries;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders
{
    internal class EpicConstructionSiteUpdateAiOrder : AbstractEpicAiOrder
    {
        public EpicWaypoint ConstructionWaypoint { get; set; }

        public EpicWaypoint ContainerWaypoint { get; set; }

        /// <summary>
        /// NetmsgPut sets this from ContainerWaypoint just before writing it, so the flag sent
        /// always matches whether a container id follows; FromNetmsg reads it to decide whether to
        /// read that id.
        /// </summary>
        public bool HasContainerWaypoint { get; set; }

        /// <summary>
        /// Worked out once, when Update first initializes the site, and not updated as the
        /// character collects resources.
        /// </summary>
        public bool ResourcesIsEnough { get; set; }

        /// <summary>
        /// Set when the walk to the container is issued. While true, Update does not treat a
        /// running MoveToPoint task as the walk to the site, and does not start a new walk to the
        /// site.
        /// </summary>
        public bool MovingToContainer { get; set; }

        public override EpicAiOrderType Type => EpicAiOrderType.UpdateConstructionSite;

        public override AbstractOrderDto MapDto()
        {
            return new ConstructionSiteUpdateOrderDto
            {
                ContainerWaypointId = ContainerWaypoint?.Id ?? -1,
                ConstructionWaypointId = ConstructionWaypoint.Id,
            };
        }

        public override void NetmsgPut(Message message)
        {
            message.PutInt(ConstructionWaypoint.Id);
            HasContainerWaypoint = ContainerWaypoint != null;
            message.PutBool(HasContainerWaypoint);
            if (HasContainerWaypoint)
            {
                message.PutInt(ContainerWaypoint.Id);
            }
        }

        public override void FromNetmsg(Message message, Player sender)
        {
            var player = EpicPlayer.ForEnginePlayer(sender);
            var constructionWaypointId = message.TakeInt();
            // First throws if none of the sender's waypoints has this id.
            ConstructionWaypoint = player.Waypoints.First(wp => wp.Id == constructionWaypointId);
            // The read order must match NetmsgPut exactly: site id, flag, then the container id
            // only when the flag is true.
            HasContainerWaypoint = message.TakeBool();
            if (HasContainerWaypoint)
            {
                var containerWaypointId = message.TakeInt();
                ContainerWaypoint = player.Waypoints.First(wp => wp.Id == containerWaypointId);
            }
        }

        /// <summary>
        /// Waypoints are compared by reference, so orders match only when they point at the same
        /// waypoint objects.
        /// </summary>
        public override bool IsSame(AbstractEpicAiOrder order)
        {
            return order is EpicConstructionSiteUpdateAiOrder updateOrder &&
                   ContainerWaypoint == updateOrder.ContainerWaypoint &&
                   ConstructionWaypoint == updateOrder.ConstructionWaypoint;
        }

        public override void StartWorkingOn(EpicCharacter character)
        {
            Update(character);
        }

        public override void Update(EpicCharacter character)
        {
            // Resolving the site and checking resources happens on the first update, or again
            // whenever no site was found.
            if (_constructionSite == null || !_taskInitialized)
            {
                _taskInitialized = true;

                // A null PropId, a missing prop, or a prop that is not a ConstructionSiteProp all
                // give null here.
                _constructionSite = (ConstructionWaypoint.PropId == null ? null : GridHelper.GetProp(ConstructionWaypoint.PropId)?.Prop) as ConstructionSiteProp;
                if (_constructionSite == null)
                {
                    Game.Message("Waypoint has no construction sites!");
                    character.AiSettings.ExecuteNextOrder(character);
                    return;
                }

                // The site's Stage value is used as an index into the building action's stages,
                // which gives the stage that is built next.
                var nextStage = _constructionSite.BuildingAction.Stages[_constructionSite.Stage];
                var resourcesRequired = nextStage.Resources;
                _requiredTools = nextStage.Tools;
                // isEnough says whether the site's container and the character's carried resources
                // cover the stage; _insufficientResources receives the entries that are still
                // missing, and these are later requested from the container.
                Converters.GetResourcesForConstruction(resourcesRequired, _constructionSite.Container.Resources.ToList(), character.ContainedResources.ToList(), out var isEnough, out _insufficientResources);
                ResourcesIsEnough = isEnough;
            }

            // The _isFinished check stops an order that has already started the construction task
            // from heading back to the container.
            if (!ResourcesIsEnough && !_isFinished && ContainerWaypoint != null)
            {
                GetToContainer(character);
            }
            else if (!ResourcesIsEnough && ContainerWaypoint == null)
            {
                character.AiSettings.ExecuteNextOrder(character);
                return;
            }

            // While a walk to the site is running, each update only checks the distance. Returning
            // here keeps the walk from being issued again.
            if (character.CurrentAiTask != null && character.CurrentAiTask.Type == EpicAiTaskType.MoveToPoint &&
                !MovingToContainer)
            {
                // Distance is measured in 2D from the character's origin to the prop's box
                // polygon; at 4.9 the construction task starts, at 5.0 the walk goes on.
                if (GeomHelper.DistanceFromPointToPolygon2D(character.PositionOrigin, PropsHelper.GetPropBox(GridHelper.GetProp(ConstructionWaypoint.PropId).Blueprint, GridHelper.GetProp(ConstructionWaypoint.PropId).Transform)) < 5f)
                {
                    StartInteraction(character);
                }
                return;
            }

            // Reached only when enough resources are available and the character is not walking to
            // the container.
            if (!MovingToContainer && ResourcesIsEnough)
            {
                if (IsFinished(character))
                {
                    character.AiSettings.ExecuteNextOrder(character);
                    return;
                }

                GetToConstructionSite(character);
            }
        }

        private void StartInteraction(EpicCharacter character)
        {
            // Replacing CurrentAiTask ends any walk in progress.
            character.CurrentAiTask = new EpicConstructionSiteUpdateAiTask
            {
                Prop = GridHelper.GetProp(ConstructionWaypoint.PropId),
            };
            // Setting this flag here makes the next update with enough resources move on to the
            // next order.
            _isFinished = true;
            character.CurrentAiTask.UpdateServer(character, 0);
        }

        private void GetToConstructionSite(EpicCharacter character)
        {
            // When the character is already close enough, no walk is needed and the task starts at
            // once.
            if (GeomHelper.DistanceFromPointToPolygon2D(character.PositionOrigin, PropsHelper.GetPropBox(GridHelper.GetProp(ConstructionWaypoint.PropId).Blueprint, GridHelper.GetProp(ConstructionWaypoint.PropId).Transform)) < 5f)
            {
                StartInteraction(character);
                return;
            }

            character.CurrentAiTask = new EpicMoveToPointAiTask
            {
                Destination = GridHelper.GetProp(ConstructionWaypoint.PropId).Transform.Translation,
            };
        }

        private void GetToContainer(EpicCharacter character)
        {
            // The type check keeps a fetch that is already running from being created again on
            // every update.
            if (character.CurrentAiTask?.Type != EpicAiTaskType.GetFromContainer &&
                GeomHelper.DistanceFromPointToPolygon2D(character.PositionOrigin, PropsHelper.GetPropBox(GridHelper.GetProp(ContainerWaypoint.PropId).Blueprint, GridHelper.GetProp(ContainerWaypoint.PropId).Transform)) < 5f)
            {
                character.CurrentAiTask = new EpicGetFromContainerAiTask
                {
                    Prop = GridHelper.GetProp(ContainerWaypoint.PropId),
                    Items = _requiredTools.Where(tool => character.ContainedItems.All(item => !tool.Matches(item))).ToList(),
                    Resources = _insufficientResources,
                };
                character.CurrentAiTask.UpdateServer(character, 0);
                return;
            }

            // The walk is issued once; later updates leave it running until the character arrives
            // near the container.
            if (!MovingToContainer)
            {
                MovingToContainer = true;
                character.CurrentAiTask = new EpicMoveToPointAiTask
                {
                    Destination = GridHelper.GetProp(ContainerWaypoint.PropId).Transform.Translation,
                };
            }
        }

        private bool _isFinished;

        public override bool IsFinished(EpicCharacter character)
        {
            return _isFinished;
        }

        /// <summary>
        /// Both lists are filled during initialization in Update and read by GetToContainer when it
        /// builds the fetch task.
        /// </summary>
        private List<ResourceInputEntry> _insufficientResources = new List<ResourceInputEntry>();
        private List<ItemInputEntry> _requiredTools = new List<ItemInputEntry>();
        private bool _taskInitialized;
        private ConstructionSiteProp _constructionSite;
    }
}
