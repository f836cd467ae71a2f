using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace Tlumach.Base
{
    /// <summary>
    /// Reads String Catalogs (.xcstrings): JSON that gives, for each key under "strings", the
    /// text of each locale under "localizations".
    /// </summary>
    public class StringCatParser : BaseParser
    {
        /// <summary>Registers the parser for ".xcstrings" files.</summary>
        public static void Use()
        {
            FileFormats.RegisterParser(".xcstrings", new StringCatParser());
        }

        /// <summary>
        /// Reads the texts of the source language for no culture, else of the locale that matches
        /// the culture; a key with no text for the source language has the key as its text.
        /// </summary>
        /// <exception cref="JsonException">The file is not valid JSON.</exception>
        public override Translation? LoadTranslation(string content, CultureInfo? culture, TextFormat? textProcessingMode)
        {
            using JsonDocument document = JsonDocument.Parse(content);
            List<string> locales = Locales(document.RootElement);
            int index = SelectLocale(locales, culture);
            if (index < 0)
            {
                return null;
            }

            Dictionary<string, (int Line, int Column)>? positions = PopulateKeyLocations ? JsonParser.KeyPositions(content) : null;
            Translation translation = new Translation();
            foreach (JsonProperty key in Strings(document.RootElement))
            {
                JsonElement? value = Property(Property(Property(Property(key.Value, "localizations"), locales[index]), "stringUnit"), "value");
                string? text = value?.ValueKind == JsonValueKind.String ? value.Value.GetString() : null;
                if (text is null && index == 0)
                {
                    text = key.Name;
                }

                if (text is not null)
                {
                    translation[key.Name] = CreateEntry(key.Name, text, textProcessingMode, JsonParser.Position(positions, "strings\u001f" + key.Name));
                }
            }

            return translation;
        }

        /// <summary>The source language and then every localized one, in the order of the file.</summary>
        internal IReadOnlyList<string> GetLocales(string content)
        {
            using JsonDocument document = JsonDocument.Parse(content);
            return Locales(document.RootElement).Where(l => l.Length > 0).ToList();
        }

        // The source language first, empty when the file names none, then the localized ones
        private static List<string> Locales(JsonElement root)
        {
            IEnumerable<string> localized = Strings(root).SelectMany(key => Property(key.Value, "localizations") is { ValueKind: JsonValueKind.Object } localizations
                ? localizations.EnumerateObject().Select(l => l.Name)
                : Enumerable.Empty<string>());
            return localized.Prepend(Property(root, "sourceLanguage")?.ToString() ?? string.Empty).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        private static IEnumerable<JsonProperty> Strings(JsonElement root)
        {
            return Property(root, "strings") is { ValueKind: JsonValueKind.Object } strings ? strings.EnumerateObject() : Enumerable.Empty<JsonProperty>();
        }

        // A property of an object; null when the element is no object or lacks it
        private static JsonElement? Property(JsonElement? element, string name)
        {
            return element?.ValueKind == JsonValueKind.Object && element.Value.TryGetProperty(name, out JsonElement value) ? value : null;
        }
    }
}
