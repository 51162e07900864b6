/*
 * Classifies math parser tokens as operands, operators or functions.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens
{
    internal enum MathTokenType
    {
        Operand = 0,
        Operator = 1,
        Function = 2
    }
}
