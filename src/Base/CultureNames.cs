using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Tlumach.Base
{
    /// <summary>
    /// Turns locale names as written in configurations and file names into cultures.
    /// </summary>
    public static class CultureNames
    {
        /// <summary>
        /// Finds the culture that .NET knows under a name such as "de", "de-AT" or "de_AT"; case is
        /// ignored.
        /// </summary>
        /// <returns><c>true</c> if the name is a known culture; <c>false</c> for unknown or empty names.</returns>
        public static bool TryGetCulture(string? name, [NotNullWhen(true)] out CultureInfo? culture)
        {
            culture = null;
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            try
            {
                // ARB file names write the region after an underscore
                culture = CultureInfo.GetCultureInfo(name.Trim().Replace('_', '-'), predefinedOnly: true);
                return true;
            }
            catch (CultureNotFoundException)
            {
                return false;
            }
        }
    }
}
