/*
 * Base for operands whose value comes from a caller-supplied context. It is typed Operand, so the
 * parser outputs it directly, and it is flagged ContextDependent, so the context overload of
 * Calculate routes it to Apply.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens
{
    using System.Collections.Generic;

    internal abstract class AbstractCustomMathToken<TContext> : AbstractEpicMathToken
        where TContext : class
    {
        protected abstract void Apply(TContext context, Stack<float> stack);

        public override void ProcessWithContext(object context, Stack<float> stack)
        {
            // The cast throws InvalidCastException when the context is not a TContext.
            this.Apply((TContext)context, stack);
        }

        public override MathTokenType Type
        {
            get
            {
                return MathTokenType.Operand;
            }
        }

        public override bool ContextDependent
        {
            get
            {
                return true;
            }
        }
    }
}
