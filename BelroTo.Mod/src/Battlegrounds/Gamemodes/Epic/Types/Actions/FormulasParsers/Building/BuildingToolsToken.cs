/*
 * Formula token that pushes the current quality of the construction process's tool at a fixed
 * index, so "tools:0" reads the first tool.
 */
using System.Collections.Generic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions.FormulasParsers.Building
{
    internal class BuildingToolsToken : AbstractCustomMathToken<ConstructingProcess>
    {
        /// <summary>
        /// Holds one instance per index, filled on first request by GetToken. The private
        /// constructor forces all creation through that method.
        /// </summary>
        private static Dictionary<int, BuildingToolsToken> _savedTokens = new Dictionary<int, BuildingToolsToken>();

        private int _index;
        
        public static BuildingToolsToken GetToken(int index)
        {
            if (_savedTokens.TryGetValue(index, out var token))
            {
                return token;
            }

            token = new BuildingToolsToken(index);
            _savedTokens[index] = token;
            return token;
        }
        
        private BuildingToolsToken(int index)
        {
            _index = index;
        }
        
        protected override void Apply(ConstructingProcess context, Stack<float> stack)
        {
            stack.Push(context.Tools[_index].CurrentQuality);
        }
    }
}
