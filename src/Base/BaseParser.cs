using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Tlumach.Base
{
    /// <summary>
    /// The base of the parsers of translation files and configurations.
    /// </summary>
    public abstract class BaseParser
    {
        /// <summary>
        /// While true, parsers record in each entry where its key is written. It is off by default
        /// because finding the places costs time that a plain load does not need.
        /// </summary>
        public static bool PopulateKeyLocations { get; set; }

        /// <summary>
        /// Parses the text of one translation file.
        /// </summary>
        /// <param name="content">The text of the file.</param>
        /// <param name="culture">The culture whose texts are wanted, for files that hold several; null for the default one.</param>
        /// <param name="textProcessingMode">How texts are processed; null keeps them as written.</param>
        /// <returns>The translation, or null when the file holds no texts for the culture.</returns>
        public abstract Translation? LoadTranslation(string content, CultureInfo? culture, TextFormat? textProcessingMode);

        /// <summary>
        /// The character between the name of the default file and the locale in the name of a
        /// locale file, as in "Strings.de.json".
        /// </summary>
        public virtual char GetLocaleSeparatorChar()
        {
            return '.';
        }

        /// <summary>
        /// Reads a configuration file; parsers that read no configurations return null.
        /// </summary>
        /// <param name="path">The path of the configuration file.</param>
        /// <returns>The configuration.</returns>
        /// <exception cref="ParserConfigException">The configuration lacks content that it requires.</exception>
        public virtual TranslationConfiguration? ParseConfigurationFile(string path)
        {
            return null;
        }

        /// <summary>
        /// Loads a configuration and its default translation file the way the code generator
        /// does: the default file is looked for by its name in the configuration, in the folder
        /// of the configuration and then in the folder of the project.
        /// </summary>
        /// <param name="configPath">The path of the configuration file.</param>
        /// <param name="projectDirectory">The folder of the project, or an empty string.</param>
        /// <param name="configuration">The configuration read.</param>
        /// <param name="translation">The texts of the default file.</param>
        /// <exception cref="ParserConfigException">The configuration names no default file, or one that no parser reads.</exception>
        /// <exception cref="ParserLoadException">The default file is missing, unreadable, or holds no texts.</exception>
        public void LoadTranslationStructure(string configPath, string projectDirectory, out TranslationConfiguration configuration, out Translation translation)
        {
            configuration = ParseConfigurationFile(configPath) ?? throw new ParserConfigException($"The configuration '{configPath}' cannot be read.");
            string defaultFile = configuration.DefaultFile?.Trim() ?? string.Empty;
            if (defaultFile.Length == 0)
            {
                throw new ParserConfigException("The configuration does not name the default translation file in the 'defaultFile' setting.");
            }

            BaseParser parser = FileFormats.GetParser(Path.GetExtension(defaultFile).ToLowerInvariant())
                ?? throw new ParserConfigException($"No parser reads the default translation file '{defaultFile}'.");
            string? path = null;
            foreach (string directory in new[] { Path.GetDirectoryName(Path.GetFullPath(configPath)) ?? string.Empty, projectDirectory })
            {
                if (path is null && directory.Length > 0 && File.Exists(Path.Combine(directory, defaultFile)))
                {
                    path = Path.GetFullPath(Path.Combine(directory, defaultFile));
                }
            }

            if (path is null)
            {
                throw new ParserLoadException($"The default translation file '{defaultFile}' was not found next to the configuration or in the project folder.");
            }

            string content;
            try
            {
                content = File.ReadAllText(path);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new ParserLoadException($"The default translation file '{path}' cannot be read.", ex);
            }

            CultureNames.TryGetCulture(configuration.DefaultFileLocale, out CultureInfo? culture);
            translation = parser.LoadTranslation(content, culture, configuration.TextProcessingMode)
                ?? throw new ParserLoadException($"The default translation file '{path}' holds no texts.");
        }

        /// <summary>
        /// The index of the locale that a culture selects among locale names: the first for no
        /// culture, else the one named as the culture, else as its language (case ignored); -1
        /// for none.
        /// </summary>
        protected static int SelectLocale(List<string> locales, CultureInfo? culture)
        {
            if (culture is null)
            {
                return locales.Count > 0 ? 0 : -1;
            }

            int index = locales.FindIndex(l => l.Equals(culture.Name, StringComparison.OrdinalIgnoreCase));
            return index >= 0 ? index : locales.FindIndex(l => l.Equals(culture.TwoLetterISOLanguageName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Makes an entry from a text as written, resolving its escapes in the escaping modes; the
        /// place of its key is kept only while <see cref="PopulateKeyLocations"/> is on.
        /// </summary>
        protected static TranslationEntry CreateEntry(string key, string text, TextFormat? textProcessingMode, (int Line, int Column) position)
        {
            string resolved = textProcessingMode == TextFormat.DotNet || textProcessingMode == TextFormat.Arb ? TextTemplate.Unescape(text) : text;
            return new TranslationEntry(key, resolved, resolved == text ? null : text)
            {
                LineNumber = PopulateKeyLocations ? position.Line : 0,
                ColumnNumber = PopulateKeyLocations ? position.Column : 0,
            };
        }

        /// <summary>
        /// Reads a configuration file with the parser's own reading code: its settings are keys,
        /// with the locale files under "translations." keys.
        /// </summary>
        protected TranslationConfiguration ReadConfiguration(string path)
        {
            TranslationConfiguration configuration = new TranslationConfiguration();
            // Settings are texts as written, so no escapes are resolved in them
            foreach (KeyValuePair<string, TranslationEntry> setting in LoadTranslation(File.ReadAllText(path), null, null)!)
            {
                string value = setting.Value.Text;
                switch (setting.Key.ToLowerInvariant())
                {
                    case "defaultfile":
                        configuration.DefaultFile = value;
                        break;
                    case "defaultfilelocale":
                        configuration.DefaultFileLocale = value;
                        break;
                    case "generatednamespace":
                        configuration.Namespace = value;
                        break;
                    case "generatedclass":
                        configuration.ClassName = value;
                        break;
                    case "textprocessingmode":
                        configuration.TextProcessingMode = Enum.TryParse(value.Trim(), true, out TextFormat mode) && Enum.IsDefined(mode)
                            ? mode
                            : throw new ParserConfigException($"The 'textProcessingMode' setting '{value}' is not one of {string.Join(", ", Enum.GetNames<TextFormat>())}.");
                        break;
                    case "translations":
                        throw new ParserConfigException("The 'translations' setting must be a section that gives a file for each locale.");
                    default:
                        if (setting.Key.StartsWith("translations.", StringComparison.OrdinalIgnoreCase))
                        {
                            configuration.Translations[setting.Key.Substring("translations.".Length)] = value;
                        }

                        break;
                }
            }

            return configuration;
        }
    }
}
