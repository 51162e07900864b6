/*
 * Resolves custom names in crafting formulas to tokens, and also declares the blueprint token.
 * Names are split on ':'. "prop" and "blueprint" map to shared single instances, while "tools:N"
 * and "ingredients:N" parse N and fetch per-index cached tokens.
 */
using System;
using System.Collections.Generic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions.FormulasParsers.Crafting
{
    internal class CraftingMathTokenFactory : EpicMathTokenFactory
    {
        public static readonly CraftingMathTokenFactory Instance = new CraftingMathTokenFactory();
        
        public override AbstractEpicMathToken GetCustomToken(string token)
        {
            var remaining = token.Split(':');
            if (remaining[0] == "prop")
            {
                return CraftingPropToken.Token;
            }
            if (remaining[0] == "tools")
            {
                // A name with no index part throws IndexOutOfRangeException, and a non-numeric
                // index throws FormatException.
                return CraftingToolsToken.GetToken(int.Parse(remaining[1]));
            }
            if (remaining[0] == "ingredients")
            {
                return CraftingIngredientToken.GetToken(int.Parse(remaining[1]));
            }
            if (remaining[0] == "blueprint")
            {
                return CraftingBlueprintToken.Token;
            }

            // Unknown prefixes fail with ArgumentException naming the whole token.
            throw new ArgumentException("Failed to parse custom token: " + token);
        }
    }

    /// <summary>
    /// Pushes the quality of the blueprint attached to the crafting process.
    /// </summary>
    internal class CraftingBlueprintToken : AbstractCustomMathToken<CraftingProcess>
    {
        public static readonly CraftingBlueprintToken Token = new CraftingBlueprintToken();

        protected override void Apply(CraftingProcess context, Stack<float> stack)
        {
            stack.Push(context.Blueprint.Quality);
        }
    }
}
