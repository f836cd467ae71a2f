using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace Tlumach.Base
{
    /// <summary>
    /// Reads JSON translation files (.json), whose nested objects make dotted keys, and JSON
    /// configurations (.jsoncfg).
    /// </summary>
    public class JsonParser : BaseParser
    {
        /// <summary>Registers the parser for .json files and .jsoncfg configurations.</summary>
        public static void Use()
        {
            JsonParser parser = new JsonParser();
            FileFormats.RegisterParser(".json", parser);
            FileFormats.RegisterConfigParser(".jsoncfg", parser);
        }

        /// <inheritdoc/>
        public override Translation? LoadTranslation(string content, CultureInfo? culture, TextFormat? textProcessingMode)
        {
            using JsonDocument document = ParseObject(content);
            Dictionary<string, (int Line, int Column)>? positions = PopulateKeyLocations ? KeyPositions(content) : null;
            Translation translation = new Translation();
            Add(translation, document.RootElement, string.Empty, string.Empty, positions, textProcessingMode);
            return translation;
        }

        /// <inheritdoc/>
        public override TranslationConfiguration? ParseConfigurationFile(string path)
        {
            return ReadConfiguration(path);
        }

        // Parses a document whose root must be an object; syntax errors are the framework's
        // JsonException, which carries the line and position
        internal static JsonDocument ParseObject(string content)
        {
            JsonDocument document = JsonDocument.Parse(content);
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                document.Dispose();
                throw new TextParseException("The file must hold a JSON object.", 1, 1);
            }

            return document;
        }

        // The 1-based line and column of each property name, by the path of names from the root
        // joined with '\u001f'; the first of repeated names wins
        internal static Dictionary<string, (int Line, int Column)> KeyPositions(string content)
        {
            Dictionary<string, (int Line, int Column)> positions = new Dictionary<string, (int Line, int Column)>();
            byte[] bytes = Encoding.UTF8.GetBytes(content);
            Utf8JsonReader reader = new Utf8JsonReader(bytes);
            List<string> path = new List<string>();
            string name = string.Empty;
            int line = 1;
            int column = 1;
            long scanned = 0;
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonTokenType.PropertyName:
                        name = reader.GetString() ?? string.Empty;
                        for (; scanned < reader.TokenStartIndex; scanned++)
                        {
                            // Columns count characters, so UTF-8 continuation bytes are skipped
                            if (bytes[scanned] == '\n')
                            {
                                line++;
                                column = 1;
                            }
                            else if ((bytes[scanned] & 0xC0) != 0x80)
                            {
                                column++;
                            }
                        }

                        // The token starts at the quote; the key starts after it
                        positions.TryAdd(string.Join('\u001f', path) + (path.Count > 0 ? "\u001f" : string.Empty) + name, (line, column + 1));
                        break;
                    case JsonTokenType.StartObject:
                    case JsonTokenType.StartArray:
                        if (reader.CurrentDepth > 0)
                        {
                            path.Add(name);
                        }

                        break;
                    case JsonTokenType.EndObject:
                    case JsonTokenType.EndArray:
                        if (reader.CurrentDepth > 0)
                        {
                            path.RemoveAt(path.Count - 1);
                        }

                        break;
                }
            }

            return positions;
        }

        // The place recorded for a path, or (0, 0)
        internal static (int Line, int Column) Position(Dictionary<string, (int Line, int Column)>? positions, string path)
        {
            return positions is not null && positions.TryGetValue(path, out (int Line, int Column) position) ? position : (0, 0);
        }

        private static void Add(Translation translation, JsonElement element, string prefix, string path, Dictionary<string, (int Line, int Column)>? positions, TextFormat? textProcessingMode)
        {
            foreach (JsonProperty property in element.EnumerateObject())
            {
                string key = prefix + property.Name;
                string location = path + property.Name;
                if (property.Value.ValueKind == JsonValueKind.Object)
                {
                    Add(translation, property.Value, key + ".", location + "\u001f", positions, textProcessingMode);
                }
                else if (property.Value.ValueKind == JsonValueKind.String)
                {
                    translation.TryAdd(key, CreateEntry(key, property.Value.GetString()!, textProcessingMode, Position(positions, location)));
                }
            }
        }
    }
}
