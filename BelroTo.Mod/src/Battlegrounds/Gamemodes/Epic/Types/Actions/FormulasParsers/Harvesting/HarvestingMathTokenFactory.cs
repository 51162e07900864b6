/*
 * Resolves custom names in harvesting formulas. "prop" and "yield" map to shared tokens, "tools:N"
 * maps to a cached per-index tool token, and any other name throws ArgumentException.
 */
using System;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions.FormulasParsers.Harvesting
{
    internal class HarvestingMathTokenFactory : EpicMathTokenFactory
    {
        public static readonly HarvestingMathTokenFactory Instance = new HarvestingMathTokenFactory();
        
        public override AbstractEpicMathToken GetCustomToken(string token)
        {
            var remaining = token.Split(':');
            if (remaining[0] == "prop")
            {
                return HarvestingPropToken.Token;
            }
            if (remaining[0] == "tools")
            {
                // A missing index throws IndexOutOfRangeException and a non-numeric one throws
                // FormatException.
                return HarvestingToolsToken.GetToken(int.Parse(remaining[1]));
            }
            if (remaining[0] == "yield")
            {
                return HarvestingYieldToken.Token;
            }

            throw new ArgumentException("Failed to parse custom token: " + token);
        }
    }
}
