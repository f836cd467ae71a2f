/*
 * Parses INI text into a Translation one line at a time, carrying the latest "[section]" name
 * forward so that "b" under "[menu]" becomes the key "menu.b". A malformed line throws
 * TextParseException with a 1-based line and the column of its first non-blank character. One
 * instance is registered for both translation files and configurations, and configurations are
 * read through the base class's ReadConfiguration.
 */
using System.Globalization;

namespace Tlumach.Base
{
    /// <summary>
    /// Reads INI translation files (.ini) and configurations (.inicfg): "key = value" lines,
    /// "[section]" lines that make dotted keys, and ";" or "#" comment lines.
    /// </summary>
    public class IniParser : BaseParser
    {
        /// <summary>Registers the parser for .ini files and .inicfg configurations.</summary>
        public static void Use()
        {
            // A single instance serves both registrations, since the parser keeps no state between
            // calls.
            IniParser parser = new IniParser();
            FileFormats.RegisterParser(".ini", parser);
            FileFormats.RegisterConfigParser(".inicfg", parser);
        }

        /// <inheritdoc/>
        public override Translation? LoadTranslation(string content, CultureInfo? culture, TextFormat? textProcessingMode)
        {
            Translation translation = new Translation();
            string section = string.Empty;
            // Splitting on '\n' and then trimming '\r' from each line lets LF and CRLF files give
            // the same keys and line numbers.
            string[] lines = content.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].TrimEnd('\r');
                string trimmed = line.Trim();
                // 1-based column of the first non-blank character. For example, "  a = b" has
                // length 7 and its TrimStart length is 5, so the column is 3.
                int column = line.Length - line.TrimStart().Length + 1;
                if (trimmed.Length == 0 || trimmed[0] == ';' || trimmed[0] == '#')
                {
                    continue;
                }

                if (trimmed[0] == '[')
                {
                    // A header such as "[menu" has no closing bracket and stops the whole parse. A
                    // lone "[" fails here too, because its last character is '['.
                    if (trimmed[trimmed.Length - 1] != ']')
                    {
                        throw new TextParseException("A section name must end with ']'.", i + 1, column);
                    }

                    // The section applies to every later key until the next header. "[]" gives an
                    // empty name, so the keys after it get no prefix.
                    section = trimmed.Substring(1, trimmed.Length - 2).Trim();
                    continue;
                }

                int equals = trimmed.IndexOf('=');
                if (equals <= 0)
                {
                    throw new TextParseException("Expected a line of the form 'key = value'.", i + 1, column);
                }

                // Only the first '=' splits the line, so the value may itself contain '='.
                string key = trimmed.Substring(0, equals).Trim();
                key = section.Length > 0 ? section + "." + key : key;
                // The entry records the line and the column where the key starts, and the
                // validator's messages report that position.
                translation.TryAdd(key, CreateEntry(key, trimmed.Substring(equals + 1).Trim(), textProcessingMode, (i + 1, column)));
            }

            return translation;
        }

        /// <inheritdoc/>
        public override TranslationConfiguration? ParseConfigurationFile(string path)
        {
            // The path goes straight to the shared configuration reader in the base class.
            return ReadConfiguration(path);
        }
    }
}
