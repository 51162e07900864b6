/*
 * Holds per-instance lookup tables that the parser queries to recognize operator characters,
 * function names and named constants and to obtain their token objects. Every member is virtual,
 * so a derived factory can add functions, constants or custom bracketed operands; the base has no
 * functions. Keys are matched against text the parser has already lowercased.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser
{
    using System;
    using System.Collections.Generic;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens.Operators;

    internal class EpicMathTokenFactory
    {
        /// <summary>
        /// Single-character keys, since the lexer tests one character at a time. '+' and '-' are
        /// listed for recognition, but the lexer picks their unary or binary form itself.
        /// </summary>
        private readonly Dictionary<string, AbstractEpicMathToken> supportedOperators =
            new Dictionary<string, AbstractEpicMathToken>
                {
                    { "+", PlusToken.Token },
                    { "-", MinusToken.Token },
                    { "*", MultiplyToken.Token },
                    { "/", DivideToken.Token },
                    { "^", DegreeOperator.Operator },
                    { "(", LeftParentToken.Token },
                    { ")", RightParentToken.Token }
                };

        private readonly Dictionary<string, AbstractEpicMathToken> supportedFunctions =
            new Dictionary<string, AbstractEpicMathToken>();

        /// <summary>
        /// Keys are lowercase. 'e' standing alone is this constant, while 'e' after digits is read
        /// by the lexer as an exponent.
        /// </summary>
        private readonly Dictionary<string, AbstractEpicMathToken> supportedConstants =
            new Dictionary<string, AbstractEpicMathToken>
                {
                    { "pi", ConstantMathToken.GetToken((float)Math.PI) },
                    { "e", ConstantMathToken.GetToken((float)Math.E) }
                };

        public virtual bool IsSupportedOperator(string token)
        {
            return this.supportedOperators.ContainsKey(token);
        }

        public virtual bool IsSupportedFunction(string token)
        {
            return this.supportedFunctions.ContainsKey(token);
        }

        public virtual bool IsSupportedConstant(string token)
        {
            return this.supportedConstants.ContainsKey(token);
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException for an unknown key, so the parser checks the
        /// matching IsSupported method first.
        /// </summary>
        public virtual AbstractEpicMathToken GetOperatorToken(string token)
        {
            return this.supportedOperators[token];
        }

        public virtual AbstractEpicMathToken GetFunctionToken(string token)
        {
            return this.supportedFunctions[token];
        }

        public virtual AbstractEpicMathToken GetConstantToken(string token)
        {
            return this.supportedConstants[token];
        }

        public virtual AbstractEpicMathToken GetCustomToken(string token)
        {
            throw new NotImplementedException();
        }
    }
}
