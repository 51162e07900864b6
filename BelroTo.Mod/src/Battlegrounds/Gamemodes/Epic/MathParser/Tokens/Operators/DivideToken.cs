/*
 * Division at priority 4, equal to multiplication, so the two group left to right.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens.Operators
{
    using System.Collections.Generic;

    internal class DivideToken : AbstractOperatorToken
    {
        public static readonly DivideToken Token = new DivideToken();

        public override int OperatorPriority
        {
            get
            {
                return 4;
            }
        }

        public override void Process(Stack<float> stack)
        {
            // The divisor is on top: postfix 6 3 / pushes 6 / 3 = 2.
            var second = stack.Pop();
            var first = stack.Pop();

            stack.Push(first / second);
        }
    }
}
