/*
 * Base for every parser token. Type drives how the shunting-yard step handles a token, Priority
 * and IsRightAssociated order operators, and Process or ProcessWithContext act on the evaluation
 * stack. By default a token is context-free and left-associative; Priority and both processing
 * methods throw unless overridden.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens
{
    using System;
    using System.Collections.Generic;

    internal abstract class AbstractEpicMathToken
    {
        public abstract MathTokenType Type { get; }

        public virtual void Process(Stack<float> stack)
        {
            throw new NotImplementedException();
        }

        public virtual void ProcessWithContext(object context, Stack<float> stack)
        {
            throw new NotImplementedException();
        }

        public virtual bool ContextDependent
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsRightAssociated
        {
            get
            {
                return false;
            }
        }

        public virtual int Priority
        {
            get
            {
                throw new NotImplementedException();
            }
        }
    }
}
