using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace BelroTo.Sdk
{
    /// <summary>
    /// Provides extension methods for <see cref="string"/>.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Matches runs of two or more whitespace characters; single tabs or newlines are left as
        /// they are.
        /// </summary>
        static Regex _trimAndCompactWhiteSpaceRegEx = new Regex("\\s{2,}", RegexOptions.Compiled);

        /// <summary>
        /// Removes any leading or trailing whitespace and replaces any other blocks of two or more whitespace characters with a single space character.
        /// </summary>
        /// <param name="value">The value to be trimmed and compact whitespace.</param>
        /// <returns>A string in which any leading or trailing whitespace have been removed and other blocks of whitespace have been compacted.</returns>
        public static string TrimAndCompactWhiteSpace(this string value)
        {
            if (string.IsNullOrEmpty(value)) { return value; }

            // Trimming first means the regex never sees leading or trailing runs, so the result
            // has no edge spaces.
            return _trimAndCompactWhiteSpaceRegEx.Replace(value.Trim(), " ");
        }

        /// <summary>
        /// Gets the word starting at the position specified, advancing the index to the end of the word. A word is the character at the given index
        /// followed by any non-whitespace characters, up to the next whitespace or the end of the string.
        /// If the string is empty or whitespace, or the index given is at or after the end of the string, returns an empty string.
        /// </summary>
        /// <param name="value">The string to extract the word fom.</param>
        /// <param name="startIndex">The index to start looking for a word from.</param>
        /// <returns>The word starting at the given index, or an empty string if no word could be extracted.</returns>
        public static string ExtractWord(this string value, ref int startIndex)
        {
            // The index is left unchanged when nothing is extracted, so callers must check for an
            // empty result to avoid looping forever.
            if (string.IsNullOrWhiteSpace(value) || startIndex >= value.Length) { return ""; };

            StringBuilder result = new StringBuilder();

            // The first character is taken even if it is whitespace, so starting on a space yields
            // a word beginning with that space.
            result.Append(value[startIndex++]);

            while (startIndex < value.Length && !char.IsWhiteSpace(value[startIndex]))
            {
                result.Append(value[startIndex++]);
            }

            return result.ToString();
        }

        /// <summary>
        /// Splits a string on all whitespace. If the string contains no words, the result will be an empty collection.
        /// </summary>
        /// <param name="value">The string of to extract words from.</param>
        /// <returns>A list of words obtained from the given string. The words are the resulting string of splitting the string on all whitespace.</returns>
        public static List<string> ExtractWords(this string value)
        {
            List<string> result = new List<string>();

            if (string.IsNullOrEmpty(value)) { return result; }

            StringBuilder currentWord = new StringBuilder();

            // Each whitespace character ends the current word; empty words from repeated
            // whitespace are skipped.
            foreach (char character in value)
            {
                if (!char.IsWhiteSpace(character))
                {
                    currentWord.Append(character);
                    continue;
                }
                else
                {
                    if (currentWord.Length > 0)
                    {
                        result.Add(currentWord.ToString());
                        currentWord.Clear();
                    }
                }
            }

            // Flushes the final word, which has no trailing whitespace to end it.
            if (currentWord.Length > 0)
            {
                result.Add(currentWord.ToString());
            }

            return result;
        }

        /// <summary>
        /// Splits the string of this instance on all whitespace, and then compiles the resulting words into lines based on the given requirement for starting a new line.
        /// The words are appended to the current line, separated by a space character. After a word is appended, the given function requirement for a new line is passed to determine if a new line is to be started.
        /// If a new line isn't to be started, the next word is appended, and the process is repeated. If a new line is to be started, the current in-construction line
        /// is completed, added to the resulting collection of lines, and then a new line is begun with the next word to be appended.
        /// </summary>
        /// <param name="value">The string to split into separate strings, distributed over different lines.</param>
        /// <param name="startNewLine">Required. A function that returns a value indicating whether a new line should be started.</param>
        public static List<string> SplitLines(this string value, Func<int, string, bool> startNewLine)
        {
            List<string> result = new List<string>();

            if (string.IsNullOrEmpty(value)) { return result; }

            List<string> words = value.ExtractWords();

            StringBuilder currentLine = new StringBuilder();

            // The callback is asked after every word, so a line can exceed any length limit by the
            // word that triggered the break.
            for (int index = 0; index < words.Count; index++)
            {
                if (currentLine.Length > 0) { currentLine.Append(" "); }

                currentLine.Append(words[index]);

                // The line index passed is the count of completed lines, so the first line is 0.
                int currentlineIndex = result.Count;
                string currentLineText = currentLine.ToString();

                // For example, with words "a bb c" and a break when text length reaches 4, the
                // lines are "a bb" and "c".
                if (startNewLine(currentlineIndex, currentLineText))
                {
                    result.Add(currentLineText);
                    currentLine.Clear();
                }
            }

            // Get the last line, if any characters remain in the line buffer after words have been exhausted.
            if (currentLine.Length > 0) { result.Add(currentLine.ToString()); }

            return result;
        }
    }
}
