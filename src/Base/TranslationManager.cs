using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Tlumach.Base
{
    /// <summary>
    /// Finds the translations of a configuration at run time, in the resources of an assembly or
    /// in a folder on disk.
    /// </summary>
    public class TranslationManager : IDisposable
    {
        /// <summary>Creates a manager for a configuration.</summary>
        public TranslationManager(TranslationConfiguration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>The configuration whose translations are managed.</summary>
        public TranslationConfiguration Configuration { get; }

        /// <summary>Whether translation files are read from <see cref="TranslationsDirectory"/> instead of the resources of an assembly.</summary>
        public bool LoadFromDisk { get; set; }

        /// <summary>The folder that translation files are read from when <see cref="LoadFromDisk"/> is set.</summary>
        public string? TranslationsDirectory { get; set; }

        /// <summary>
        /// The names of the files that may hold translations of a default file: those whose name
        /// starts with the name of the default file without its extension and whose extension a
        /// registered parser reads.
        /// </summary>
        /// <param name="assembly">The assembly whose resources are listed when not loading from disk, or null.</param>
        /// <param name="defaultFileName">The file name of the default translation file.</param>
        /// <returns>The file names, without folders.</returns>
        public IList<string> ListTranslationFiles(Assembly? assembly, string defaultFileName)
        {
            string stem = Path.GetFileNameWithoutExtension(defaultFileName);
            IEnumerable<string> names = Array.Empty<string>();
            if (LoadFromDisk)
            {
                if (!string.IsNullOrEmpty(TranslationsDirectory) && Directory.Exists(TranslationsDirectory))
                {
                    names = Directory.EnumerateFiles(TranslationsDirectory);
                }
            }
            else if (assembly is not null)
            {
                names = assembly.GetManifestResourceNames();
            }

            List<string> files = new List<string>();
            foreach (string name in names)
            {
                // A resource name starts with the assembly and folder, separated by dots, so the
                // file name is the part from the last place where the stem begins a segment.
                string fileName = LoadFromDisk ? Path.GetFileName(name) : name.Substring(Math.Max(0, name.LastIndexOf("." + stem, StringComparison.OrdinalIgnoreCase) + 1));
                if (fileName.StartsWith(stem, StringComparison.OrdinalIgnoreCase) && FileFormats.GetParser(Path.GetExtension(fileName), true) is not null)
                {
                    files.Add(fileName);
                }
            }

            return files;
        }

        /// <summary>Releases the manager; it holds no files open between calls.</summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
