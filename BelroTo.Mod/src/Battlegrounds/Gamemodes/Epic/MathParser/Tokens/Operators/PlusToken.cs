/*
 * Binary addition at priority 2, grouping left to right with subtraction.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens.Operators
{
    using System.Collections.Generic;

    internal class PlusToken : AbstractOperatorToken
    {
        public static readonly AbstractEpicMathToken Token = new PlusToken();

        public override int OperatorPriority
        {
            get
            {
                return 2;
            }
        }

        public override void Process(Stack<float> stack)
        {
            // Addition is commutative, so pop order does not affect the result.
            stack.Push(stack.Pop() + stack.Pop());
        }
    }
}
