/*
 * Operand token that pushes a fixed float, with instances shared through a static cache keyed by
 * value.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens
{
    using System.Collections.Generic;

    internal class ConstantMathToken : AbstractEpicMathToken
    {
        private float _value;

        /// <summary>
        /// Shared by all parses, so it grows by one entry per distinct value saved.
        /// </summary>
        private static Dictionary<float, ConstantMathToken> _savedTokens = new Dictionary<float, ConstantMathToken>();

        /// <summary>
        /// An existing cached token is returned whatever save says. save only controls whether a
        /// new token is added, so parsing 2 twice yields the same object.
        /// </summary>
        public static ConstantMathToken GetToken(float value, bool save = true)
        {
            ConstantMathToken token;
            if (_savedTokens.TryGetValue(value, out token))
            {
                return token;
            }

            token = new ConstantMathToken(value);
            if (save)
            {
                _savedTokens[value] = token;
            }

            return token;
        }

        private ConstantMathToken(float value)
        {
            _value = value;
        }

        public override MathTokenType Type
        {
            get
            {
                return MathTokenType.Operand;
            }
        }

        public override void Process(Stack<float> stack)
        {
            stack.Push(_value);
        }
    }
}
