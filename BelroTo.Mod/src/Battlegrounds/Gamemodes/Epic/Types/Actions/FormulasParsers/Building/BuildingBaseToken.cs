/*
 * Formula token for construction quality that pushes the quality of the process's prop object onto
 * the evaluation stack; a single shared instance serves every formula that uses it.
 */
using System.Collections.Generic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions.FormulasParsers.Building
{
    internal class BuildingBaseToken : AbstractCustomMathToken<ConstructingProcess>
    {
        public static readonly BuildingBaseToken Token = new BuildingBaseToken();

        protected override void Apply(ConstructingProcess context, Stack<float> stack)
        {
            stack.Push(context.PropObject.Quality);
        }
    }
}
