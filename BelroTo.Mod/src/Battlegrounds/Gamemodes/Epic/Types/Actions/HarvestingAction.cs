/*
 * Describes one harvesting action loaded from JSON and builds harvesting processes for characters.
 * FromToken fills the required prop, the tool entries, the optional yield type, the duration and
 * the outputs, whose quality formulas are parsed with the harvesting token factory.
 * ForPropAndContents picks the first loaded action whose prop matches and whose tools are all in
 * an inventory. ForAgent matches tools against a character's items and picks the best nearby
 * yield. The remaining members expose the name, the type and the GUI layouts for the actions
 * panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Elements;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions.FormulasParsers.Harvesting;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.InputEntries;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.OutputEntries;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions
{
    internal class HarvestingAction : AbstractEpicType, IEpicAction
    {
        public PropInputEntry Prop { get; set; }
        public List<ItemInputEntry> Tools { get; set; }
        public float TimeToComplete { get; set; }
        public List<ResourceInventoryOutputEntry> ResourcesOutput { get; set; }
        public List<ActionAnimationInfo> Animation { get; set; }
        public YieldType Yield { get; set; }

        public bool CanBeStartedByAgent(EpicCharacter character)
        {
            // True when every tool entry is matched by some carried item, and an empty Tools list
            // always passes. Each entry is checked on its own, so one item may satisfy several
            // entries.
            return Tools.All(entry => character.ContainedItems.Any(entry.Matches));
        }

        public EpicYield GetYieldForAgent(EpicCharacter character)
        {
            if (Yield == null)
            {
                return null;
            }

            // Among yields of this type within radius 150 of the character, keeps the one with the
            // highest quality. On a tie the later yield wins, and with no match the null seed is
            // returned.
            return YieldGrid.GetYieldsInRadius(character.PositionOrigin, 150, @yield => @yield.Type == Yield).Aggregate((EpicYield) null, (yield1, yield2) => yield1 != null && yield1.Quality > yield2.Quality ? yield1 : yield2);

        }

        public HarvestingProcess ForAgent(EpicCharacter character)
        {
            // Takes the first matching carried item for each tool entry. Any unmatched entry
            // leaves a null, which cancels the process.
            var tools = Tools.Select(entry => character.ContainedItems.FirstOrDefault(entry.Matches)).ToList();
            if (tools.Contains(null))
            {
                return null;
            }

            // The process ends TimeToComplete seconds after the current world time and records
            // where the character stood when it started.
            return new HarvestingProcess()
            {
                Character = character,
                EndTime = World.Time + TimeToComplete,
                Prop = null,
                HarvestingAction = this,
                Tools = tools,
                AgentsPosition = character.PositionOrigin,
                Yield = GetYieldForAgent(character)
                
            };
        }
        
        public override void FromToken(JToken token)
        {
            Prop = PropInputEntry.FromJToken(token["Prop"]);
            Tools = ((JArray) token["Tools"]).Select(ItemInputEntry.FromJToken).ToList();
            var yield = token["Yield"];
            // A JSON null leaves Yield unset, so GetYieldForAgent returns null for this action and
            // the yield token evaluates to zero.
            if (yield.Type != JTokenType.Null)
            {
                Yield = EpicTypesClasses.TypeByName<YieldType>(yield.ToString());
            }
            TimeToComplete = token["Seconds"].Value<float>();
            MachineName = token["MachineName"].ToString();
            // Each output names a resource type by machine name, a quantity and a quality formula.
            // The formula is parsed once here so its custom tokens resolve against harvesting
            // processes.
            ResourcesOutput = ((JArray) token["Output"]).Select(jToken => new ResourceInventoryOutputEntry {Type = EpicTypesClasses.TypeByName<EpicResourceType>(jToken["MachineName"].ToString()), Quantity = jToken["Quantity"].ToObject<int>(), QualityFormula = EpicMathParser.Parse(jToken["QualityFormula"].ToString(), HarvestingMathTokenFactory.Instance)}).ToList();
        }

        public static HarvestingAction ForPropAndContents(PropGridCellObject prop, EpicInventoryContents contents, out List<EpicItem> tools)
        {
            // Actions are tried in loaded order. The first one whose prop matches and whose tools
            // are all found wins, and the tools it matched are returned through the out parameter.
            foreach (var action in EpicTypesClasses.Self.HarvestingActions.Where(action => action.Prop != null && action.Prop.Matches(prop)))
            {
                tools = action.Tools.Select(entry => contents.ContainedItems.FirstOrDefault(entry.Matches)).ToList();
                if (!tools.Contains(null))
                {
                    return action;
                }
            }

            // When no action fits, both the action and the tool list come back null.
            tools = null;
            return null;
        }

        public string ActionName()
        {
            return MachineName;
        }

        public GuiAbstractBoxLayout PopulateRequirementsLayout(EpicActionContents panel)
        {
            // Requirement and output panels are built by the shared GUI helper from this action's
            // entries.
            return EpicActionsGuiHelper.PopulateRequirements(this, panel);
        }

        public GuiAbstractBoxLayout PopulateOutputLayout(EpicActionContents panel)
        {
            return EpicActionsGuiHelper.PopulateOutput(this, panel);
        }

        public Types.Actions.ActionType ActionType()
        {
            // Lets callers tell harvesting actions apart from other action kinds without a type
            // check.
            return Types.Actions.ActionType.Harvesting;
        }
    }
}
