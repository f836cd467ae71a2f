using System;
using System.Collections.Generic;

namespace Tlumach.Base
{
    /// <summary>
    /// The registry of parsers by file extension; each parser's Use method registers it.
    /// </summary>
    public static class FileFormats
    {
        private static readonly Dictionary<string, BaseParser> Parsers = new Dictionary<string, BaseParser>(StringComparer.Ordinal);

        private static readonly Dictionary<string, BaseParser> ConfigParsers = new Dictionary<string, BaseParser>(StringComparer.Ordinal);

        /// <summary>Registers the parser of translation files with an extension such as ".json".</summary>
        public static void RegisterParser(string extension, BaseParser parser)
        {
            lock (Parsers)
            {
                Parsers[extension] = parser;
            }
        }

        /// <summary>Registers the parser of configuration files with an extension such as ".jsoncfg".</summary>
        public static void RegisterConfigParser(string extension, BaseParser parser)
        {
            lock (ConfigParsers)
            {
                ConfigParsers[extension] = parser;
            }
        }

        /// <summary>
        /// The parser of translation files with an extension, in lower case with the dot.
        /// </summary>
        /// <param name="extension">The extension, such as ".json".</param>
        /// <param name="ignoreCase">Whether an extension in another case, such as ".JSON", is matched too.</param>
        /// <returns>The parser, or null when none is registered.</returns>
        public static BaseParser? GetParser(string extension, bool ignoreCase = false)
        {
            return Find(Parsers, ignoreCase ? extension.ToLowerInvariant() : extension);
        }

        /// <summary>The parser of configuration files with an extension, in lower case with the dot, or null.</summary>
        public static BaseParser? GetConfigParser(string extension)
        {
            return Find(ConfigParsers, extension);
        }

        /// <summary>Whether a parser of configuration files is registered for an extension.</summary>
        public static bool HasConfigParser(string extension)
        {
            return GetConfigParser(extension) is not null;
        }

        private static BaseParser? Find(Dictionary<string, BaseParser> parsers, string extension)
        {
            lock (parsers)
            {
                return parsers.TryGetValue(extension, out BaseParser? parser) ? parser : null;
            }
        }
    }
}
