/*
 * TryParseCommand recognizes no input: it returns false with an empty output.
 */
namespace BelroTo.Mod
{
    internal class ChatCommandsParser
    {
        public bool TryParseCommand(string input, out string output)
        {
            output = "";
            return false;
        }
    }
}
