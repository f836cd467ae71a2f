using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Tlumach.Validation;

namespace Validate
{
    /// <summary>
    /// Plays the host's part: validates a configuration, or the items of a project file, and
    /// prints the report.
    /// </summary>
    public static class Program
    {
        /// <summary>Validates the configuration or project file named by the first argument.</summary>
        /// <returns>1 when an error was found or the arguments are wrong, else 0.</returns>
        public static int Main(string[] args)
        {
            if (args.Length != 1 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: Validate <project file or configuration file>");
                return 1;
            }

            string path = Path.GetFullPath(args[0]);
            List<ConfigurationValidationReport> configurations;
            if (TranslationValidator.IsConfigurationFile(path))
            {
                // A configuration on its own gets every check, as if the generator read it
                configurations = new List<ConfigurationValidationReport> { TranslationValidator.ValidateConfiguration(path, true, string.Empty) };
            }
            else
            {
                ProjectValidationReport project = TranslationValidator.ValidateProject(path, ProjectItems(path));
                configurations = project.Configurations;
                foreach (string ignored in project.IgnoredFiles)
                {
                    Console.WriteLine("ignored: " + ignored);
                }
            }

            foreach (ConfigurationValidationReport configuration in configurations)
            {
                Console.WriteLine($"configuration {configuration.ConfigurationPath}{(configuration.IsGeneratorInput ? " (generator input)" : string.Empty)}");
                foreach (ValidatedFile file in configuration.Files)
                {
                    Console.WriteLine($"  {file.Origin} {file.Path} locale '{file.Locale}': {file.EntryCount} entries, {file.ErrorCount} errors, {file.WarningCount} warnings, {file.InfoCount} infos");
                }

                foreach (ValidationMessage message in configuration.Messages)
                {
                    Console.WriteLine($"{message.FilePath}({message.Line},{message.Column}): {message.Severity.ToString().ToLowerInvariant()} {message.Code}: {message.Message}");
                }
            }

            return configurations.Any(c => c.Messages.Any(m => m.Severity == ValidationSeverity.Error)) ? 1 : 0;
        }

        // Every file under the project's folder (bin and obj aside) is an item; the project file
        // says which are generator inputs (AdditionalFiles) and embedded resources, with their
        // metadata, Link among it
        private static List<ProjectFile> ProjectItems(string projectPath)
        {
            string directory = Path.GetDirectoryName(projectPath)!;
            Dictionary<string, (bool Input, bool Embedded, Dictionary<string, string> Metadata)> declared = new Dictionary<string, (bool, bool, Dictionary<string, string>)>();
            foreach (XElement item in XDocument.Load(projectPath).Descendants().Where(e => e.Name.LocalName == "AdditionalFiles" || e.Name.LocalName == "EmbeddedResource"))
            {
                string? include = (string?)item.Attribute("Include") ?? (string?)item.Attribute("Update");
                if (include is null)
                {
                    continue;
                }

                // Metadata may be written as attributes or as child elements
                Dictionary<string, string> metadata = item.Attributes().Where(a => a.Name != "Include" && a.Name != "Update").ToDictionary(a => a.Name.LocalName, a => a.Value);
                foreach (XElement child in item.Elements())
                {
                    metadata[child.Name.LocalName] = child.Value;
                }

                string full = Path.GetFullPath(Path.Combine(directory, include.Replace('\\', Path.DirectorySeparatorChar)));
                declared.TryGetValue(full, out var known);
                declared[full] = (known.Input || item.Name.LocalName == "AdditionalFiles", known.Embedded || item.Name.LocalName == "EmbeddedResource", metadata);
            }

            IEnumerable<string> files = Directory.EnumerateFiles(directory, "*", SearchOption.AllDirectories)
                .Where(f => !Path.GetRelativePath(directory, f).Split(Path.DirectorySeparatorChar).Any(part => part == "bin" || part == "obj"));
            return files.Union(declared.Keys).Select(f =>
            {
                declared.TryGetValue(f, out var item);
                Dictionary<string, string> metadata = item.Metadata ?? new Dictionary<string, string>();
                return new ProjectFile(f, item.Input, item.Embedded, metadata.GetValueOrDefault("Link"), item.Embedded ? metadata : null);
            }).ToList();
        }
    }
}
