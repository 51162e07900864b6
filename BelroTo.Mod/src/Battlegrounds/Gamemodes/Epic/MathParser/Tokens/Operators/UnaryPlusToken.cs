/*
 * Unary plus at priority 6, the same as unary minus.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens.Operators
{
    using System.Collections.Generic;

    internal class UnaryPlusToken : AbstractOperatorToken
    {
        public static readonly AbstractEpicMathToken Token = new UnaryPlusToken();

        public override int OperatorPriority
        {
            get
            {
                return 6;
            }
        }

        /// <summary>
        /// Leaves the operand on the stack unchanged, so '+3' evaluates to 3.
        /// </summary>
        public override void Process(Stack<float> stack)
        {
        }
    }
}
