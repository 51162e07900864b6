/*
 * Formula token that pushes the quality of the crafting process's ingredient at a fixed index, as
 * named by "ingredients:N" in a crafting formula.
 */
using System.Collections.Generic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions.FormulasParsers.Crafting
{
    internal class CraftingIngredientToken : AbstractCustomMathToken<CraftingProcess>
    {
        /// <summary>
        /// GetToken hands out one cached instance per index, created on first request. Nothing
        /// removes entries, so the cache grows with each distinct index used.
        /// </summary>
        private static Dictionary<int, CraftingIngredientToken> _savedTokens = new Dictionary<int, CraftingIngredientToken>();

        private int _index;
        
        public static CraftingIngredientToken GetToken(int index)
        {
            if (_savedTokens.TryGetValue(index, out var token))
            {
                return token;
            }

            token = new CraftingIngredientToken(index);
            _savedTokens[index] = token;
            return token;
        } 
        
        private CraftingIngredientToken(int index)
        {
            _index = index;
        }
        
        protected override void Apply(CraftingProcess context, Stack<float> stack)
        {
            stack.Push(context.Ingredients[_index].GetQuality);
        }
    }
}
