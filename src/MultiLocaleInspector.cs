using System;
using System.Collections.Generic;
using Tlumach.Base;

namespace Tlumach.Validation
{
    /// <summary>
    /// Tells which parsers read files that hold several locales, and which locales such a file
    /// holds.
    /// </summary>
    internal static class MultiLocaleInspector
    {
        /// <summary>Whether the parser reads files that hold several locales (CSV, TSV, XLIFF, String Catalog).</summary>
        public static bool IsMultiLocale(BaseParser parser)
        {
            return parser is CsvParser || parser is XliffParser || parser is StringCatParser;
        }

        /// <summary>
        /// The locales that a file holds, in the order of the file, read by the parser's own
        /// reading code; none when the file cannot be read, so that its parse reports the fault.
        /// </summary>
        public static IReadOnlyList<string> GetLocales(BaseParser parser, string content)
        {
            try
            {
                return parser switch
                {
                    CsvParser csv => csv.GetLocales(content),
                    XliffParser xliff => xliff.GetLocales(content),
                    StringCatParser catalog => catalog.GetLocales(content),
                    _ => Array.Empty<string>(),
                };
            }
            catch (Exception ex) when (ex is TlumachException || ex is System.Text.Json.JsonException || ex is System.Xml.XmlException)
            {
                return Array.Empty<string>();
            }
        }
    }
}
