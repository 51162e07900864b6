/*
 * Binary subtraction at priority 2, the lowest, shared with addition.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens.Operators
{
    using System.Collections.Generic;

    internal class MinusToken : AbstractOperatorToken
    {
        public static readonly AbstractEpicMathToken Token = new MinusToken();

        public override int OperatorPriority
        {
            get
            {
                return 2;
            }
        }

        public override void Process(Stack<float> stack)
        {
            // Order matters: postfix 5 2 - pops 2 as second, then 5, and pushes 3.
            var second = stack.Pop();
            var first = stack.Pop();

            stack.Push(first - second);
        }
    }
}
