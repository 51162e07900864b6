namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes
{
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.OutputEntries;
    using global::BelroTo.Sdk.Internals;

    using System.Collections.Generic;
    using System.Linq;

    internal class HarvestingProcess : AbstractProcess
    {
        public PropGridCellObject Prop { get; set; }

        public EpicYield Yield { get; set; }

        public Vector3 AgentsPosition { get; set; }

        public HarvestingAction HarvestingAction { get; set; }

        public List<EpicItem> Tools { get; set; }

        /// <summary>
        /// Returns 1 when there is no formula. Otherwise the result is truncated to a byte.
        /// </summary>
        public byte CalculateQuality(ResourceInventoryOutputEntry resourceInventoryEntry)
        {
            if (resourceInventoryEntry.QualityFormula == null)
            {
                return 1;
            }

            return (byte)Battlegrounds.Gamemodes.Epic.MathParser.EpicMathParser.Calculate(resourceInventoryEntry.QualityFormula, this);
        }

        public double CalculateQuantityModifier(ResourceInventoryOutputEntry entry)
        {
            if (entry.QuantityFormula == null)
            {
                return 1;
            }

            return Battlegrounds.Gamemodes.Epic.MathParser.EpicMathParser.Calculate(entry.QuantityFormula, this);
        }

        /// <summary>
        /// At completion the character must still hold the tools and stand where the harvesting
        /// started (within MaxMoveDistance).
        /// </summary>
        public bool CheckEligibility()
        {
            return Tools.All(tool => Character.ContainedItems.Contains(tool))
                   && (Character.PositionOrigin - AgentsPosition).Length() <= MaxMoveDistance;
        }

        private const float MaxMoveDistance = 0.5f;

        /// <summary>
        /// Creates a new harvesting process for a prop for a character and returns the new instance.
        /// </summary>
        /// <param name="prop">The prop that should be harvested.</param>
        /// <param name="character">The character that should harvest the prop.</param>
        /// <returns>If yields can be generated an instance of a harvesting process is returned; otherwise, <code>null</code> is returned.</returns>
        public static HarvestingProcess ForPropAndAgent(PropGridCellObject prop, EpicCharacter character)
        {
            // Tools are chosen from the character's contents while the action is resolved.
            HarvestingAction action = HarvestingAction.ForPropAndContents(prop, character.Contents, out var tools);

            if (action == null)
            {
                return null;
            }

            // The character's position is captured so that later checks can detect whether they
            // moved. The end time is fixed now from the action's duration.
            return new HarvestingProcess()
            {
                Prop = prop,
                HarvestingAction = action,
                Tools = tools,
                Character = character,
                Yield = action.GetYieldForAgent(character),
                AgentsPosition = character.PositionOrigin,
                EndTime = World.Time + action.TimeToComplete
            };
        }
    }
}
