/*
 * Formula token for the "prop" name in crafting formulas; it pushes the quality of the process's
 * prop through one shared instance typed as the base token class.
 */
using System.Collections.Generic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions.FormulasParsers.Crafting
{
    internal class CraftingPropToken : AbstractCustomMathToken<CraftingProcess>
    {
        public static readonly AbstractEpicMathToken Token = new CraftingPropToken();

        protected override void Apply(CraftingProcess context, Stack<float> stack)
        {
            stack.Push(context.Prop.Quality);
        }
    }
}
