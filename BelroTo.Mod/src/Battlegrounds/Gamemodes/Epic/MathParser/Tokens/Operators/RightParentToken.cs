/*
 * Marker for ')'. The parser matches it by reference before any priority check, so it needs no
 * Priority.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens.Operators
{
    internal class RightParentToken : AbstractEpicMathToken
    {
        private RightParentToken()
        {
        }

        public static readonly RightParentToken Token = new RightParentToken();

        public override MathTokenType Type
        {
            get
            {
                return MathTokenType.Operator;
            }
        }
    }
}
