using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Tlumach.Base
{
    /// <summary>
    /// Reads XLIFF 1.2 and 2.0 files: the texts of the source language and of the target
    /// language by the id of each unit.
    /// </summary>
    public class XliffParser : BaseParser
    {
        /// <summary>Registers the parser for ".xlf" and ".xliff" files.</summary>
        public static void Use()
        {
            XliffParser parser = new XliffParser();
            FileFormats.RegisterParser(".xlf", parser);
            FileFormats.RegisterParser(".xliff", parser);
        }

        /// <summary>
        /// Reads the source texts for no culture, else those of the language that matches the
        /// culture; a unit without a text for it gives no entry.
        /// </summary>
        /// <exception cref="XmlException">The file is not well-formed XML.</exception>
        public override Translation? LoadTranslation(string content, CultureInfo? culture, TextFormat? textProcessingMode)
        {
            XDocument document = XDocument.Parse(content, LoadOptions.SetLineInfo);
            int side = SelectLocale(Languages(document), culture);
            if (side < 0)
            {
                return null;
            }

            string name = side == 0 ? "source" : "target";
            Translation translation = new Translation();
            foreach (XElement unit in document.Descendants().Where(e => e.Name.LocalName is "trans-unit" or "unit"))
            {
                // 2.0 splits a unit's text into segments; 1.2 keeps it in the unit itself
                string text = string.Concat(unit.Elements()
                    .SelectMany(e => e.Name.LocalName is "segment" or "ignorable" ? e.Elements() : new[] { e })
                    .Where(e => e.Name.LocalName == name)
                    .Select(e => e.Value));
                XAttribute? id = unit.Attribute("id");
                if (id is not null && text.Length > 0)
                {
                    IXmlLineInfo at = id;
                    translation[id.Value] = CreateEntry(id.Value, text, textProcessingMode, (at.LineNumber, at.LinePosition));
                }
            }

            return translation;
        }

        /// <summary>The source and then the target language of the file.</summary>
        internal IReadOnlyList<string> GetLocales(string content)
        {
            return Languages(XDocument.Parse(content)).Where(l => l.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        // The source and the target language, empty where the file names none
        private static List<string> Languages(XDocument document)
        {
            XElement? holder = document.Descendants().FirstOrDefault(e => e.Attribute("srcLang") is not null || e.Attribute("source-language") is not null);
            return new List<string>
            {
                (string?)(holder?.Attribute("srcLang") ?? holder?.Attribute("source-language")) ?? string.Empty,
                (string?)(holder?.Attribute("trgLang") ?? holder?.Attribute("target-language")) ?? string.Empty,
            };
        }
    }
}
