using System.Collections.Generic;
using System.Globalization;
using Tomlyn.Parsing;
using Tomlyn.Syntax;

namespace Tlumach.Base
{
    /// <summary>
    /// Reads TOML translation files (.toml) and configurations (.tomlcfg): string values, with
    /// tables and dotted keys making dotted keys.
    /// </summary>
    public class TomlParser : BaseParser
    {
        /// <summary>Registers the parser for .toml files and .tomlcfg configurations.</summary>
        public static void Use()
        {
            TomlParser parser = new TomlParser();
            FileFormats.RegisterParser(".toml", parser);
            FileFormats.RegisterConfigParser(".tomlcfg", parser);
        }

        /// <inheritdoc/>
        public override Translation? LoadTranslation(string content, CultureInfo? culture, TextFormat? textProcessingMode)
        {
            // The package does the syntax; its first error becomes a TextParseException at its place
            DocumentSyntax document = SyntaxParser.Parse(content, string.Empty, true);
            foreach (DiagnosticMessage diagnostic in document.Diagnostics)
            {
                if (diagnostic.Kind == DiagnosticMessageKind.Error)
                {
                    throw new TextParseException(diagnostic.Message, diagnostic.Span.Start.Line + 1, diagnostic.Span.Start.Column + 1);
                }
            }

            Translation translation = new Translation();
            Add(translation, string.Empty, document.KeyValues, textProcessingMode);
            foreach (TableSyntaxBase table in document.Tables)
            {
                // Arrays of tables hold records, not texts
                if (table is TableSyntax && table.Name is not null)
                {
                    Add(translation, KeyName(table.Name) + ".", table.Items, textProcessingMode);
                }
            }

            return translation;
        }

        /// <inheritdoc/>
        public override TranslationConfiguration? ParseConfigurationFile(string path)
        {
            return ReadConfiguration(path);
        }

        private static void Add(Translation translation, string prefix, IEnumerable<KeyValueSyntax> items, TextFormat? textProcessingMode)
        {
            foreach (KeyValueSyntax item in items)
            {
                if (item.Key is not null && item.Value is StringValueSyntax value)
                {
                    string key = prefix + KeyName(item.Key);
                    TextPosition start = item.Key.Span.Start;
                    translation.TryAdd(key, CreateEntry(key, value.Value ?? string.Empty, textProcessingMode, (start.Line + 1, start.Column + 1)));
                }
            }
        }

        // A dotted key as one name, with each part unquoted
        private static string KeyName(KeySyntax key)
        {
            List<string> parts = new List<string> { Part(key.Key) };
            foreach (DottedKeyItemSyntax item in key.DotKeys)
            {
                parts.Add(Part(item.Key));
            }

            return string.Join(".", parts);
        }

        private static string Part(BareKeyOrStringValueSyntax? part)
        {
            return part switch
            {
                BareKeySyntax bare => bare.Key?.Text ?? string.Empty,
                StringValueSyntax quoted => quoted.Value ?? string.Empty,
                _ => string.Empty,
            };
        }
    }
}
