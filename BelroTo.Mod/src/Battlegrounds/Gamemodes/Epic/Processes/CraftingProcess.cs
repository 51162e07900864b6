/*
 * Holds the state of one crafting action and works out its outputs. Quality and quantity come from
 * each output entry's formula, evaluated by EpicMathParser against this process, and default to 1
 * when no formula exists. CheckEligibility confirms at completion that the tools, ingredients and
 * blueprint are still held and that the character has barely moved.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes
{
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.OutputEntries;
    using global::BelroTo.Sdk.Internals;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class CraftingProcess : AbstractProcess
    {
        public Vector3 AgentInitialPosition { get; set; }

        public PropGridCellObject Prop { get; set; }

        public CraftingAction Action { get; set; }

        public List<EpicItem> Tools { get; set; }

        public List<IInventoryElement> Ingredients { get; set; }

        public EpicResource Blueprint { get; set; }

        public int PropVersion { get; set; }

        /// <summary>
        /// The parser result is cast to byte, so a fractional quality such as 3.7 becomes 3.
        /// </summary>
        public byte CalculateQuality(AbstractEpicInventoryOutputEntry entry)
        {
            if (entry.QualityFormula == null)
            {
                return 1;
            }

            return (byte)Battlegrounds.Gamemodes.Epic.MathParser.EpicMathParser.Calculate(entry.QualityFormula, this);
        }

        /// <summary>
        /// Unlike quality, the quantity is returned unrounded as a double.
        /// </summary>
        public double CalculateQuantity(AbstractEpicInventoryOutputEntry entry)
        {
            if (entry.QuantityFormula == null)
            {
                return 1;
            }

            return Battlegrounds.Gamemodes.Epic.MathParser.EpicMathParser.Calculate(entry.QuantityFormula, this);
        }

        /// <summary>
        /// At completion the character must still hold the tools, every ingredient and the
        /// blueprint, and stand where the crafting started (within MaxMoveDistance).
        /// </summary>
        public bool CheckEligibility()
        {
            // A null Blueprint means none is required. Each ingredient is tested on its own with
            // CanBeUsedAs, so one held element can satisfy several ingredients.
            return Tools.All(tool => Character.ContainedItems.Contains(tool))
                   && Ingredients.All(HasIngredient)
                   && (Blueprint == null || Character.ContainedResources.Any(IsBlueprint))
                   && (Character.PositionOrigin - AgentInitialPosition).Length() <= MaxMoveDistance;
        }

        /// <summary>
        /// Distance is measured from AgentInitialPosition to the character's current origin.
        /// </summary>
        private const float MaxMoveDistance = 0.5f;

        private bool HasIngredient(IInventoryElement ingredient)
        {
            return this.Character.ContainedElements.Any(element => element.CanBeUsedAs(ingredient));
        }

        private bool IsBlueprint(EpicResource resource)
        {
            return resource.IsSame(this.Blueprint);
        }
    }
}
