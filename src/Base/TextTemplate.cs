using System;
using System.Collections.Generic;
using System.Globalization;

namespace Tlumach.Base
{
    // STUB: to be written (escapes, .NET composite formatting, ICU message syntax)
    internal static class TextTemplate
    {
        public static string Unescape(string text)
        {
            return text;
        }

        public static List<(string Name, string? Kind)> Placeholders(string text, TextFormat textProcessingMode)
        {
            return new List<(string Name, string? Kind)>();
        }

        public static string Format(string text, CultureInfo culture, TextFormat textProcessingMode, Func<string, int, object?> getValue)
        {
            return text;
        }
    }
}
