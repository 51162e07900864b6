/*
 * Power operator with the highest priority, 8, and right-associative grouping.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens.Operators
{
    using System.Collections.Generic;

    using global::BelroTo.Sdk.Internals;

    internal class DegreeOperator : AbstractOperatorToken
    {
        public static readonly DegreeOperator Operator = new DegreeOperator();

        public override int OperatorPriority
        {
            get
            {
                return 8;
            }
        }

        public override void Process(Stack<float> stack)
        {
            // The exponent is on top, so it is popped first: postfix 2 3 ^ pops 3, then 2, and
            // pushes Mathf.Pow(2, 3) = 8.
            var second = stack.Pop();
            var first = stack.Pop();

            stack.Push(Mathf.Pow(first, second));
        }

        public override bool IsRightAssociated
        {
            get
            {
                return true;
            }
        }
    }
}
