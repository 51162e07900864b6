using System.Collections.Generic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions.FormulasParsers.Harvesting
{
    /// <summary>
    /// Pushes the quality of the yield chosen for the process.
    /// </summary>
    internal class HarvestingYieldToken : AbstractCustomMathToken<HarvestingProcess>
    {
        public static readonly HarvestingYieldToken Token = new HarvestingYieldToken();

        protected override void Apply(HarvestingProcess context, Stack<float> stack)
        {
            // Yield is null when the action has no yield type or none lies in range; a missing
            // yield then counts as quality zero.
            stack.Push(context.Yield?.Quality ?? 0f);
        }
    }
}
