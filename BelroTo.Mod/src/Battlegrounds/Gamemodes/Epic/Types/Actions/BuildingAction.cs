/*
 * Describes a building recipe loaded from JSON: a finished prop, an optional blueprint resource
 * and an ordered list of stages, each with a duration, resource and tool requirements, a quality
 * formula and an optional model. FromToken fills these fields. CanBeStartedByAgent checks a
 * character against the first stage, while GetConstructingProcess checks the stage a construction
 * site has reached and builds a timed process from it. GetPriceString summarizes the starting cost
 * and the total cost, and the remaining members feed the action GUI and type dispatch.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions.FormulasParsers.Building;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.InputEntries;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions
{
    internal class BuildingAction : AbstractEpicType, IEpicAction
    {
        public PropType FinishedProp { get; set; }
        public EpicResourceType Blueprint { get; set; }
        /// <summary>
        /// Ordered as in the JSON "Steps" array, and indexed by a construction site's Stage. Both
        /// CanBeStartedByAgent and GetPriceString read Stages[0], so the list must hold at least
        /// one stage or those calls throw.
        /// </summary>
        public List<BuildingActionStage> Stages { get; set; }

        /// <summary>
        /// Only the first stage is checked, and nothing is consumed. A tool entry is satisfied by
        /// any carried item it matches, and one item may satisfy several entries. Resources are
        /// summed per type across all stacks: stacks of 3 and 4 wood meet a requirement of 5.
        /// </summary>
        public bool CanBeStartedByAgent(EpicCharacter character)
        {
            BuildingActionStage first_stage = this.Stages[0];
            // All on an empty tool list yields true, so a stage without tools passes this check.
            bool has_tools = first_stage.Tools.All(entry => character.ContainedItems.Any(entry.Matches));
            bool has_material = true;
            foreach (var resourceEntry in first_stage.Resources)
            {
                if (character.ContainedResources.Sum(
                        epicResource => epicResource.Type == resourceEntry.Type ? epicResource.Quantity : 0) <
                    resourceEntry.Quantity)
                {
                    has_material = false;
                    // The first shortfall settles the result, so the remaining entries are
                    // skipped.
                    break;
                }
            }

            // A blueprint only has to be held as a resource; when none is set, this condition is
            // true.
            bool has_blueprint = this.Blueprint == null ||
                                 character.ContainedResources.Any(resource => resource.Type == this.Blueprint);


            return has_tools && has_material && has_blueprint;
        }

        public override void FromToken(JToken token)
        {
            this.MachineName = token["MachineName"].ToString();
            this.FinishedProp = EpicTypesClasses.TypeByName<PropType>(token["Prop"].ToString());
            // The blueprint is optional: if it is absent or JSON null, the property keeps its
            // previous value, null on a fresh instance.
            if (token["Blueprint"] != null && token["Blueprint"].Type != JTokenType.Null)
                this.Blueprint = EpicTypesClasses.TypeByName<EpicResourceType>(token["Blueprint"].ToString());
            // Each stage's quality formula is parsed with the building token factory, and a JSON
            // null Model leaves the stage without a model.
            this.Stages = token["Steps"].Select(jToken =>
                    new BuildingActionStage()
                    {
                        TimeToComplete = jToken["Seconds"].Value<float>(),
                        Resources = jToken["Resources"]
                            .Select(ResourceInputEntry.FromJToken).ToList(),
                        Tools = jToken["Tools"]
                            .Select(ItemInputEntry.FromJToken).ToList(),
                        QualityFormula =
                            EpicMathParser.Parse(jToken["QualityFormula"].ToString(), BuildingMathTokenFactory.Instance),
                        Model = jToken["Model"].Type != JTokenType.Null
                            ? Assets.Get<Blueprint>(System.Guid.Parse(jToken["Model"]["Guid"].ToString()))
                            : null
                    })
                .ToList();
        }

        /// <summary>
        /// Returns null when the character is farther than 20 from the site, lacks a tool for the
        /// current stage, or the site's own container (not the character) holds too little of any
        /// required resource. The cast throws if the prop is not a ConstructionSiteProp.
        /// </summary>
        public static ConstructingProcess GetConstructingProcess
            (EpicCharacter character, PropGridCellObject propObject)
        {
            ConstructionSiteProp prop = (ConstructionSiteProp) propObject.Prop;

            BuildingAction action = prop.BuildingAction;
            BuildingActionStage stage = action.Stages[prop.Stage];
            if (GeomHelper.GetDistance(character.PositionOrigin, propObject.GetGlobalPosition().Translation) > 20)
                return null;

            // Takes the first matching item for each tool entry, so one item can fill two entries.
            // A null in the list marks a tool entry with no matching item.
            List<EpicItem> tools = stage.Tools
                .Select(entry => character.ContainedItems.FirstOrDefault(entry.Matches)).ToList();
            if (tools.Contains(null))
                return null;

            foreach (var epicInputEntry in stage.Resources)
            {
                if (prop.Container.Resources.Sum(
                        resource => resource.Type == epicInputEntry.Type
                            ? resource.Quantity
                            : 0) < epicInputEntry.Quantity)
                    return null;
            }

            // Only the unfinished share of the stage is scheduled: with a TimeToComplete of 10 and
            // a progress of 0.4, EndTime is the current time plus 6. ToList copies the site's
            // resource list into a new list.
            return new ConstructingProcess()
            {
                Character = character,
                AgentsPosition = character.Position.Translation,
                EndTime = World.Time + stage.TimeToComplete * (1 - prop.ConstructionProgress),
                BuildingAction = action,
                PropObject = propObject,
                Resources = prop.Container.Resources.ToList(),
                Tools = tools,
                StageIndex = prop.Stage
            };
        }

        /// <summary>
        /// The start section shows the blueprint and the first stage's own price text. The full
        /// section lists distinct tool names across all stages and the resource quantities summed
        /// per type over every stage: stage 0 needing wood 5 and stage 1 needing wood 3 and stone 2
        /// gives "wood(8), stone(2)".
        /// </summary>
        public string GetPriceString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Price to start: ");
            if (this.Blueprint != null)
            {
                builder.Append("Blueprint: " + this.Blueprint.Name);
            }

            builder.Append(this.Stages[0].GetPriceString());
            builder.Append("Full price: ");
            var tools = this.Stages.SelectMany(stage => stage.Tools);
            builder.Append(string.Join(", ",
                tools.Select(entry => entry.Name).Distinct().ToList()));
            Dictionary<EpicResourceType, int> resources_price =
                new Dictionary<EpicResourceType, int>();
            foreach (BuildingActionStage stage in this.Stages)
                foreach (ResourceInputEntry resource in stage.Resources)
                {
                    int val;
                    if (resources_price.TryGetValue(resource.Type, out val))
                        resources_price[resource.Type] = val + resource.Quantity;
                    else
                        resources_price[resource.Type] = resource.Quantity;
                }

            builder.Append("\nResources: ").Append(string.Join(", ",
                resources_price.Select(pair => pair.Key.Name + "(" + pair.Value + ")")));

            return builder.ToString();
        }

        public string ActionName()
        {
            return this.MachineName;
        }

        public GuiAbstractBoxLayout PopulateRequirementsLayout(Client.GUI.Elements.EpicActionContents panel)
        {
            return EpicActionsGuiHelper.PopulateRequirements(this, panel);
        }

        public GuiAbstractBoxLayout PopulateOutputLayout(Client.GUI.Elements.EpicActionContents panel)
        {
            return EpicActionsGuiHelper.PopulateOutput(this, panel);
        }

        /// <summary>
        /// The enum is qualified because inside this method the bare name ActionType would resolve
        /// to the method itself.
        /// </summary>
        public ActionType ActionType()
        {
            return Types.Actions.ActionType.Building;
        }
    }
}
