using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Xml;
using Tlumach.Base;

namespace Tlumach.Validation
{
    /// <summary>
    /// Validates the translation files of a project: parses them with the same parsers the
    /// generators use and reports the problems that the generators would otherwise turn into
    /// compilation errors or exceptions.
    /// </summary>
    public static class TranslationValidator
    {
        private const string EmbeddedResxExtension = ".resx.resx";

        /// <summary>
        /// BaseParser.PopulateKeyLocations is a static setting that CheckAsGenerator changes and
        /// then restores. Every validation runs under this lock so that two validations never see
        /// each other's value of that setting.
        /// </summary>
        private static readonly object Gate = new object();

        // File paths are compared without regard to case on Windows only
        private static readonly StringComparer PathComparer = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;

        /// <summary>
        /// A static constructor runs before the first member of the class is used, so every
        /// FileFormats lookup below happens after these Use calls.
        /// </summary>
        static TranslationValidator()
        {
            ArbParser.Use();
            IniParser.Use();
            JsonParser.Use();
            ResxParser.Use();
            CsvParser.Use();
            TomlParser.Use();
            TsvParser.Use();
            XliffParser.Use();
            StringCatParser.Use();
        }

        /// <summary>
        /// Whether a file has the extension of a translation configuration.
        /// </summary>
        /// <param name="path">The path of the file.</param>
        /// <returns><c>true</c> if a configuration parser exists for the extension of the file.</returns>
        public static bool IsConfigurationFile(string path)
        {
            // An empty path is never a configuration, and the parser registry is not consulted for
            // it.
            return !string.IsNullOrEmpty(path) && FileFormats.HasConfigParser(Extension(path));
        }

        /// <summary>
        /// Validates the translation files of a project and of the configurations it contains.
        /// </summary>
        /// <param name="projectPath">The full path of the project file; it must not be empty.</param>
        /// <param name="items">
        /// All compile items of the project; its values that refer to translation files are
        /// validated. Relative paths of configurations are resolved against the folder of the
        /// project. Generator inputs of the project that are missing are reported as problems;
        /// other configuration files are considered only if they exist on disk.
        /// It must not be <c>null</c>.
        /// </param>
        /// <param name="cancellationToken">A token that cancels the validation.</param>
        /// <returns>The report of the validation; the configuration files that are not validated are listed in its IgnoredFiles.</returns>
        public static ProjectValidationReport ValidateProject(string projectPath, IEnumerable<ProjectFile> items, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(projectPath))
            {
                throw new ArgumentException("The path of the project must not be empty.", nameof(projectPath));
            }

            if (items is null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            string projectDirectory = Path.GetDirectoryName(Path.GetFullPath(projectPath)) ?? string.Empty;
            // A path that appears in several items is a generator input if any one of them is. For
            // example, items (A, false), (A, true), (A, false) give A -> true, because once true
            // the value is kept.
            Dictionary<string, bool> configurationItems = new Dictionary<string, bool>(PathComparer); // full path of the item -> whether one of its items is a generator input
            foreach (ProjectFile item in items)
            {
                string path = Path.GetFullPath(item.FullPath);
                configurationItems[path] = (configurationItems.TryGetValue(path, out bool known) && known) || item.IsGeneratorInput;
            }

            // items is enumerated here, in EmbeddedFiles and in the loop above, so it must yield
            // the same items each time.
            List<LinkedFile> linkedFiles = LinkedFiles(items, projectDirectory);
            Dictionary<string, ProjectFile> embeddedFiles = EmbeddedFiles(items);

            ProjectValidationReport report = new ProjectValidationReport(projectPath);
            lock (Gate)
            {
                // Sorting by path makes the order of the report independent of the order of the
                // items.
                foreach (KeyValuePair<string, bool> item in configurationItems.OrderBy(item => item.Key, PathComparer))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Items without a configuration extension are dropped silently. IgnoredFiles
                    // receives only configuration files for which the core returned null.
                    if (!FileFormats.HasConfigParser(Extension(item.Key)))
                    {
                        continue;
                    }

                    ConfigurationValidationReport? configuration = ValidateConfigurationCore(item.Key, item.Value, projectDirectory, linkedFiles, embeddedFiles, cancellationToken);
                    if (configuration is null)
                    {
                        report.IgnoredFiles.Add(item.Key);
                    }
                    else
                    {
                        report.Configurations.Add(configuration);
                    }
                }
            }

            return report;
        }

        /// <summary>
        /// Validates the translation files referenced by one configuration file.
        /// </summary>
        /// <param name="configurationPath">The full path of the configuration file.</param>
        /// <param name="isGeneratorInput">
        /// Whether the configuration is an input of a code generator in the project; it enables
        /// the checks that the generator itself performs.
        /// </param>
        /// <param name="projectDirectory">
        /// The folder of the project that the configuration belongs to, or an empty string if it
        /// does not belong to one; relative paths in the configuration that do not resolve against
        /// the folder of the configuration itself are resolved against it.
        /// </param>
        /// <param name="projectItems">
        /// All compile items of the project; its linked and embedded items are taken into
        /// account. It may be <c>null</c>.
        /// </param>
        /// <param name="cancellationToken">A token that cancels the validation.</param>
        /// <returns>The report of the validation.</returns>
        public static ConfigurationValidationReport ValidateConfiguration(string configurationPath, bool isGeneratorInput, string projectDirectory, IEnumerable<ProjectFile>? projectItems = null, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(configurationPath))
            {
                throw new ArgumentException("The path of the configuration must not be empty.", nameof(configurationPath));
            }

            string configPath = Path.GetFullPath(configurationPath);
            projectDirectory ??= string.Empty;
            // The items are copied once so that they can be enumerated for both links and embedded
            // resources.
            List<ProjectFile> items = projectItems is null ? new List<ProjectFile>() : projectItems.ToList();

            List<LinkedFile> linkedFiles = LinkedFiles(items, projectDirectory);
            Dictionary<string, ProjectFile> embeddedFiles = EmbeddedFiles(items);

            lock (Gate)
            {
                // The core returns null only for a configuration that is not a generator input and
                // cannot be used; here that becomes an empty report, so this method never returns
                // null.
                return ValidateConfigurationCore(configPath, isGeneratorInput, projectDirectory, linkedFiles, embeddedFiles, cancellationToken) ?? new ConfigurationValidationReport(configPath, isGeneratorInput);
            }
        }

        // The embedded resources of the project, by the full path of the item; items whose
        // path is not a valid path are skipped
        private static Dictionary<string, ProjectFile> EmbeddedFiles(IEnumerable<ProjectFile> items)
        {
            Dictionary<string, ProjectFile> files = new Dictionary<string, ProjectFile>(PathComparer);
            foreach (ProjectFile item in items)
            {
                if (!item.IsEmbeddedResource)
                {
                    continue;
                }

                // An item whose path cannot be resolved is left out rather than ending the
                // validation.
                try { files[Path.GetFullPath(item.FullPath)] = item; }
                catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException) { }
            }

            return files;
        }

        // The linked items of the project: the file on disk and the path under which the project
        // shows it, relative to the folder of the project
        private static List<LinkedFile> LinkedFiles(IEnumerable<ProjectFile> items, string projectDirectory)
        {
            List<LinkedFile> files = new List<LinkedFile>();
            // Without a project folder, link paths have nothing to resolve against, so no linked
            // files are used.
            if (string.IsNullOrEmpty(projectDirectory))
            {
                return files;
            }

            foreach (ProjectFile item in items)
            {
                if (item.Link is null)
                {
                    continue;
                }

                try
                {
                    string physical = Path.GetFullPath(item.FullPath);
                    // Both separators are normalized, so a link written with backslashes also
                    // resolves on platforms that use '/'.
                    string link = item.Link.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
                    string logical = Path.GetFullPath(Path.Combine(projectDirectory, link));
                    // A link that shows a file at its own location adds nothing, and the same pair
                    // is kept only once.
                    if (!PathComparer.Equals(physical, logical) && !files.Exists(f => PathComparer.Equals(f.PhysicalPath, physical) && PathComparer.Equals(f.LogicalPath, logical)))
                    {
                        files.Add(new LinkedFile(physical, logical));
                    }
                }
                catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException)
                {
                    // A link outside the supported path syntaxes does not identify a file
                }
            }

            return files;
        }

        // A linked item: the file on disk and the path under which the project shows it
        private sealed class LinkedFile
        {
            public LinkedFile(string physicalPath, string logicalPath)
            {
                PhysicalPath = physicalPath;
                LogicalPath = logicalPath;
            }

            public string PhysicalPath { get; }

            public string LogicalPath { get; }
        }

        private sealed class Candidate
        {
            public Candidate(string path, TranslationFileOrigin origin, string locale)
            {
                Path = path;
                Origin = origin;
                Locale = locale;
            }

            public string Path { get; }

            public TranslationFileOrigin Origin { get; }

            public string Locale { get; }
        }

        // The core of the validation; it must be called while the lock of the class is held.
        private static ConfigurationValidationReport? ValidateConfigurationCore(string configPath, bool isGeneratorInput, string projectDirectory, IReadOnlyList<LinkedFile> linkedFiles, Dictionary<string, ProjectFile> embeddedFiles, CancellationToken cancellationToken, bool checkAsGenerator = true, bool skipDefaultFile = false)
        {
            // Returns null only when isGeneratorInput is false and the configuration has no
            // parser, does not exist, cannot be parsed, or names no default file. A generator
            // input gets a report with an error in each of these cases.
            ConfigurationValidationReport report = new ConfigurationValidationReport(configPath, isGeneratorInput);

            BaseParser? configParser = FileFormats.GetConfigParser(Extension(configPath));
            if (configParser is null)
            {
                // Not a translation configuration at all; the project item is ignored, with a
                // report only when it was declared as an input.
                return isGeneratorInput ? AddMessage(report, ValidationSeverity.Error, "TLUMACHVAL001", "No parser is available for configuration files with the extension '" + Path.GetExtension(configPath) + "'.", configPath) : null;
            }

            if (!ValidationFileSystem.FileExists(configPath))
            {
                return isGeneratorInput ? AddMessage(report, ValidationSeverity.Error, "TLUMACHVAL001", "The configuration file does not exist.", configPath) : null;
            }

            TranslationConfiguration configuration;
            try
            {
                configuration = configParser.ParseConfigurationFile(configPath);
            }
            catch (Exception ex) when (IsLoadException(ex))
            {
                if (!isGeneratorInput)
                {
                    return null;
                }

                (int line, int column) = ErrorLocation(ex);
                return AddMessage(report, ValidationSeverity.Error, "TLUMACHVAL001", "The configuration cannot be parsed: " + Describe(ex), configPath, line, column);
            }

            if (configuration is null)
            {
                return isGeneratorInput ? AddMessage(report, ValidationSeverity.Error, "TLUMACHVAL001", "The configuration cannot be read.", configPath) : null;
            }

            if (string.IsNullOrWhiteSpace(configuration.DefaultFile))
            {
                return isGeneratorInput ? AddMessage(report, ValidationSeverity.Error, "TLUMACHVAL001", "The configuration does not name the default translation file in the 'defaultFile' setting.", configPath) : null;
            }

            string configDirectory = Path.GetDirectoryName(configPath) ?? string.Empty;
            string defaultFileName = configuration.DefaultFile.Trim();
            string? defaultPath = ResolveFile(defaultFileName, configDirectory, projectDirectory);
            report.DefaultFilePath = defaultPath;
            // The text serves only to find positions for messages, so an unreadable file gives
            // empty text instead of stopping the validation.
            string configText = ReadTextOrEmpty(configPath);

            bool defaultFileMissing = false;
            if (isGeneratorInput)
            {
                CheckGeneratorSettings(report, configuration, configPath);
                if (defaultPath is not null && checkAsGenerator)
                {
                    // True means the generator load failed and was reported. The flag then stops
                    // the "does not exist" message below from repeating it and keeps the default
                    // file from being parsed a second time.
                    defaultFileMissing = CheckAsGenerator(report, configParser, configPath, projectDirectory, defaultPath);
                }
            }

            // The caller may ask not to parse the default file
            defaultFileMissing |= skipDefaultFile;

            if (defaultPath is null)
            {
                if (!defaultFileMissing)
                {
                    (int line, int column) = KeyLocator.FindWord(configText, defaultFileName);
                    AddMessage(report, ValidationSeverity.Error, "TLUMACHVAL002", $"The default translation file '{defaultFileName}' does not exist ({LookedIn(configDirectory, projectDirectory)}).", configPath, line, column);
                }

                // From here on the default file counts as missing whether or not it was already
                // reported.
                defaultFileMissing = true;
            }

            // All candidates: the default file first, then the files named in the configuration,
            // then the conventionally named files and the linked items that a translation manager
            // in the folder of the default file would find.
            string defaultDirectory = Path.GetDirectoryName(defaultPath ?? Path.GetFullPath(Path.Combine(configDirectory, defaultFileName))) ?? configDirectory;

            // The default file must stay first in this list. The loop below takes its keys before
            // any other file is checked; a file checked earlier would be compared with null keys
            // and skip the key checks.
            List<Candidate> candidates = new List<Candidate>();
            if (defaultPath is not null)
            {
                candidates.Add(new Candidate(defaultPath, TranslationFileOrigin.DefaultFile, configuration.DefaultFileLocale ?? string.Empty));
            }

            AddConfiguredFiles(report, configuration, configPath, configText, configDirectory, projectDirectory, candidates);
            List<Candidate> conventional = FindConventionalFiles(configuration, defaultFileName, defaultDirectory, defaultPath);
            // AddDistinct keeps the first candidate for a path. A file both named in the
            // configuration and found by convention therefore keeps the Configuration origin and
            // the locale given in the configuration.
            AddDistinct(candidates, conventional);
            AddDistinct(candidates, FindLinkedFiles(defaultFileName, defaultDirectory, defaultPath, linkedFiles));

            ReportShadowedFiles(report, configuration, configDirectory, projectDirectory, defaultFileName, conventional);

            Dictionary<string, string>? defaultKeys = null;
            foreach (Candidate candidate in candidates)
            {
                cancellationToken.ThrowIfCancellationRequested();
                ValidatedFile verified = new ValidatedFile(candidate.Path, candidate.Origin, candidate.Locale);
                report.Files.Add(verified);

                bool isDefaultFile = candidate.Origin == TranslationFileOrigin.DefaultFile;
                int messagesBefore = report.Messages.Count;

                if (embeddedFiles.TryGetValue(candidate.Path, out ProjectFile? item))
                {
                    // The embedding check runs even for a default file that is not parsed.
                    CheckResxEmbedding(report, candidate.Path, item, isDefaultFile && isGeneratorInput);
                }

                // A default file that is missing, or that the generator check already failed on,
                // is counted as one error and is not parsed. That leaves defaultKeys null, so the
                // other files are parsed but not compared with its keys.
                if (isDefaultFile && defaultFileMissing)
                {
                    // The error for a missing default file was added before messagesBefore was
                    // taken, so it is counted here by hand.
                    verified.ErrorCount++;
                    CountMessages(report, verified, messagesBefore);
                    continue;
                }

                // The default file is checked against no keys, and its keys, or null if it yielded
                // no translation, become the reference for the files after it.
                Dictionary<string, string>? keys = ValidateTranslationFile(report, verified, candidate, configuration.TextProcessingMode, isDefaultFile ? null : defaultKeys, cancellationToken);
                CountMessages(report, verified, messagesBefore);
                if (isDefaultFile)
                {
                    defaultKeys = keys;
                }
            }

            return report;
        }

        private static void CheckResxEmbedding(ConfigurationValidationReport report, string path, ProjectFile item, bool isGeneratorDefaultFile)
        {
            string fileName = Path.GetFileName(path);
            if (!fileName.EndsWith(".resx", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Without the metadata of the item nothing can be said about how it is embedded
            if (item.Metadata is null)
            {
                return;
            }

            bool direct = fileName.EndsWith(EmbeddedResxExtension, StringComparison.OrdinalIgnoreCase);
            bool typed = item.Metadata.TryGetValue("Type", out string? type) && string.Equals(type?.Trim(), "Non-Resx", StringComparison.OrdinalIgnoreCase);
            bool logical = item.Metadata.TryGetValue("LogicalName", out string? logicalName) && !string.IsNullOrWhiteSpace(logicalName);

            // A file whose name ends in the name of a culture is taken by MSBuild for a satellite
            // resource, unless its WithCulture metadata is false.
            string stem = Path.GetFileNameWithoutExtension(fileName);
            int cultureDot = stem.LastIndexOf('.');
            bool withoutCulture = item.Metadata.TryGetValue("WithCulture", out string? withCulture) && string.Equals(withCulture?.Trim(), "false", StringComparison.OrdinalIgnoreCase);
            CultureInfo? culture = null;
            // A file counts as a satellite only when its stem has a dot after its first character
            // and the part after the last dot is a known culture. For example, "Strings.de.resx"
            // gives "de". Files ending in ".resx.resx" and items with WithCulture false never
            // count.
            bool satellite = !withoutCulture && !direct && cultureDot > 0 && CultureNames.TryGetCulture(stem.Substring(cultureDot + 1), out culture);

            string resource = ResourceName(fileName);
            string typeFix = "set the Type metadata of its EmbeddedResource item to Non-Resx";
            // The default file of a generator needs the full LogicalName with assembly and folder,
            // because the generator reads it by the name in the configuration.
            string nameFix = isGeneratorDefaultFile
                ? $"set its LogicalName metadata to the name of the assembly, a dot, and '{resource}' (with the folder of the configuration, if any, between them, as in '<assembly>.<folder>.{resource}'), because the generator reads the file by the name in the configuration"
                : $"name the file '{fileName}.resx' or set its LogicalName metadata to the name of the assembly, a dot, and '{resource}'";
            string? message;
            // The satellite case is checked first because its advice already covers the Type and
            // name settings. The Type advice comes next, and the naming advice only when Type is
            // already right.
            if (satellite)
            {
                message = $"MSBuild takes the file for the resources of the culture '{culture!.Name}' and moves it into the satellite assembly of that culture, so the translation manager does not find it. Name the file '{fileName}.resx' and {typeFix}, or set the WithCulture metadata to false, {typeFix}, and set LogicalName to the name of the assembly, a dot, and '{resource}'";
            }
            else if (!typed)
            {
                // The naming advice is added only when neither the doubled extension nor a
                // LogicalName already keeps the name.
                message = "MSBuild compiles a .resx file into binary resources, which the translation manager cannot read. To embed it as text, " + typeFix + (direct || logical ? string.Empty : ", and " + nameFix);
            }
            else if (!direct && !logical)
            {
                message = $"MSBuild removes the extension from the name of the resource, so the translation manager does not find it as '{resource}'. To keep the name, " + nameFix;
            }
            else
            {
                message = null;
            }

            if (message is not null)
            {
                AddMessage(report, ValidationSeverity.Warning, "TLUMACHVAL013", "The translation manager cannot read this file from the resources of the assembly: " + message + " (see \"File formats\" in the documentation).", path);
            }
        }

        private static void CheckGeneratorSettings(ConfigurationValidationReport report, TranslationConfiguration configuration, string configPath)
        {
            if (string.IsNullOrEmpty(configuration.Namespace))
            {
                AddMessage(report, ValidationSeverity.Error, "TLUMACHVAL003", "The configuration does not name the namespace of the generated class in the 'generatedNamespace' setting; the generator requires it.", configPath);
            }

            if (string.IsNullOrEmpty(configuration.ClassName))
            {
                AddMessage(report, ValidationSeverity.Error, "TLUMACHVAL003", "The configuration does not name the generated class in the 'generatedClass' setting; the generator requires it.", configPath);
            }
        }

        // Runs the same translation structure load that the generators run and reports the failures
        // that make the generator fail. Returns whether the default translation file is missing,
        // so that the usual message about a missing file is not given twice.
        private static bool CheckAsGenerator(ConfigurationValidationReport report, BaseParser configParser, string configPath, string projectDirectory, string defaultPath)
        {
            // The previous value is saved and put back in finally, so a load that throws does not
            // leave the static setting changed for later validations.
            bool populateKeyLocations = BaseParser.PopulateKeyLocations;
            try
            {
                BaseParser.PopulateKeyLocations = true;
                configParser.LoadTranslationStructure(configPath, projectDirectory, out _, out _);
                return false;
            }
            catch (ParserConfigException ex)
            {
                AddMessage(report, ValidationSeverity.Error, "TLUMACHVAL001", Describe(ex), configPath);
                return true;
            }
            catch (TextParseException ex)
            {
                AddMessage(report, ValidationSeverity.Error, "TLUMACHVAL002", "The generator cannot parse the default translation file: " + Describe(ex), defaultPath, ex.LineNumber, ex.ColumnNumber);
                return true;
            }
            catch (Exception ex) when (IsLoadException(ex))
            {
                (int line, int column) = ErrorLocation(ex);
                // A ParserLoadException is reported against the configuration file, and every
                // other load failure against the default file.
                string file = ex is ParserLoadException ? configPath : defaultPath;
                AddMessage(report, ValidationSeverity.Error, "TLUMACHVAL002", Describe(ex), file, line, column);
                return true;
            }
            finally
            {
                BaseParser.PopulateKeyLocations = populateKeyLocations;
            }
        }

        private static void AddConfiguredFiles(ConfigurationValidationReport report, TranslationConfiguration configuration, string configPath, string configText, string configDirectory, string projectDirectory, List<Candidate> candidates)
        {
            foreach (KeyValuePair<string, string> setting in configuration.Translations)
            {
                string locale = setting.Key.Trim();
                string fileName = setting.Value?.Trim() ?? string.Empty;
                // "other" and "*" name the catch-all file, not a culture, so they skip the culture
                // check and give the candidate an empty locale.
                bool other = IsOtherLocale(locale);

                (int line, int column) = KeyLocator.FindWord(configText, fileName.Length > 0 ? fileName : locale);
                if (!other && CultureNames.TryGetCulture(locale, out CultureInfo? culture))
                {
                    // The locale is replaced by the name of the culture found, so the rest of the
                    // report uses one spelling of it.
                    locale = culture.Name;
                }
                else if (!other)
                {
                    AddMessage(report, ValidationSeverity.Warning, "TLUMACHVAL009", "The translations section names the locale '" + locale + "', which is not a known culture; a translation manager never asks for it.", configPath, line, column);
                }

                if (fileName.Length == 0)
                {
                    AddMessage(report, ValidationSeverity.Error, "TLUMACHVAL004", "The translations section gives no file for the locale '" + locale + "'.", configPath, line, column);
                    continue;
                }

                if (FileFormats.GetParser(Extension(fileName)) is null)
                {
                    AddMessage(report, ValidationSeverity.Error, "TLUMACHVAL011", $"The file '{fileName}' named for the locale '{locale}' has an extension that no Tlumach parser reads.", configPath, line, column);
                    continue;
                }

                string? path = ResolveFile(fileName, configDirectory, projectDirectory);
                if (path is null)
                {
                    // A missing locale file is a warning, while a missing default file is an
                    // error.
                    AddMessage(report, ValidationSeverity.Warning, "TLUMACHVAL004", $"The file '{fileName}' named for the locale '{locale}' does not exist ({LookedIn(configDirectory, projectDirectory)}).", configPath, line, column);
                    continue;
                }

                // The file of the catch-all locale carries no locale of its own
                AddDistinct(candidates, new[] { new Candidate(path, TranslationFileOrigin.Configuration, other ? string.Empty : locale) });
            }
        }

        private static List<Candidate> FindConventionalFiles(TranslationConfiguration configuration, string defaultFileName, string defaultDirectory, string? defaultPath)
        {
            List<Candidate> files = new List<Candidate>();
            if (!ValidationFileSystem.DirectoryExists(defaultDirectory))
            {
                return files;
            }

            IList<string> fileList;
            // The manager lists files the way a runtime manager would when reading from the folder
            // of the default file, and it is disposed once the list is taken.
            using (TranslationManager manager = new TranslationManager(configuration) { LoadFromDisk = true, TranslationsDirectory = defaultDirectory })
            {
                // Only the file name is passed, because the folder is already set as
                // TranslationsDirectory.
                fileList = manager.ListTranslationFiles(null, Path.GetFileName(defaultFileName));
            }

            // Sorting makes the order of candidates, and so of messages, the same on every file
            // system.
            foreach (string fileName in fileList.OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                string path = Path.Combine(defaultDirectory, fileName);
                if (defaultPath is not null && PathComparer.Equals(path, defaultPath))
                {
                    continue;
                }

                // A ".resx.resx" file is matched under its resource name; for example,
                // "Strings.de.resx.resx" is matched as "Strings.de.resx".
                string resourceName = ResourceName(fileName);
                if (TryGetConventionalLocale(defaultFileName, resourceName, out string locale))
                {
                    files.Add(new Candidate(path, TranslationFileOrigin.NamingConvention, locale));
                }
            }

            return files;
        }

        // The linked items of the project that are shown in the folder of the default file and
        // whose name is the name of the default file followed by a known culture
        private static List<Candidate> FindLinkedFiles(string defaultFileName, string defaultDirectory, string? defaultPath, IReadOnlyList<LinkedFile> linkedFiles)
        {
            List<Candidate> files = new List<Candidate>();
            // Path.GetDirectoryName returns no trailing separator, so the folder is trimmed to
            // compare equal. For example, "/p/i18n/" becomes "/p/i18n".
            string defaultDirectoryKey = defaultDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            foreach (LinkedFile linked in linkedFiles.OrderBy(f => f.LogicalPath, PathComparer))
            {
                if (defaultPath is not null && PathComparer.Equals(linked.PhysicalPath, defaultPath))
                {
                    continue;
                }

                if (!PathComparer.Equals(Path.GetDirectoryName(linked.LogicalPath) ?? string.Empty, defaultDirectoryKey) || FileFormats.GetParser(Extension(linked.PhysicalPath)) is null || !ValidationFileSystem.FileExists(linked.PhysicalPath))
                {
                    continue;
                }

                // The locale is taken from the name under which the project shows the file, not
                // from its name on disk.
                if (TryGetConventionalLocale(defaultFileName, ResourceName(Path.GetFileName(linked.LogicalPath)), out string locale))
                {
                    files.Add(new Candidate(linked.PhysicalPath, TranslationFileOrigin.LinkedItem, locale));
                }
            }

            return files;
        }

        // Whether a file name, minus its extension, is the name of the default file followed by
        // the locale separator of its parser and a known culture such as 'de' or 'zh-Hans', and
        // the locale part as written
        private static bool TryGetConventionalLocale(string defaultFileName, string fileName, out string locale)
        {
            locale = string.Empty;

            BaseParser? parser = FileFormats.GetParser(Extension(fileName), true);
            if (parser is null)
            {
                return false;
            }

            string defaultStem = Path.GetFileNameWithoutExtension(defaultFileName);
            string stem = Path.GetFileNameWithoutExtension(fileName);
            char separator = parser.GetLocaleSeparatorChar();
            // There must be at least one character after the separator, the prefix is matched
            // without regard to case, and the character right after the prefix must be the
            // parser's separator. If that separator is '.', "Strings.de.json" against
            // "Strings.json" gives "de".
            if (stem.Length <= defaultStem.Length + 1 || !stem.StartsWith(defaultStem, StringComparison.OrdinalIgnoreCase) || stem[defaultStem.Length] != separator)
            {
                return false;
            }

            string candidate = stem.Substring(defaultStem.Length + 1);
            // locale is set only on success and otherwise stays empty. It is kept as written, not
            // normalized, which is why the grouping of conventional files ignores case.
            if (!CultureNames.TryGetCulture(candidate, out _))
            {
                return false;
            }

            locale = candidate;
            return true;
        }

        // A culture-specific translation manager in the folder of the default file does not load a
        // conventionally named file for a locale whose translations the configuration names in
        // another file, and for a locale that several of such files name it loads the file with
        // the extension of the default file
        private static void ReportShadowedFiles(ConfigurationValidationReport report, TranslationConfiguration configuration, string configDirectory, string projectDirectory, string defaultFileName, List<Candidate> conventional)
        {
            // The "other" entry takes precedence over "*".
            string? others = ConfiguredFile(configuration, "other", configDirectory, projectDirectory) ?? ConfiguredFile(configuration, "*", configDirectory, projectDirectory);
            string defaultExtension = Extension(defaultFileName);
            // Locales are grouped without regard to case, so "de" and "DE" files compete for the
            // same locale.
            foreach (IGrouping<string, Candidate> group in conventional.GroupBy(c => c.Locale, StringComparer.OrdinalIgnoreCase))
            {
                CultureNames.TryGetCulture(group.Key, out CultureInfo? groupCulture);
                string? configured = ConfiguredFile(configuration, group.Key, configDirectory, projectDirectory);
                // A specific culture with no entry of its own falls back to the entry of its
                // language. For example, "de-AT" uses "de"; after that, the catch-all entry is
                // used.
                if (configured is null && groupCulture is not null && !groupCulture.IsNeutralCulture)
                {
                    configured = ConfiguredFile(configuration, groupCulture.TwoLetterISOLanguageName, configDirectory, projectDirectory);
                }

                if (configured is null)
                {
                    configured = others;
                }

                if (configured is not null)
                {
                    foreach (Candidate file in group.Where(c => !PathComparer.Equals(c.Path, configured)))
                    {
                        AddMessage(report, ValidationSeverity.Warning, "TLUMACHVAL010", $"The translation manager does not load this file for the locale '{group.Key}': the configuration names '{Path.GetFileName(configured)}' for it.", file.Path);
                    }

                    continue;
                }

                List<Candidate> locales = group.ToList();
                // A single file for a locale with no configured file shadows nothing.
                if (locales.Count < 2)
                {
                    continue;
                }

                // Extensions are lower-cased, so an ordinal comparison is enough. For example,
                // with default "Strings.json", the files "Strings.de.json" and "Strings.de.arb"
                // make "Strings.de.arb" the shadowed one. With no match, every file in the group
                // gets the generic message.
                Candidate? preferred = locales.FirstOrDefault(c => string.Equals(Extension(c.Path), defaultExtension, StringComparison.Ordinal));
                foreach (Candidate shadowed in locales.Where(c => c != preferred))
                {
                    string message = preferred is null
                        ? $"There are several files for the locale '{group.Key}' ({string.Join(", ", locales.Select(f => Path.GetFileName(f.Path)))}); the translation manager loads only one of them."
                        : $"The translation manager does not load this file for the locale '{group.Key}': '{Path.GetFileName(preferred.Path)}' has the extension of the default file and is loaded instead.";
                    AddMessage(report, ValidationSeverity.Warning, "TLUMACHVAL010", message, shadowed.Path);
                }
            }
        }

        // The file that the configuration names for a locale, resolved on disk
        private static string? ConfiguredFile(TranslationConfiguration configuration, string locale, string configDirectory, string projectDirectory)
        {
            if (!configuration.Translations.TryGetValue(locale, out string? fileName) || string.IsNullOrWhiteSpace(fileName))
            {
                return null;
            }

            return ResolveFile(fileName.Trim(), configDirectory, projectDirectory);
        }

        // Parses one translation file with the parser for its extension, the way a translation
        // manager loads it, and checks its entries. It returns the keys of the parsed translation
        // (case-insensitive, with the key as written), so that they can be compared with the keys
        // of the default translation file; it returns null if no translation could be parsed.
        private static Dictionary<string, string>? ValidateTranslationFile(ConfigurationValidationReport report, ValidatedFile verified, Candidate candidate, TextFormat? textProcessingMode, Dictionary<string, string>? defaultKeys, CancellationToken cancellationToken)
        {
            string path = candidate.Path;

            BaseParser? parser = FileFormats.GetParser(Extension(path));
            if (parser is null)
            {
                AddMessage(report, ValidationSeverity.Error, "TLUMACHVAL011", "No Tlumach parser reads files with the extension '" + Path.GetExtension(path) + "'.", path);
                return null;
            }

            string content;
            try
            {
                content = ValidationFileSystem.ReadAllText(path);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                AddMessage(report, ValidationSeverity.Error, "TLUMACHVAL005", "The file cannot be read: " + ex.Message, path);
                return null;
            }

            // A file holding only whitespace is treated as empty and returns no keys; if it is the
            // default file, no other file is compared with it.
            if (content.Trim().Length == 0)
            {
                AddMessage(report, ValidationSeverity.Warning, "TLUMACHVAL008", "The file is empty; the translation manager treats it as missing.", path);
                return null;
            }

            List<string?> locales = new List<string?>();
            // A file that holds several locales is parsed once for each locale found in it. Any
            // other file is parsed once, for the candidate's locale or for no culture.
            if (MultiLocaleInspector.IsMultiLocale(parser))
            {
                locales.AddRange(MultiLocaleInspector.GetLocales(parser, content));
            }

            if (locales.Count == 0)
            {
                locales.Add(candidate.Locale.Length > 0 ? candidate.Locale : null);
            }

            Dictionary<string, string>? keys = null;
            foreach (string? localeName in locales)
            {
                cancellationToken.ThrowIfCancellationRequested();
                CultureInfo? culture = null;
                if (localeName is not null)
                {
                    CultureNames.TryGetCulture(localeName, out culture);
                }

                Translation? translation;
                try
                {
                    translation = parser.LoadTranslation(content, culture, textProcessingMode);
                }
                catch (Exception ex) when (IsLoadException(ex))
                {
                    (int line, int column) = ErrorLocation(ex);
                    AddMessage(report, ValidationSeverity.Error, "TLUMACHVAL005", "The file cannot be parsed" + ForLocale(localeName, locales.Count) + ": " + Describe(ex), path, line, column);
                    // Parsing stops at the first locale that fails, returning the keys of the
                    // locales parsed before it, or null.
                    return keys;
                }

                if (translation is null)
                {
                    // Passing 2 makes ForLocale name the locale whenever one is known, even for a
                    // single-locale file.
                    AddMessage(report, ValidationSeverity.Warning, "TLUMACHVAL008", "The file yields no translation" + ForLocale(localeName, 2) + ".", path);
                    continue;
                }

                verified.CheckedLocales.Add(localeName ?? string.Empty);
                // The entry count is the largest count over the locales, not their sum.
                verified.EntryCount = Math.Max(verified.EntryCount, translation.Count);
                if (keys is null)
                {
                    keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                }

                foreach (KeyValuePair<string, TranslationEntry> entry in translation)
                {
                    // Keys are matched without regard to case, and the first spelling met is the
                    // one kept.
                    if (!keys.ContainsKey(entry.Key))
                    {
                        keys.Add(entry.Key, entry.Value.Key);
                    }
                }

                CheckEntries(report, parser, content, path, translation, culture, localeName, locales.Count, textProcessingMode, defaultKeys);
            }

            return keys;
        }

        // Checks the texts of the entries of a parsed translation and reports the keys that the
        // default translation file does not contain, which get no member in the generated class.
        private static void CheckEntries(ConfigurationValidationReport report, BaseParser parser, string content, string path, Translation translation, CultureInfo? culture, string? locale, int localeCount, TextFormat? textProcessingMode, Dictionary<string, string>? defaultKeys)
        {
            // defaultKeys is null for the default file itself and whenever the default file gave
            // no keys.
            if (defaultKeys is not null)
            {
                ReportKeysMissingFromTranslation(report, path, translation, locale, localeCount, defaultKeys);
            }

            TextFormat mode = textProcessingMode.GetValueOrDefault();
            // Texts without a culture are checked against the invariant culture.
            CultureInfo effectiveCulture = culture ?? CultureInfo.InvariantCulture;
            List<(TranslationEntry Entry, TemplateProblem Problem)> problems = new List<(TranslationEntry, TemplateProblem)>();
            List<TranslationEntry> notInDefaultFile = new List<TranslationEntry>();
            foreach (KeyValuePair<string, TranslationEntry> property in translation)
            {
                TranslationEntry entry = property.Value;
                TemplateProblem? problem = TemplateChecker.Check(entry, effectiveCulture, mode);
                if (problem is not null)
                {
                    problems.Add((entry, problem));
                }

                if (defaultKeys is not null && !defaultKeys.ContainsKey(property.Key))
                {
                    notInDefaultFile.Add(entry);
                }
            }

            if (problems.Count == 0 && notInDefaultFile.Count == 0)
            {
                return;
            }

            // Only the keys that get a message are located, all in one pass.
            List<string> keys = problems.Select(p => p.Entry.Key)
                .Concat(notInDefaultFile.Select(e => e.Key))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            Dictionary<string, (int Line, int Column)> positions = KeyLocator.Locate(parser, content, culture, textProcessingMode, keys);

            // Located entries come first, in the order of the file; unlocated ones sort after them
            // by the (int.MaxValue, 0) key, then by key name.
            foreach ((TranslationEntry entry, TemplateProblem problem) in problems
                .OrderBy(p => positions.TryGetValue(p.Entry.Key, out (int Line, int Column) at) ? at : (int.MaxValue, 0))
                .ThenBy(p => p.Entry.Key, StringComparer.OrdinalIgnoreCase))
            {
                if (!positions.TryGetValue(entry.Key, out (int Line, int Column) position))
                {
                    position = (0, 0);
                }

                // A definite problem is an error and a possible one is a warning.
                AddMessage(report, problem.Definite ? ValidationSeverity.Error : ValidationSeverity.Warning, "TLUMACHVAL006", $"The text of the key '{entry.Key}'{ForLocale(locale, localeCount)} cannot be formatted: {problem.Message}", path, position.Line, position.Column);
            }

            if (notInDefaultFile.Count > 0)
            {
                List<TranslationEntry> extras = notInDefaultFile.OrderBy(e => positions.TryGetValue(e.Key, out (int Line, int Column) position) ? position : (int.MaxValue, 0))
                    .ThenBy(e => e.Key, StringComparer.OrdinalIgnoreCase).ToList();
                // All extra keys go into one message placed at the first of them; an unlocated key
                // leaves the position at (0, 0).
                positions.TryGetValue(extras[0].Key, out (int Line, int Column) at);
                string message = extras.Count == 1
                    ? $"The key '{extras[0].Key}'{ForLocale(locale, localeCount)} is not in the default translation file, so the generated class has no member for it; it can be reached only by its name through the translation manager."
                    : $"{extras.Count} keys{ForLocale(locale, localeCount)} are not in the default translation file, so the generated class has no members for them; they can be reached only by their names through the translation manager: {KeyList(extras.Select(e => e.Key))}.";
                AddMessage(report, ValidationSeverity.Info, "TLUMACHVAL007", message, path, at.Line, at.Column);
            }
        }

        // A locale file that lacks keys of the default translation file: the text is still there,
        // because the generated localizers fall back on the basic culture or the default file
        private static void ReportKeysMissingFromTranslation(ConfigurationValidationReport report, string path, Translation translation, string? locale, int localeCount, Dictionary<string, string> defaultKeys)
        {
            // The keys are listed as the default file spells them. The message has no position,
            // because the keys do not occur in this file.
            List<string> missing = defaultKeys
                .Where(k => !translation.ContainsKey(k.Key))
                .Select(k => k.Value)
                .OrderBy(k => k, StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (missing.Count == 0)
            {
                return;
            }

            string message = missing.Count == 1
                ? $"The key '{missing[0]}' of the default translation file is missing{ForLocale(locale, localeCount)}; the text of the basic culture or of the default file is shown instead."
                : $"{missing.Count} keys of the default translation file are missing{ForLocale(locale, localeCount)}; the texts of the basic culture or of the default file are shown instead: {KeyList(missing)}.";
            AddMessage(report, ValidationSeverity.Info, "TLUMACHVAL012", message, path);
        }

        private static string KeyList(IEnumerable<string> keys)
        {
            List<string> list = keys.ToList();
            string shown = string.Join(", ", list.Take(10).Select(k => "'" + k + "'"));
            // At most ten keys are listed; for example, 13 keys show ten and then ", and 3 more".
            return list.Count <= 10 ? shown : shown + $", and {list.Count - 10} more";
        }

        // Every exception but cancellation and fatal runtime failures counts as a failure of the
        // parser or the load.
        private static bool IsLoadException(Exception ex)
        {
            return !(ex is OperationCanceledException || ex is OutOfMemoryException || ex is StackOverflowException || ex is ThreadAbortException || ex is AccessViolationException);
        }

        private static string LookedIn(string configDirectory, string projectDirectory)
        {
            // When the two folders are the same, only one is named.
            if (string.IsNullOrEmpty(projectDirectory) || PathComparer.Equals(Path.GetFullPath(configDirectory), Path.GetFullPath(projectDirectory)))
            {
                return "looked for it in '" + configDirectory + "'";
            }

            return $"looked for it in '{configDirectory}' and '{projectDirectory}'";
        }

        private static string ForLocale(string? locale, int localeCount)
        {
            // The locale is named only when the file holds more than one locale and the name is
            // not empty.
            return localeCount > 1 && locale is not null && locale.Length > 0 ? " for the locale '" + locale + "'" : string.Empty;
        }

        private static bool IsOtherLocale(string locale)
        {
            // "other" matches in any case, while "*" must match exactly.
            return locale.Equals("other", StringComparison.OrdinalIgnoreCase) || locale.Equals("*", StringComparison.Ordinal);
        }

        // The lower-case extension of a path, as the parser registries key it
        private static string Extension(string path)
        {
            // The Ordinal comparison of extensions in ReportShadowedFiles depends on this
            // lower-casing.
            return Path.GetExtension(path).ToLowerInvariant();
        }

        // The name of the resource for a file: a '.resx.resx' file loses its last extension
        private static string ResourceName(string fileName)
        {
            if (!fileName.EndsWith(EmbeddedResxExtension, StringComparison.OrdinalIgnoreCase))
            {
                return fileName;
            }

            // For example, "Strings.resx.resx" becomes "Strings.resx".
            return fileName.Substring(0, fileName.Length - ".resx".Length);
        }

        // Resolves a file name from a configuration: relative paths are looked up relative to the
        // folder of the configuration file first, then relative to the project's folder.
        // Returns null if the file does not exist.
        private static string? ResolveFile(string fileName, string configDirectory, string projectDirectory)
        {
            try
            {
                foreach (string name in Names(fileName))
                {
                    // A rooted name is used as it is and is never combined with either folder.
                    if (Path.IsPathRooted(name))
                    {
                        if (!ValidationFileSystem.FileExists(name))
                        {
                            continue;
                        }

                        return Path.GetFullPath(name);
                    }

                    // The folder of the configuration is tried before the folder of the project,
                    // and an empty project folder is skipped.
                    foreach (string directory in new string[] { configDirectory, projectDirectory })
                    {
                        if (string.IsNullOrEmpty(directory))
                        {
                            continue;
                        }

                        string path = Path.GetFullPath(Path.Combine(directory, name));
                        if (ValidationFileSystem.FileExists(path))
                        {
                            return path;
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException)
            {
                // A name that is not a valid path does not refer to an existing file
            }

            return null;
        }

        // The name of the file as typed and, for a '.resx' file that does not already end in
        // '.resx.resx', the same name with a second '.resx' extension
        internal static IEnumerable<string> Names(string fileName)
        {
            // The name as typed is tried first. For example, "Strings.resx" is tried and then
            // "Strings.resx.resx"; "Strings.resx.resx" is tried only as it is.
            yield return fileName;
            if (fileName.EndsWith(".resx", StringComparison.OrdinalIgnoreCase) && !fileName.EndsWith(EmbeddedResxExtension, StringComparison.OrdinalIgnoreCase))
            {
                yield return fileName + ".resx";
            }
        }

        private static string ReadTextOrEmpty(string path)
        {
            try
            {
                return ValidationFileSystem.ReadAllText(path);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return string.Empty;
            }
        }

        private static void AddDistinct(List<Candidate> candidates, IEnumerable<Candidate> additions)
        {
            foreach (Candidate addition in additions)
            {
                // Candidates are matched by path alone, so the first origin and locale for a path
                // are kept.
                if (!candidates.Exists(c => PathComparer.Equals(c.Path, addition.Path)))
                {
                    candidates.Add(addition);
                }
            }
        }

        private static ConfigurationValidationReport AddMessage(ConfigurationValidationReport report, ValidationSeverity severity, string code, string message, string filePath, int line = 0, int column = 0)
        {
            report.Messages.Add(new ValidationMessage(severity, code, message, filePath, line, column));
            return report;
        }

        private static void CountMessages(ConfigurationValidationReport report, ValidatedFile verified, int messagesBefore)
        {
            for (int i = messagesBefore; i < report.Messages.Count; i++)
            {
                if (report.Messages[i].Severity == ValidationSeverity.Error)
                {
                    verified.ErrorCount++;
                }
                else if (report.Messages[i].Severity == ValidationSeverity.Warning)
                {
                    verified.WarningCount++;
                }
                else
                {
                    verified.InfoCount++;
                }
            }
        }

        // The message of an exception, with the messages of its inner exceptions joined to it
        // when they carry information that the outer message does not say by itself
        private static string Describe(Exception ex)
        {
            StringBuilder sb = new StringBuilder(ex.Message.Trim());
            for (Exception? inner = ex.InnerException; inner is not null; inner = inner.InnerException)
            {
                string message = inner.Message.Trim();
                // An inner message already contained in the text is skipped. For example, "Bad
                // file (x)" with an inner "x" stays as it is.
                if (message.Length > 0 && sb.ToString().IndexOf(message, StringComparison.Ordinal) < 0)
                {
                    sb.Append(" (").Append(message).Append(')');
                }
            }

            // Line breaks are flattened so that every message is one line.
            return sb.Replace("\r\n", " ").Replace('\n', ' ').ToString();
        }

        // The position of the error, from the exceptions of the parsers that carry one (text
        // parsers, XML documents, JSON documents), otherwise (0, 0)
        private static (int Line, int Column) ErrorLocation(Exception ex)
        {
            // The outermost exception that carries a position wins.
            for (Exception? current = ex; current is not null; current = current.InnerException)
            {
                if (current is TextParseException text && text.LineNumber > 0)
                {
                    return (text.LineNumber, text.ColumnNumber);
                }

                if (current is XmlException xml && xml.LineNumber > 0)
                {
                    return (xml.LineNumber, xml.LinePosition);
                }
                
                if (current is JsonException json && json.LineNumber is not null)
                {
                    // BytePositionInLine counts UTF-8 bytes, so on lines with non-ASCII text the
                    // column counts bytes, not characters.
                    return ((int)json.LineNumber.Value + 1, (int)json.BytePositionInLine.GetValueOrDefault() + 1); // LineNumber and BytePositionInLine are 0-based
                }
            }

            return (0, 0);
        }
    }
}
