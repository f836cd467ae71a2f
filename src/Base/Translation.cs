using System;
using System.Collections.Generic;

namespace Tlumach.Base
{
    /// <summary>
    /// The entries of one translation file for one locale, by key; keys are compared without
    /// regard to case and enumerated in the order of the file.
    /// </summary>
    public class Translation : Dictionary<string, TranslationEntry>
    {
        /// <summary>Creates an empty translation.</summary>
        public Translation()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }
}
