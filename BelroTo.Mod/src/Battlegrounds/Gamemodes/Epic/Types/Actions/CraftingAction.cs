/*
 * Defines a crafting recipe read from JSON, covering its duration, optional required prop and
 * blueprint, tools, ingredients and outputs, along with the action-panel hooks.
 * CanBeStartedByAgent is a read-only yes/no test over the character's inventory.
 * GetCraftingProcess repeats those checks and also records which items and resource portions would
 * be used, returning null on any failure. Neither method removes anything from the character. The
 * returned CraftingProcess carries the cached tools, ingredients and blueprint, plus the prop and
 * its version at the start. The lists both methods enumerate are filled by FromToken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Elements;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.InputEntries;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions.FormulasParsers.Crafting;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.OutputEntries;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions
{
    internal class CraftingAction : AbstractEpicType, IEpicAction
    {
        public const int BitsForId = 10;

        /// <summary>
        /// Numeric value of seconds that crafting proccess would take.
        /// </summary>
        public float TimeToComplete { get; set; }

        /// <summary>
        /// Prop type this action has to be crafted in.
        /// Left null if can be crafted anywhere.
        /// </summary>
        public PropInputEntry PropForProduction { get; set; }

        /// <summary>
        /// Blueprint a player must have in his inventory,
        /// passed on to the crafting process
        /// </summary>
        public EpicResourceType Blueprint { get; set; }

        public List<AbstractEpicInputEntry> Ingredients { get; set; }
        public List<ItemInputEntry> Tools { get; set; }
        public List<AbstractEpicInventoryOutputEntry> ResourcesOutput { get; set; }
        /// <summary>
        /// Tools pass when every tool entry matches some carried item. An item ingredient needs
        /// just one matching item, while a resource ingredient sums Quantity over all matching
        /// stacks, so stacks of 2 and 4 satisfy a need of 5.
        /// </summary>
        public bool CanBeStartedByAgent(EpicCharacter character)
        {
            var hasRequiredTools = Tools.All(entry =>
                character.ContainedItems.Any(entry.Matches)
            );
            var hasAllIngredients = true;
            foreach (var entry in Ingredients)
            {
                // A found item continues and a missing one breaks, so item entries never reach the
                // resource branch below. Any entry of another type throws.
                if (entry.EntryType == EpicEntryType.Item)
                {
                    if (character.ContainedItems.Any(entry.Matches)) continue;
                    else
                    {
                        hasAllIngredients = false;
                        break;
                    }
                }
                if (entry.EntryType == EpicEntryType.Resource)
                {
                    var resEntry = (ResourceInputEntry)entry;
                    if (character.ContainedResources.Where(resEntry.Matches).Sum(resource => resource.Quantity) >=
                        resEntry.Quantity) continue;
                    else
                    {
                        hasAllIngredients = false;
                        break;
                    }
                }
                else throw new Exception("Weird ingridient type");
            }

            // A null Blueprint means none is required; otherwise any resource of that type is
            // enough, and none of it is counted or taken.
            var hasBlueprint = Blueprint == null || character.ContainedResources.Any(resource => resource.Type == Blueprint);
            return hasRequiredTools && hasAllIngredients && hasBlueprint;
        }
        public CraftingProcess GetCraftingProcess(EpicCharacter character, PropGridCellObject prop)
        {
            // Tools are resolved before anything else. A tool entry with no matching item leaves a
            // null and aborts.
            var tools = Tools.Select(entry => character.ContainedItems.FirstOrDefault(entry.Matches)).ToList();
            if (tools.Contains(null)) return null;
            var cachedInventoryElements = new List<IInventoryElement>();
            // The prop restriction applies only when both a required prop and a prop are given; a
            // null prop skips the check (the actions panel's colour), and StartCrafting refuses it.
            if (PropForProduction != null && prop != null)
            {
                if (!PropForProduction.Matches(prop)) return null;
            }
            // Ingredients are recorded in entry order, either as the matched item itself or as new
            // EpicResource portions that copy each stack's quality. Needing 5 from stacks of 3 and
            // 4 records 3 and then 2.
            foreach (var entry in Ingredients)
            {
                if (entry.EntryType == EpicEntryType.Item)
                {
                    var itemEntry = character.ContainedItems.FirstOrDefault(entry.Matches);
                    if (itemEntry == null) return null;
                    cachedInventoryElements.Add(itemEntry);
                }
                else if (entry.EntryType == EpicEntryType.Resource)
                {
                    var resourceEntry = (ResourceInputEntry)entry;
                    int left = resourceEntry.Quantity;
                    foreach (var foundResource in character.ContainedResources.Where(res=>resourceEntry.Matches(res)).ToList())
                    {
                        var tookResource = Math.Min(left, foundResource.Quantity);
                        cachedInventoryElements.Add(new EpicResource(foundResource.Type, foundResource.Quality, tookResource));
                        left -= tookResource;
                        if (left == 0) break;
                    }
                    // A shortfall returns null, discarding whatever portions were already recorded
                    // for this and earlier entries.
                    if (left > 0) return null;
                }
                else throw new Exception("WHAT???");
            }
            EpicResource blueprint = null;
            if (Blueprint != null)
            {
                if (character.ContainedResources.All(resource => resource.Type != Blueprint))
                {
                    return null;
                }
                // The blueprint is recorded as a single unit carrying the quality of the first
                // matching stack, however many the character holds.
                blueprint = character.ContainedResources.Where(resource => resource.Type == Blueprint)
                                        .Select(a => new EpicResource {Type = a.Type, Quality = a.Quality, Quantity = 1})
                                        .First();
            }
            // PropVersion falls back to 0 when crafting without a prop.
            return new CraftingProcess
            {
                Character = character, EndTime = World.Time + TimeToComplete, Action = this,
                AgentInitialPosition = character.PositionOrigin, Tools = tools, Prop = prop,
                PropVersion = prop?.Version ?? 0, Ingredients = cachedInventoryElements, 
                Blueprint = blueprint
            };
        }
        /// <summary>
        /// Reads the MachineName, Seconds, Prop, Blueprint, Tools, Ingredients and Output keys,
        /// overwriting any values set earlier.
        /// </summary>
        public override void FromToken(JToken token)
        {
            MachineName = token["MachineName"].ToString();
            TimeToComplete = token["Seconds"].ToObject<float>();
            PropForProduction = PropInputEntry.FromJToken(token["Prop"]);
            // Blueprint stays null when the key is absent or holds JSON null; otherwise its text
            // is looked up as a resource type name.
            Blueprint = token["Blueprint"] == null || token["Blueprint"].Type == JTokenType.Null
                   ? null
                   : EpicTypesClasses.TypeByName<EpicResourceType>(token["Blueprint"].ToString());
            Tools = token["Tools"]
                .Select(ItemInputEntry.FromJToken)
                .ToList();
            Ingredients = token["Ingredients"]
                .Select(AbstractEpicInputEntry.FromJToken)
                .ToList();
            ResourcesOutput = token["Output"]
                .Select(jToken => AbstractEpicInventoryOutputEntry.FromJToken(jToken, CraftingMathTokenFactory.Instance))
                .ToList();
        }
        public override string ToString()
        {
            // Builds three lines: the outputs after "Craft ", then the ingredients, then the
            // blueprint, each using the entries' own ToString.
            StringBuilder sb = new StringBuilder("Craft ");
            sb.Append(string.Join(", ", ResourcesOutput));
            sb.Append("\nIngredients: ").Append(string.Join(", ", Ingredients));
            sb.Append("\nBlueprint: ").Append(string.Join(", ", Blueprint));
            return sb.ToString();
        }

        public string ActionName()
        {
            // The machine name read from JSON doubles as the action's name.
            return MachineName;
        }
        public GuiAbstractBoxLayout PopulateRequirementsLayout(EpicActionContents panel)
        {
            // Both layout builders pass this action and the panel to EpicActionsGuiHelper and
            // return the layout it produces.
            return EpicActionsGuiHelper.PopulateRequirements(this, panel);
        }
        public GuiAbstractBoxLayout PopulateOutputLayout(EpicActionContents panel)
        {
            return EpicActionsGuiHelper.PopulateOutput(this, panel);
        }

        public ActionType ActionType()
        {
            return Types.Actions.ActionType.Crafting;
        }
    }
}
