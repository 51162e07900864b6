/*
 * Builds the requirement and output sections of the epic-mode action panel for crafting, building
 * and harvesting actions, and colours each entry by whether the local player's character meets it.
 * Each Populate method extends one action type: it appends labels or buttons to the panel's
 * Requirements or Output container and returns the same panel, so calls can be chained.
 * Requirement entries are buttons. Clicking one runs FillActionsList, which replaces the panel's
 * action list with every known action that produces that entry and refills the panel. Every
 * ownership check reads the client's own character through EpicClientController.Self.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Elements;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.InputEntries;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.OutputEntries;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions
{
    static class EpicActionsGuiHelper
    {
        /// <summary>
        /// Height of the thin black divider labels that separate the blueprint section from the
        /// requirements and building stages from each other.
        /// </summary>
        private const float GuiSmallSpacing = 0.5f;
        /// <summary>
        /// Shared size for every requirement button and output label, so the containers lay them
        /// out in a uniform grid.
        /// </summary>
        private const float ActionButtonWidth = 20f;
        private const float ActionButtonHeight = 5f;

        /// <summary>
        /// Lists an optional blueprint, then the production prop, the ingredients and the tools.
        /// The ButtonMouseDown colour marks a met requirement and red marks a missing one. Yellow
        /// marks a prop that is not the one the panel was opened from.
        /// </summary>
        public static EpicActionContents PopulateRequirements(this CraftingAction action, EpicActionContents panel)
        {
            if (action.Blueprint != null)
            {
                panel.Requirements.AddChild(CreateOutputLabel("Blueprint: "));
                {
                    var nameLabel = CreateOutputLabel(action.Blueprint.Name);
                    // The blueprint counts as owned if any resource in the character's nested
                    // contents has the blueprint as its type. Quantity is not considered.
                    nameLabel.BackColor = EpicClientController.Self.MyCharacter.ContainedResourcesNested.Any(resource => resource.Type == action.Blueprint) ? GuiDefaultStyle.ButtonMouseDown : GuiColor.Red;
                    panel.Requirements.AddChild(nameLabel);
                }
                panel.Requirements.AddChild(new GuiLabel {Size = new GuiSize(panel.Requirements.Size.Width, GuiSmallSpacing), BackColor = GuiColor.Black});
            }
            panel.Requirements.AddChild(CreateOutputLabel("Requirements: "));
            GuiLabel reqLabel;
            if (action.PropForProduction != null)
            {
                reqLabel = CreateRequirementButton(action.PropForProduction, panel);
                // A prop is never carried, so it is only met when the panel's interacted prop has
                // the same type. With no interacted prop it stays yellow rather than red.
                reqLabel.BackColor = panel.InteractedProp != null && action.PropForProduction.Type == panel.InteractedProp ? GuiDefaultStyle.ButtonMouseDown : GuiColor.Yellow;
                panel.Requirements.AddChild(reqLabel);
            }
            foreach (var ingridient in action.Ingredients)
            {
                reqLabel = CreateRequirementButton(ingridient, panel);
                // Items need one matching item. Resources need enough total quantity (see
                // AgentHasIngridient).
                reqLabel.BackColor = AgentHasIngridient(ingridient) ? GuiDefaultStyle.ButtonMouseDown : GuiColor.Red;
                panel.Requirements.AddChild(reqLabel);
            }
            foreach (var tool in action.Tools)
            {
                reqLabel = CreateRequirementButton(tool, panel);
                reqLabel.BackColor = AgentHasTool(tool) ? GuiDefaultStyle.ButtonMouseDown : GuiColor.Red;
                panel.Requirements.AddChild(reqLabel);
            }
            return panel;
        }

        /// <summary>
        /// Writes one label per output resource, using the resource's ToString as its text.
        /// </summary>
        public static EpicActionContents PopulateOutput(this CraftingAction action, EpicActionContents panel)
        {
            panel.Output.AddChild(CreateOutputLabel("Output: "));
            foreach (var resource in action.ResourcesOutput)
            {
                panel.Output.AddChild(CreateOutputLabel(resource.ToString()));
            }
            return panel;
        }

        /// <summary>
        /// Uses the same blueprint section as crafting, but lists requirements stage by stage, with
        /// a divider between consecutive stages.
        /// </summary>
        public static EpicActionContents PopulateRequirements(this BuildingAction action, EpicActionContents panel)
        {
            if (action.Blueprint != null)
            {
                panel.Requirements.AddChild(CreateOutputLabel("Blueprint: "));
                {
                    var nameLabel = CreateOutputLabel(action.Blueprint.Name);
                    nameLabel.BackColor = EpicClientController.Self.MyCharacter.ContainedResourcesNested.Any(resource => resource.Type == action.Blueprint) ? GuiDefaultStyle.ButtonMouseDown : GuiColor.Red;
                    panel.Requirements.AddChild(nameLabel);
                }
                panel.Requirements.AddChild(new GuiLabel { Size = new GuiSize(panel.Requirements.Size.Width, GuiSmallSpacing), BackColor = GuiColor.Black });
            }
            panel.Requirements.AddChild(CreateOutputLabel("Requirements: "));

            // Both lists come from Stages, so their counts agree. Math.Max and the bounds checks
            // below still let the loop cover the longer list if they ever differ.
            var resourcesPerStage = action.Stages.Select(r => r.Resources.Cast<AbstractEpicInputEntry>().ToList()).ToList();
            var toolsPerStage = action.Stages.Select(stage => stage.Tools).ToList();
            var stagesCount = Math.Max(resourcesPerStage.Count, toolsPerStage.Count);
            for (var i = 0; i < stagesCount; i++)
            {
                if (i < resourcesPerStage.Count)
                {
                    foreach (var ingridient in resourcesPerStage[i])
                    {
                        var requirementButton = CreateRequirementButton(ingridient, panel);
                        requirementButton.BackColor = AgentHasIngridient(ingridient) ? GuiDefaultStyle.ButtonMouseDown : GuiColor.Red;
                        panel.Requirements.AddChild(requirementButton);
                    }
                }
                if (i < toolsPerStage.Count)
                {
                    foreach (var tool in toolsPerStage[i])
                    {
                        var requirementButton = CreateRequirementButton(tool, panel);
                        requirementButton.BackColor = AgentHasTool(tool) ? GuiDefaultStyle.ButtonMouseDown : GuiColor.Red;
                        panel.Requirements.AddChild(requirementButton);
                    }
                }
                // Adds a divider after every stage but the last: three stages give two dividers,
                // one stage gives none. With zero stages the loop does not run and only the header
                // is shown.
                if (i != stagesCount - 1)
                    panel.Requirements.AddChild(new GuiLabel { Size = new GuiSize(panel.Requirements.Size.Width, GuiSmallSpacing), BackColor = GuiColor.Black });
            }
            return panel;
        }

        /// <summary>
        /// A building produces exactly one finished prop, so a single label follows the header.
        /// </summary>
        public static EpicActionContents PopulateOutput(this BuildingAction action, EpicActionContents panel)
        {
            panel.Output.AddChild(CreateOutputLabel("Output: "));
            panel.Output.AddChild(CreateOutputLabel(action.FinishedProp.ToString()));
            return panel;
        }

        /// <summary>
        /// Harvesting has no blueprint or ingredients, only the prop to harvest from and the tools.
        /// </summary>
        public static EpicActionContents PopulateRequirements(this HarvestingAction action, EpicActionContents panel)
        {
            panel.Requirements.AddChild(CreateOutputLabel("Requirements: "));
            GuiLabel reqLabel;
            if (action.Prop != null)
            {
                reqLabel = CreateRequirementButton(action.Prop, panel);
                reqLabel.BackColor = panel.InteractedProp != null && action.Prop.Type == panel.InteractedProp ? GuiDefaultStyle.ButtonMouseDown : GuiColor.Yellow;
                panel.Requirements.AddChild(reqLabel);
            }

            foreach (var tool in action.Tools)
            {
                reqLabel = CreateRequirementButton(tool, panel);
                reqLabel.BackColor = AgentHasTool(tool) ? GuiDefaultStyle.ButtonMouseDown : GuiColor.Red;
                panel.Requirements.AddChild(reqLabel);
            }
            return panel;
        }

        /// <summary>
        /// Lists each harvested resource the same way crafting lists its outputs.
        /// </summary>
        public static EpicActionContents PopulateOutput(this HarvestingAction action, EpicActionContents panel)
        {
            panel.Output.AddChild(CreateOutputLabel("Output: "));
            foreach (var resource in action.ResourcesOutput)
            {
                panel.Output.AddChild(CreateOutputLabel(resource.ToString()));
            }
            return panel;
        }

        /// <summary>
        /// Clicking the button lists the actions that produce this entry, so the player can trace a
        /// missing requirement back to how to obtain it. The lambda captures the entry and the
        /// panel for that later click.
        /// </summary>
        private static GuiButton CreateRequirementButton(AbstractEpicInputEntry type, EpicActionContents panel)
        {
            return new GuiButton(type.ToString(), () => FillActionsList(type, panel))
            {
                Size = new GuiSize(ActionButtonWidth, ActionButtonHeight),
                TextSize = 3,
                MouseOverColor = GuiColor.LightYellow,
                MouseDownColor = GuiDefaultStyle.ButtonMouseDown
            };
        }

        private static GuiLabel CreateOutputLabel(string text)
        {
            return new GuiLabel {Text = text, Size = new GuiSize(ActionButtonWidth, ActionButtonHeight), TextSize = 3};
        }

        /// <summary>
        /// Picks which action lists to search by entry kind. An Item searches crafting outputs. A
        /// Resource searches crafting and harvesting outputs. A Prop searches the finished props of
        /// buildings. Any other kind throws ArgumentOutOfRangeException. The result lists crafting,
        /// then harvesting, then building actions.
        /// </summary>
        private static void FillActionsList(AbstractEpicInputEntry type, EpicActionContents panel)
        {
            var harvestings = new List<HarvestingAction>();
            var craftings = new List<CraftingAction>();
            var buildings = new List<BuildingAction>();
            switch (type.EntryType)
            {
                case EpicEntryType.Item: craftings = EpicTypesClasses.Self.CraftingActions.Where(a => a.ResourcesOutput.Any(type.Matches)).ToList(); break;
                case EpicEntryType.Resource:
                    craftings = EpicTypesClasses.Self.CraftingActions.Where(a => a.ResourcesOutput.Any(type.Matches)).ToList();
                    harvestings = EpicTypesClasses.Self.HarvestingActions.Where(a => a.ResourcesOutput.Any(type.Matches)).ToList();
                    break;
                case EpicEntryType.Prop: buildings = EpicTypesClasses.Self.BuildingActions.Where(a => type.Matches(a.FinishedProp)).ToList(); break;
                default: throw new ArgumentOutOfRangeException();
            }
            // Cast to the common interface so actions of all three types can share one list.
            var actions = craftings.Cast<IEpicAction>().ToList();
            actions.AddRange(harvestings);
            actions.AddRange(buildings);
            // Actions must be assigned before InitialFill and UpdateActionList, because those
            // rebuild the panel from the new list.
            panel.Actions = actions;
            panel.InitialFill();
            panel.UpdateActionList();
        }

        /// <summary>
        /// A tool is present if any item the character directly contains matches it. Only presence
        /// counts, not how many.
        /// </summary>
        private static bool AgentHasTool(ItemInputEntry tool)
        {
            return EpicClientController.Self.MyCharacter.ContainedItems.Any(tool.Matches);
        }

        /// <summary>
        /// For an Item, one matching contained item is enough. For a Resource, the quantities of
        /// all matching stacks are summed and compared with the required quantity. Any other entry
        /// kind passes unchecked.
        /// </summary>
        private static bool AgentHasIngridient(AbstractEpicInputEntry ingridient)
        {
            var self = EpicClientController.Self.MyCharacter;
            switch (ingridient.EntryType)
            {
                case EpicEntryType.Item:
                    if (!self.ContainedItems.Any(ingridient.Matches))
                        return false;
                    break;
                case EpicEntryType.Resource:
                {
                    var resource = (ResourceInputEntry) ingridient;
                    // Quantities are summed across stacks in ContainedResources, not the nested
                    // contents that the blueprint check uses. For example, stacks of 3 and 4 give
                    // 7: that meets a requirement of 6 but fails one of 8.
                    var quantity = self.ContainedResources.Where(resource.Matches).Sum(r => r.Quantity);
                    if (quantity < resource.Quantity)
                        return false;
                    break;
                }
            }
            return true;
        }
    }
}
