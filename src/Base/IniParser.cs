using System.Collections.Generic;
using System.Globalization;

namespace Tlumach.Base
{
    // STUB
    public class IniParser : BaseParser
    {
        public static void Use()
        {
            FileFormats.RegisterParser(".ini", new IniParser());
        }

        public override Translation? LoadTranslation(string content, CultureInfo? culture, TextFormat? textProcessingMode)
        {
            return null;
        }

        internal IReadOnlyList<string> GetLocales(string content)
        {
            return new List<string>();
        }
    }
}
