/*
 * Maps custom token names in construction formulas to token objects by splitting on ':'. "tools:N"
 * and "ingredients:N" carry an index, while "base" and "blueprint" take none.
 */
using System;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions.FormulasParsers.Building
{
    internal class BuildingMathTokenFactory : EpicMathTokenFactory
    {
        public static readonly BuildingMathTokenFactory Instance = new BuildingMathTokenFactory();
        
        public override AbstractEpicMathToken GetCustomToken(string token)
        {
            var remaining = token.Split(':');
            if (remaining[0] == "base")
            {
                return BuildingBaseToken.Token;
            }
            if (remaining[0] == "tools")
            {
                // A bare "tools" throws IndexOutOfRangeException on remaining[1], and a
                // non-numeric index throws FormatException from int.Parse.
                return BuildingToolsToken.GetToken(int.Parse(remaining[1]));
            }
            if (remaining[0] == "ingredients")
            {
                return BuildingIngredientToken.GetToken(int.Parse(remaining[1]));
            }
            if (remaining[0] == "blueprint")
            {
                return BuildingBlueprintToken.Token;
            }

            // Any other prefix fails with ArgumentException carrying the full token text.
            throw new ArgumentException("Failed to parse custom token: " + token);
        }
    }
}
