using System;
using System.Collections.Generic;

namespace Tlumach.Base
{
    /// <summary>
    /// The settings of a translation configuration file.
    /// </summary>
    public class TranslationConfiguration
    {
        /// <summary>The name of the default translation file, as written in the configuration.</summary>
        public string? DefaultFile { get; set; }

        /// <summary>The locale of the texts of the default file.</summary>
        public string? DefaultFileLocale { get; set; }

        /// <summary>The namespace of the generated class.</summary>
        public string? Namespace { get; set; }

        /// <summary>The name of the generated class.</summary>
        public string? ClassName { get; set; }

        /// <summary>How texts are processed; null when the configuration does not say.</summary>
        public TextFormat? TextProcessingMode { get; set; }

        /// <summary>The file of each locale (or of "other" / "*"), by locale; locales are compared without regard to case.</summary>
        public Dictionary<string, string> Translations { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }
}
