/*
 * Turns an infix expression string into a postfix token list and evaluates such lists over a float
 * stack. Parse normalizes the string, then repeatedly lexes one token and feeds it to a
 * shunting-yard step that sends operands to the output and holds operators, functions and
 * parentheses on a stack ordered by Priority. Calculate runs the postfix list left to right, each
 * token pushing or popping floats, and returns the final top. The token factory decides which
 * names, operators and bracketed custom operands are recognized.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;

    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens.Operators;
    using global::BelroTo.Sdk.Internals;

    internal class EpicMathParser
    {
        public const char DecimalSeparator = '.';

        /// <summary>
        /// Null or whitespace-only input returns null instead of throwing.
        /// </summary>
        public static List<AbstractEpicMathToken> Parse(string expression, EpicMathTokenFactory tokenFactory)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                return null;
            }

            var output = new List<AbstractEpicMathToken>();

            string formattedString = FormatString(expression);
            var pos = 0;
            var stack = new Stack<AbstractEpicMathToken>();
            while (pos < formattedString.Length)
            {
                SyntaxAnalysisInfixNotation(
                    LexicalAnalysisInfixNotation(formattedString, ref pos, tokenFactory),
                    output,
                    stack);
            }

            // Leftover operators are appended in stack order. A function still stacked means its
            // call had no closing parenthesis, and that input is rejected.
            while (stack.Count > 0)
            {
                if (stack.Peek().Type == MathTokenType.Operator)
                {
                    output.Add(stack.Pop());
                }
                else
                {
                    throw new FormatException("Format exception, there is function without parenthesis");
                }
            }

            return output;
        }

        /// <summary>
        /// Every token runs Process here. Context-dependent tokens fall to the base Process, which
        /// throws, so lists containing them need the overload that takes a context. Example:
        /// postfix 2 3 4 * + gives 12, then 14.
        /// </summary>
        public static float Calculate(List<AbstractEpicMathToken> expression)
        {
            var stack = new Stack<float>();
            foreach (var token in expression)
            {
                token.Process(stack);
            }

            return stack.Pop();
        }

        public static float Calculate(List<AbstractEpicMathToken> expression, object context)
        {
            var stack = new Stack<float>();
            foreach (var token in expression)
            {
                if (token.ContextDependent)
                {
                    token.ProcessWithContext(context, stack);
                }
                else
                {
                    token.Process(stack);
                }
            }

            return stack.Pop();
        }

        /// <summary>
        /// Only the totals of '(' and ')' are compared, so input with unequal counts fails here
        /// before any token is read.
        /// </summary>
        private static string FormatString(string expression)
        {
            if (String.IsNullOrEmpty(expression))
            {
                throw new ArgumentNullException("Expression is null or empty");
            }

            var res = new StringBuilder();
            var parentDif = 0;
            for (var i = 0; i < expression.Length; i++)
            {
                var c = expression[i];
                if (c == '(')
                {
                    parentDif++;
                }
                else if (c == ')')
                {
                    parentDif--;
                }

                if (!Char.IsWhiteSpace(c))
                {
                    // Lowercasing lets 'PI' match the 'pi' constant. It also applies inside [ ]
                    // custom operands, so their names reach GetCustomToken lowercase and without
                    // whitespace.
                    if (Char.IsUpper(c))
                    {
                        res.Append(Char.ToLower(c));
                    }
                    else
                    {
                        res.Append(c);
                    }
                }
            }

            if (parentDif != 0)
            {
                throw new FormatException("Number of left and right parenthesis is not equal");
            }

            return res.ToString();
        }
        
        /// <summary>
        /// Reads one token starting at pos and leaves pos on the first character after it. The
        /// checks run in this order: single-character operator, letter name, number, bracketed
        /// custom operand. Anything else throws.
        /// </summary>
        private static AbstractEpicMathToken LexicalAnalysisInfixNotation(string expression, ref int pos, EpicMathTokenFactory tokenFactory)
        {
            var sb = new StringBuilder();
            sb.Append(expression[pos]);
            if (tokenFactory.IsSupportedOperator(sb.ToString()))
            {
                // A sign is unary only at the start or right after '('. For example, '-2^2' yields
                // unary minus, while '1-2' yields binary minus.
                var unary = pos == 0 || expression[pos - 1] == '(';
                pos++;
                switch (sb.ToString())
                {
                case "+":
                    return unary ? UnaryPlusToken.Token : PlusToken.Token;
                case "-":
                    return unary ? UnaryMinusToken.Token : MinusToken.Token;
                default:
                    return tokenFactory.GetOperatorToken(sb.ToString());
                }
            }

            // A name runs over consecutive letters only, so digits cannot appear in function or
            // constant names. The full run is tried as a function first, then as a constant.
            if (Char.IsLetter(sb[0]) || tokenFactory.IsSupportedFunction(sb.ToString()) || tokenFactory.IsSupportedConstant(sb.ToString()))
            {
                while (++pos < expression.Length && Char.IsLetter(expression[pos]))
                {
                    sb.Append(expression[pos]);
                }

                if (tokenFactory.IsSupportedFunction(sb.ToString()))
                {
                    return tokenFactory.GetFunctionToken(sb.ToString());
                }

                if (tokenFactory.IsSupportedConstant(sb.ToString()))
                {
                    return tokenFactory.GetConstantToken(sb.ToString());
                }

                throw new ArgumentException("Unknown token");
            }

            if (Char.IsDigit(sb[0]) || sb[0] == DecimalSeparator)
            {
                if (Char.IsDigit(sb[0]))
                {
                    while (++pos < expression.Length && Char.IsDigit(expression[pos]))
                    {
                        sb.Append(expression[pos]);
                    }
                }
                else
                {
                    // For '.5' the integer part is empty, and pos still points at the separator,
                    // so the fraction step below reads it.
                    sb.Clear();
                }

                if (pos < expression.Length && expression[pos] == DecimalSeparator)
                {
                    // The '.' is swapped for the current culture's separator because the parse
                    // calls below use the current culture.
                    sb.Append(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                    while (++pos < expression.Length && Char.IsDigit(expression[pos]))
                    {
                        sb.Append(expression[pos]);
                    }
                }

                // An exponent is taken only when 'e' is followed by a digit, or by a sign and a
                // digit. Example: '2e3' yields 2000. In '2e' no digit follows, so 2 is returned
                // and 'e' is lexed next as the constant.
                if (pos + 1 < expression.Length && expression[pos] == 'e')
                {
                    if (Char.IsDigit(expression[pos + 1]) ||
                        (pos + 2 < expression.Length && (expression[pos + 1] == '+' || expression[pos + 1] == '-') &&
                         Char.IsDigit(expression[pos + 2])))
                    {
                        sb.Append(expression[pos++]);
                        if (expression[pos] == '+' || expression[pos] == '-')
                        {
                            sb.Append(expression[pos++]);
                        }

                        while (pos < expression.Length && Char.IsDigit(expression[pos]))
                        {
                            sb.Append(expression[pos++]);
                        }

                        return ConstantMathToken.GetToken(Convert.ToSingle(sb.ToString()));
                    }
                }

                return ConstantMathToken.GetToken(float.Parse(sb.ToString()));
            }

            // Characters are collected up to and including ']', and pos ends after it. The text
            // between the brackets, for example 'hp' from '[hp]', goes to GetCustomToken.
            if (sb.ToString() == "[")
            {
                while (++pos < expression.Length && sb[sb.Length - 1] != ']')
                {
                    sb.Append(expression[pos]);
                }

                if (sb[sb.Length - 1] != ']')
                {
                    throw new ArgumentException("Wrong custom operand format for expression: " + expression);
                }

                return tokenFactory.GetCustomToken(sb.ToString().Substring(1, sb.Length - 2));
            }

            throw new ArgumentException("Unknown token in expression: " + expression);
        }

        /// <summary>
        /// One shunting-yard step. On ')', tokens are popped to the output down to the matching
        /// '(', which is dropped, and then a function waiting just below it is released.
        /// </summary>
        private static void SyntaxAnalysisInfixNotation(
            AbstractEpicMathToken token,
            List<AbstractEpicMathToken> outputList,
            Stack<AbstractEpicMathToken> stack)
        {
            if (token.Type == MathTokenType.Operand)
            {
                outputList.Add(token);
            }
            else if (token.Type == MathTokenType.Function)
            {
                stack.Push(token);
            }
            else if (token == LeftParentToken.Token)
            {
                stack.Push(token);
            }
            else if (token == RightParentToken.Token)
            {
                AbstractEpicMathToken t;
                while ((t = stack.Pop()) != LeftParentToken.Token)
                {
                    outputList.Add(t);
                }

                if (stack.Count > 0 && stack.Peek().Type == MathTokenType.Function)
                {
                    outputList.Add(stack.Pop());
                }
            }
            else
            {
                // Before an operator is pushed, stacked operators that bind at least as tightly
                // move to the output. With '8-3-2' the second '-' pops the first, giving 8 3 - 2 -
                // = 3. Because '(' has priority 0, nothing pops past it.
                while (stack.Count > 0 && Priority(token, stack.Peek()))
                {
                    outputList.Add(stack.Pop());
                }

                stack.Push(token);
            }
        }

        /// <summary>
        /// True when the stacked operator p must be output before token. Right-associative tokens
        /// pop only strictly higher priority, so '2^3^2' gives 2 3 2 ^ ^ = 512.
        /// </summary>
        private static bool Priority(AbstractEpicMathToken token, AbstractEpicMathToken p)
        {
            return token.IsRightAssociated ? token.Priority < p.Priority : token.Priority <= p.Priority;
        }
    }
}
