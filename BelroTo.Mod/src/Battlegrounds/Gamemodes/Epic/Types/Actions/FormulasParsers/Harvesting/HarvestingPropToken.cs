/*
 * Formula token that pushes the quality of the harvesting process's prop onto the stack, through a
 * single shared instance.
 */
using System.Collections.Generic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions.FormulasParsers.Harvesting
{
    internal class HarvestingPropToken : AbstractCustomMathToken<HarvestingProcess>
    {
        public static readonly HarvestingPropToken Token = new HarvestingPropToken();

        protected override void Apply(HarvestingProcess context, Stack<float> stack)
        {
            stack.Push(context.Prop.Quality);
        }
    }
}
