using System.Collections.Generic;

namespace Tlumach.Validation
{
    /// <summary>
    /// One item of a project, as the host (an IDE or a build) hands it over.
    /// </summary>
    public sealed class ProjectFile
    {
        /// <summary>Creates an item.</summary>
        public ProjectFile(string fullPath, bool isGeneratorInput, bool isEmbeddedResource, string? link, IReadOnlyDictionary<string, string>? metadata)
        {
            FullPath = fullPath;
            IsGeneratorInput = isGeneratorInput;
            IsEmbeddedResource = isEmbeddedResource;
            Link = link;
            Metadata = metadata;
        }

        /// <summary>The path of the file on disk.</summary>
        public string FullPath { get; }

        /// <summary>Whether the file is an input of the code generator.</summary>
        public bool IsGeneratorInput { get; }

        /// <summary>Whether the file is embedded in the assembly as a resource.</summary>
        public bool IsEmbeddedResource { get; }

        /// <summary>The path under which the project shows the file, relative to the project's folder, or null.</summary>
        public string? Link { get; }

        /// <summary>The metadata of the item (such as Type, LogicalName and WithCulture), or null.</summary>
        public IReadOnlyDictionary<string, string>? Metadata { get; }
    }

    /// <summary>
    /// The result of the validation of a project.
    /// </summary>
    public sealed class ProjectValidationReport
    {
        /// <summary>Creates an empty report.</summary>
        public ProjectValidationReport(string projectPath)
        {
            ProjectPath = projectPath;
        }

        /// <summary>The path of the project file.</summary>
        public string ProjectPath { get; }

        /// <summary>The reports of the configurations validated, in the order of their paths.</summary>
        public List<ConfigurationValidationReport> Configurations { get; } = new List<ConfigurationValidationReport>();

        /// <summary>The configuration files that were not validated because they cannot be used.</summary>
        public List<string> IgnoredFiles { get; } = new List<string>();
    }

    /// <summary>
    /// The result of the validation of one configuration and its translation files.
    /// </summary>
    public sealed class ConfigurationValidationReport
    {
        /// <summary>Creates an empty report.</summary>
        public ConfigurationValidationReport(string configurationPath, bool isGeneratorInput)
        {
            ConfigurationPath = configurationPath;
            IsGeneratorInput = isGeneratorInput;
        }

        /// <summary>The full path of the configuration file.</summary>
        public string ConfigurationPath { get; }

        /// <summary>Whether the configuration is an input of the code generator.</summary>
        public bool IsGeneratorInput { get; }

        /// <summary>The full path of the default translation file, or null when it was not found.</summary>
        public string? DefaultFilePath { get; set; }

        /// <summary>The problems found, in the order they were found.</summary>
        public List<ValidationMessage> Messages { get; } = new List<ValidationMessage>();

        /// <summary>The translation files checked, the default file first.</summary>
        public List<ValidatedFile> Files { get; } = new List<ValidatedFile>();
    }

    /// <summary>
    /// How serious a problem is.
    /// </summary>
    public enum ValidationSeverity
    {
        /// <summary>The generator or the translation manager fails or loses texts.</summary>
        Error,

        /// <summary>Something probably does not work as meant.</summary>
        Warning,

        /// <summary>Worth knowing, but works.</summary>
        Info,
    }

    /// <summary>
    /// One problem found in a file.
    /// </summary>
    public sealed class ValidationMessage
    {
        /// <summary>Creates a message.</summary>
        public ValidationMessage(ValidationSeverity severity, string code, string message, string filePath, int line, int column)
        {
            Severity = severity;
            Code = code;
            Message = message;
            FilePath = filePath;
            Line = line;
            Column = column;
        }

        /// <summary>How serious the problem is.</summary>
        public ValidationSeverity Severity { get; }

        /// <summary>The code of the problem, such as TLUMACHVAL001.</summary>
        public string Code { get; }

        /// <summary>What is wrong and how to mend it.</summary>
        public string Message { get; }

        /// <summary>The file the problem is in.</summary>
        public string FilePath { get; }

        /// <summary>The 1-based line of the problem, or 0 when unknown.</summary>
        public int Line { get; }

        /// <summary>The 1-based column of the problem, or 0 when unknown.</summary>
        public int Column { get; }
    }

    /// <summary>
    /// Why a translation file belongs to a configuration.
    /// </summary>
    public enum TranslationFileOrigin
    {
        /// <summary>It is the default file of the configuration.</summary>
        DefaultFile,

        /// <summary>The translations section of the configuration names it.</summary>
        Configuration,

        /// <summary>Its name is the name of the default file with a locale.</summary>
        NamingConvention,

        /// <summary>A linked item of the project shows it beside the default file.</summary>
        LinkedItem,
    }

    /// <summary>
    /// A translation file that was checked, with the counts of its messages.
    /// </summary>
    public sealed class ValidatedFile
    {
        /// <summary>Creates the record of a file.</summary>
        public ValidatedFile(string path, TranslationFileOrigin origin, string locale)
        {
            Path = path;
            Origin = origin;
            Locale = locale;
        }

        /// <summary>The full path of the file.</summary>
        public string Path { get; }

        /// <summary>Why the file belongs to the configuration.</summary>
        public TranslationFileOrigin Origin { get; }

        /// <summary>The locale of the file, or an empty string when it has none of its own.</summary>
        public string Locale { get; }

        /// <summary>The locales the file was parsed for, an empty string for none.</summary>
        public List<string> CheckedLocales { get; } = new List<string>();

        /// <summary>The number of entries, the largest over the locales checked.</summary>
        public int EntryCount { get; set; }

        /// <summary>The number of errors about the file.</summary>
        public int ErrorCount { get; set; }

        /// <summary>The number of warnings about the file.</summary>
        public int WarningCount { get; set; }

        /// <summary>The number of informational messages about the file.</summary>
        public int InfoCount { get; set; }
    }
}
