/*
 * Multiplication at priority 4, binding tighter than + and -.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens.Operators
{
    using System.Collections.Generic;

    internal class MultiplyToken : AbstractOperatorToken
    {
        public static readonly MultiplyToken Token = new MultiplyToken();

        public override int OperatorPriority
        {
            get
            {
                return 4;
            }
        }

        public override void Process(Stack<float> stack)
        {
            // A product does not depend on operand order, so the two pops are combined directly.
            stack.Push(stack.Pop() * stack.Pop());
        }
    }
}
