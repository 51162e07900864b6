/*
 * Sign negation at priority 6, above + - * / but below '^', so '-2^2' evaluates as -(2^2) = -4.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens.Operators
{
    using System.Collections.Generic;

    internal class UnaryMinusToken : AbstractOperatorToken
    {
        public static readonly AbstractEpicMathToken Token = new UnaryMinusToken();

        public override int OperatorPriority
        {
            get
            {
                return 6;
            }
        }

        public override void Process(Stack<float> stack)
        {
            stack.Push(-stack.Pop());
        }
    }
}
