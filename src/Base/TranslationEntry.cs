using System;
using System.Collections.Generic;
using System.Globalization;

namespace Tlumach.Base
{
    /// <summary>
    /// One text of a translation: its key, its text and where its key is written.
    /// </summary>
    public class TranslationEntry
    {
        /// <summary>Creates an entry.</summary>
        /// <param name="key">The key as written in the file.</param>
        /// <param name="text">The text with its escapes resolved.</param>
        /// <param name="escapedText">The text as written when it differs from <paramref name="text"/>, else null.</param>
        public TranslationEntry(string key, string text, string? escapedText = null)
        {
            Key = key;
            Text = text;
            EscapedText = escapedText;
        }

        /// <summary>The key as written in the file.</summary>
        public string Key { get; }

        /// <summary>The text with its escapes resolved.</summary>
        public string Text { get; }

        /// <summary>The text as written when it differs from <see cref="Text"/>, else null.</summary>
        public string? EscapedText { get; }

        /// <summary>Whether the text as written holds a brace, and so possibly placeholders.</summary>
        public bool ContainsPlaceholders => (EscapedText ?? Text).IndexOf('{') >= 0;

        /// <summary>The 1-based line of the key, or 0 when it was not recorded.</summary>
        public int LineNumber { get; set; }

        /// <summary>The 1-based column of the key, or 0 when it was not recorded.</summary>
        public int ColumnNumber { get; set; }

        /// <summary>The types of the placeholders by name, as the metadata of the file gives them (ARB), or null.</summary>
        public Dictionary<string, string>? PlaceholderTypes { get; set; }

        /// <summary>
        /// The placeholders of a text in order, each with its type: the one the metadata gives,
        /// else the kind of its ICU argument, else null.
        /// </summary>
        public List<(string Name, string? Type)> CollectPlaceholders(string text, TextFormat textProcessingMode)
        {
            List<(string Name, string? Type)> result = new List<(string Name, string? Type)>();
            foreach ((string name, string? kind) in TextTemplate.Placeholders(text, textProcessingMode))
            {
                string? type = null;
                if (PlaceholderTypes is null || !PlaceholderTypes.TryGetValue(name, out type))
                {
                    type = kind;
                }

                result.Add((name, type));
            }

            return result;
        }

        /// <summary>
        /// Formats the text as written with the values of its placeholders.
        /// </summary>
        /// <param name="culture">The culture that numbers and dates are formatted with.</param>
        /// <param name="textProcessingMode">The placeholder syntax of the text.</param>
        /// <param name="getValue">Gives the value of a placeholder from its name and index.</param>
        /// <returns>The formatted text.</returns>
        public string ProcessTemplatedValue(CultureInfo culture, TextFormat textProcessingMode, Func<string, int, object?> getValue)
        {
            return TextTemplate.Format(EscapedText ?? Text, culture, textProcessingMode, getValue);
        }
    }
}
