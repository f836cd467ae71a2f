using System;
using System.Collections.Generic;
using System.Globalization;
using Tlumach.Base;

namespace Tlumach.Validation
{
    /// <summary>
    /// Finds where names and keys are written in the text of a file, for the places of messages.
    /// </summary>
    internal static class KeyLocator
    {
        /// <summary>
        /// The 1-based line and column of the first place where a word stands on its own, not
        /// inside a longer name; (0, 0) when it is absent or empty.
        /// </summary>
        public static (int Line, int Column) FindWord(string text, string word)
        {
            if (string.IsNullOrEmpty(word))
            {
                return (0, 0);
            }

            for (int at = text.IndexOf(word, StringComparison.Ordinal); at >= 0; at = text.IndexOf(word, at + 1, StringComparison.Ordinal))
            {
                int end = at + word.Length;
                if ((at == 0 || !IsNameChar(text[at - 1])) && (end == text.Length || !IsNameChar(text[end])))
                {
                    int lineStart = text.LastIndexOf('\n', Math.Max(0, at - 1)) + 1;
                    int line = 1;
                    for (int i = 0; i < lineStart; i++)
                    {
                        line += text[i] == '\n' ? 1 : 0;
                    }

                    return (line, at - lineStart + 1);
                }
            }

            return (0, 0);
        }

        /// <summary>
        /// Where each of the keys is written in a file, by key without regard to case; keys with
        /// no known place are left out. The file is parsed once with key locations on.
        /// </summary>
        public static Dictionary<string, (int Line, int Column)> Locate(BaseParser parser, string content, CultureInfo? culture, TextFormat? textProcessingMode, IEnumerable<string> keys)
        {
            Dictionary<string, (int Line, int Column)> positions = new Dictionary<string, (int Line, int Column)>(StringComparer.OrdinalIgnoreCase);
            bool populateKeyLocations = BaseParser.PopulateKeyLocations;
            Translation? translation;
            try
            {
                BaseParser.PopulateKeyLocations = true;
                translation = parser.LoadTranslation(content, culture, textProcessingMode);
            }
            finally
            {
                BaseParser.PopulateKeyLocations = populateKeyLocations;
            }

            foreach (string key in keys)
            {
                if (translation is not null && translation.TryGetValue(key, out TranslationEntry? entry) && entry.LineNumber > 0)
                {
                    positions[key] = (entry.LineNumber, entry.ColumnNumber);
                }
            }

            return positions;
        }

        private static bool IsNameChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.';
        }
    }
}
