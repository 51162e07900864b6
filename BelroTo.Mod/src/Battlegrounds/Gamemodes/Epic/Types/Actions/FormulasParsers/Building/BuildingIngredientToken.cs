/*
 * Formula token that pushes the combined quality of the construction process's resources matching
 * one ingredient slot of the current stage. Tokens are cached per index, so each index maps to one
 * shared instance.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions.FormulasParsers.Building
{
    internal class BuildingIngredientToken : AbstractCustomMathToken<ConstructingProcess>
    {
        private static Dictionary<int, BuildingIngredientToken> _savedTokens = new Dictionary<int, BuildingIngredientToken>();

        private int _index;
        
        public static BuildingIngredientToken GetToken(int index)
        {
            if (_savedTokens.TryGetValue(index, out var token))
            {
                return token;
            }

            token = new BuildingIngredientToken(index);
            _savedTokens[index] = token;
            return token;
        } 
        
        private BuildingIngredientToken(int index)
        {
            _index = index;
        }

        protected override void Apply(ConstructingProcess context, Stack<float> stack)
        {
            // The index refers to the current stage's resource list, so the same token reads a
            // different entry as StageIndex advances.
            var entry = context.BuildingAction.Stages[context.StageIndex].Resources[_index];
            // Merges every resource of the ingredient's type into one, with quantity-weighted
            // average quality and the result cast to byte. For example, quality 100 x2 and quality
            // 40 x3 give (200+120)/5 = 64 with quantity 5. A single match passes through
            // unchanged, and with no match Aggregate throws InvalidOperationException.
            var resource = context.Resources.Where(resource1 => resource1.Type == entry.Type)
                               .Aggregate((resource1, resource2) => new EpicResource(resource1.Type, (byte)((resource1.Quality * resource1.Quantity + resource2.Quality * resource2.Quantity) / (resource1.Quantity + resource2.Quantity)), resource1.Quantity + resource2.Quantity));
            stack.Push(resource.Quality);
        }
    }
}
