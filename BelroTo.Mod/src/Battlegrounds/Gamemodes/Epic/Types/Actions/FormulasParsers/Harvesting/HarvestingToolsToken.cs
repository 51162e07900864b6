/*
 * Formula token that pushes the current quality of the harvesting process's tool at a fixed index,
 * as named by "tools:N".
 */
using System.Collections.Generic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions.FormulasParsers.Harvesting
{
    internal class HarvestingToolsToken : AbstractCustomMathToken<HarvestingProcess>
    {
        /// <summary>
        /// Holds one instance per index, created lazily by GetToken. The private constructor keeps
        /// every caller on that path.
        /// </summary>
        private static Dictionary<int, HarvestingToolsToken> _savedTokens = new Dictionary<int, HarvestingToolsToken>();

        private int _index;
        
        public static HarvestingToolsToken GetToken(int index)
        {
            if (_savedTokens.TryGetValue(index, out var token))
            {
                return token;
            }

            token = new HarvestingToolsToken(index);
            _savedTokens[index] = token;
            return token;
        }
        
        private HarvestingToolsToken(int index)
        {
            _index = index;
        }
        
        protected override void Apply(HarvestingProcess context, Stack<float> stack)
        {
            stack.Push(context.Tools[_index].CurrentQuality);
        }
    }
}
