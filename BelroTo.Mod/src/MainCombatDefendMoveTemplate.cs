/*
 * Builds a defend-move template from a JSON token by running the inherited ReadJson on a new
 * instance.
 */
using Newtonsoft.Json.Linq;

namespace BelroTo.Mod
{
    internal class MainCombatDefendMoveTemplate : MainCombatMoveTemplate
    {
        public static MainCombatDefendMoveTemplate FromJToken(JToken token)
        {
            MainCombatDefendMoveTemplate move = new MainCombatDefendMoveTemplate();
            move.ReadJson(token);
            return move;
        }
    }
}
