/*
 * Marker for '(' kept on the operator stack. Its priority of 0 keeps every real operator from
 * popping past it.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens.Operators
{
    internal class LeftParentToken : AbstractOperatorToken
    {
        private LeftParentToken()
        {
        }

        public static readonly LeftParentToken Token = new LeftParentToken();

        public override int OperatorPriority
        {
            get
            {
                return 0;
            }
        }
    }
}
