/*
 * Operator base that reports Type Operator and exposes OperatorPriority as Priority, the value the
 * parser compares when deciding which stacked operators to output.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens.Operators
{
    internal abstract class AbstractOperatorToken : AbstractEpicMathToken
    {
        public abstract int OperatorPriority { get; }

        public override MathTokenType Type
        {
            get
            {
                return MathTokenType.Operator;
            }
        }

        public override int Priority
        {
            get
            {
                return OperatorPriority;
            }
        }
    }
}
