using BelroTo.Sdk.Internals;

namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// The engine reads and writes FontCharacterDrawInfo.Index as a UTF-8 byte offset into the
    /// text; managed callers use string (UTF-16) indices. These convert in place between the two.
    /// A null array is left alone, and an index outside the text is not changed.
    /// </summary>
    public static class FontCharacterDrawInfoExtensions
    {
        public static void ConvertIndexToUtf8(this FontCharacterDrawInfo[] drawInfos, string text)
        {
            if (drawInfos == null)
                return;

            int[] offsets = GetUtf8Offsets(text);
            for (int i = 0; i < drawInfos.Length; i++)
            {
                int index = drawInfos[i].Index;
                if (index >= 0 && index < offsets.Length)
                    drawInfos[i].Index = offsets[index];
            }
        }

        public static void ConvertIndexToString(this FontCharacterDrawInfo[] drawInfos, string text)
        {
            if (drawInfos == null)
                return;

            int[] offsets = GetUtf8Offsets(text);
            for (int i = 0; i < drawInfos.Length; i++)
            {
                // Offsets never decrease, so the first string index with this offset is the start
                // of the character (both halves of a surrogate pair share one offset).
                int offset = drawInfos[i].Index;
                for (int index = 0; index < offsets.Length; index++)
                {
                    if (offsets[index] == offset)
                    {
                        drawInfos[i].Index = index;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The UTF-8 byte offset of each string index, plus one entry for the end of the text.
        /// </summary>
        private static int[] GetUtf8Offsets(string text)
        {
            var offsets = new int[text.Length + 1];
            int offset = 0;
            for (int i = 0; i < text.Length; i++)
            {
                offsets[i] = offset;
                char c = text[i];
                if (char.IsHighSurrogate(c) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    offsets[i + 1] = offset;
                    offset += 4;
                    i++;
                }
                else if (c < 0x80)
                    offset += 1;
                else if (c < 0x800)
                    offset += 2;
                else
                    offset += 3;
            }
            offsets[text.Length] = offset;
            return offsets;
        }
    }
}
