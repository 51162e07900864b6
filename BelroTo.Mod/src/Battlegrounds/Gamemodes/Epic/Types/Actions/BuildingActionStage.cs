/*
 * Describes one stage of a building action: the resources and tools it consumes, plus its
 * animation, duration, quality formula and model. It can also start a construction from an
 * action's first stage. Placement checks the character's resources, tools and blueprint before
 * doing anything, so a null result leaves the world untouched. Only after every check passes is a
 * construction-site prop added to the buildings grid, reported to the master server and filled
 * with the character's resources. It is then wrapped in a ConstructingProcess timed by the first
 * stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Containers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.InputEntries;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions
{
    class BuildingActionStage
    {
        public List<ResourceInputEntry> Resources { set; get; }
        public List<ItemInputEntry> Tools { set; get; }
        public List<ActionAnimationInfo> Animation { set; get; }
        public float TimeToComplete { set; get; }
        public List<AbstractEpicMathToken> QualityFormula { set; get; }
        public Blueprint Model { get; set; }

        public byte CalculateQuality(ConstructingProcess process)
        {
            // Without a formula, quality defaults to 50. Otherwise the formula is evaluated
            // against the process, and the byte cast truncates the float result, so 73.9 becomes
            // 73.
            return (byte) (QualityFormula == null ? 50f : EpicMathParser.Calculate(QualityFormula, process));
        }
        public static ConstructingProcess GetPlacingConstructionProcess(EpicCharacter character, BuildingAction action, GridTransform position)
        {
            // Only stage 0 is checked and charged here, so Stages must hold at least one stage.
            var firstStage = action.Stages[0];
            var loadedResources = new List<EpicResource>();
            foreach (var entry in firstStage.Resources)
            {
                var resourceType = entry.Type;
                int quantity = entry.Quantity;
                // Matching stacks are drained in inventory order, and each one adds a new
                // EpicResource with its own quality. Needing 5 from stacks of 2 and 6 gives
                // entries of 2 and 3.
                foreach (var resource in
                    character.ContainedResources.Where(epicResource => epicResource.Type == resourceType))
                {
                    var resToPass = Math.Min(resource.Quantity, quantity);
                    loadedResources.Add(new EpicResource(resourceType, resource.Quality, resToPass));
                    quantity -= resToPass;
                    if (quantity == 0) break;
                }
                // A shortfall in any requirement returns before any prop is placed or any resource
                // is moved.
                if (quantity > 0) return null;
            }

            // Each tool entry resolves to the first matching item. A missing tool leaves a null in
            // the list, which aborts the placement.
            var tools = firstStage.Tools
                .Select(entry => character.ContainedItems.FirstOrDefault(entry.Matches))
                .ToList();
            if (tools.Contains(null)) return null;
            if (action.Blueprint != null)
            {
                // The blueprint only has to be present. It is not added to loadedResources, so it
                // stays with the character.
                if (character.ContainedResources.All(resource => resource.Type != action.Blueprint))
                {
                    return null;
                }
            }

            var propObject = PropGrid.ByType(PropGridType.Buildings).AddProp(PropType.ConstructionSite, 0, position);
            // The site starts at stage 0 with an empty container. The container's back-reference
            // to its prop is set afterwards because the initializer cannot refer to the object it
            // is building.
            propObject.Prop = new ConstructionSiteProp()
            {
                PropObject = propObject,
                Container = new EpicConstructionPropContainer(new List<EpicResource>()),
                Stage = 0,
                BuildingAction = action,
            };
            ((ConstructionSiteProp) propObject.Prop).Container.Prop = propObject.Prop;
            ((ConstructionSiteProp) propObject.Prop).Status = ConstructionSitePropStatus.ConstructionInProgress;
            
            propObject.UpdateProp();

            var dto = new PlacingConstructionResultDto
            {
                PropObject = PropObjectMapper.Map(propObject),
                ActionId = action.Id,
                IsLastStep = false,
                CharacterId = character.Id,
                Resources = new List<EpicResourceDto>(),
                PropLogic = propObject.Prop?.Map()
            };
            // The server is told of the placement before any resources move, so the posted DTO
            // carries an empty resource list and IsLastStep false.
            My.Gamemode.MasterServer.SerializeAndPost("api/Construction/PlaceConstruction", dto);
            // Each loaded portion is added to the site container and removed from the character.
            // The agent's contents are then synchronised, with the same list passed as the last
            // argument.
            loadedResources.ForEach(res =>
            {
                ((ConstructionSiteProp)propObject.Prop).Container.AddResource(character, res);
                character.RemoveResource(res);
            });
            character.SynchronizeAgentContents(new List<EpicItem>(), new List<long>(), new List<EpicResource>(), loadedResources);

            // Resources is a copy of the container's contents at this moment, and EndTime adds the
            // first stage's duration to the current world time.
            return new ConstructingProcess
            {
                BuildingAction = action,
                Character = character,
                EndTime = World.Time + firstStage.TimeToComplete,
                Tools = tools,
                AgentsPosition = character.PositionOrigin,
                PropObject = propObject,
                Resources = ((ConstructionSiteProp) propObject.Prop).Container.Resources.ToList()
            };
        }
        public string GetPriceString()
        {
            StringBuilder sb = new StringBuilder();
            // Tool names come first with no label, followed by a Resources line. Tools A and B
            // with 3 Wood give "A, B", a newline, "Resources: Wood (3)" and a final newline.
            sb.Append(string.Join(", ", Tools.Select(entry => entry.Name))).Append("\nResources: ");
            sb.Append(string.Join(", ", Resources.Select(entry => entry.Type.Name + " (" + entry.Quantity + ")"))).Append("\n");
            return sb.ToString();
        }
    }
}
