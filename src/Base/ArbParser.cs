using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace Tlumach.Base
{
    /// <summary>
    /// Reads ARB files (.arb): a flat JSON object whose "@key" objects hold the metadata of
    /// "key", such as the types of its placeholders.
    /// </summary>
    public class ArbParser : BaseParser
    {
        /// <summary>Registers the parser for .arb files.</summary>
        public static void Use()
        {
            FileFormats.RegisterParser(".arb", new ArbParser());
        }

        /// <summary>ARB locale files are named with an underscore, as in "app_de.arb".</summary>
        public override char GetLocaleSeparatorChar()
        {
            return '_';
        }

        /// <inheritdoc/>
        public override Translation? LoadTranslation(string content, CultureInfo? culture, TextFormat? textProcessingMode)
        {
            using JsonDocument document = JsonParser.ParseObject(content);
            Dictionary<string, (int Line, int Column)>? positions = PopulateKeyLocations ? JsonParser.KeyPositions(content) : null;
            Translation translation = new Translation();
            foreach (JsonProperty property in document.RootElement.EnumerateObject())
            {
                // "@@locale" and the other "@" keys are metadata, not texts
                if (!property.Name.StartsWith('@') && property.Value.ValueKind == JsonValueKind.String)
                {
                    translation.TryAdd(property.Name, CreateEntry(property.Name, property.Value.GetString()!, textProcessingMode, JsonParser.Position(positions, property.Name)));
                }
            }

            // The metadata may stand before or after its text, so it is read in a second pass
            foreach (JsonProperty property in document.RootElement.EnumerateObject())
            {
                if (property.Name.StartsWith('@') && translation.TryGetValue(property.Name.Substring(1), out TranslationEntry? entry)
                    && property.Value.ValueKind == JsonValueKind.Object && property.Value.TryGetProperty("placeholders", out JsonElement placeholders)
                    && placeholders.ValueKind == JsonValueKind.Object)
                {
                    entry.PlaceholderTypes = new Dictionary<string, string>();
                    foreach (JsonProperty placeholder in placeholders.EnumerateObject())
                    {
                        if (placeholder.Value.ValueKind == JsonValueKind.Object && placeholder.Value.TryGetProperty("type", out JsonElement type) && type.ValueKind == JsonValueKind.String)
                        {
                            entry.PlaceholderTypes[placeholder.Name] = type.GetString()!;
                        }
                    }
                }
            }

            return translation;
        }
    }
}
