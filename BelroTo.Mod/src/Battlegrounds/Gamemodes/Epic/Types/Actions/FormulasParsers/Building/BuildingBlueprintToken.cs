/*
 * The building token factory returns this single instance for the "blueprint" name, so such a
 * formula parses, but evaluating it throws NotSupportedException instead of pushing a value.
 */
using System;
using System.Collections.Generic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions.FormulasParsers.Building
{
    internal class BuildingBlueprintToken : AbstractCustomMathToken<ConstructingProcess>
    {
        public static readonly BuildingBlueprintToken Token = new BuildingBlueprintToken();

        protected override void Apply(ConstructingProcess context, Stack<float> stack)
        {
            throw new NotSupportedException();
        }
    }
}
