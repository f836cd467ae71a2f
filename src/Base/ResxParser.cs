using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace Tlumach.Base
{
    /// <summary>
    /// Reads .resx files (also embedded as .resx.resx): the texts of the "data" elements under
    /// "root".
    /// </summary>
    public class ResxParser : BaseParser
    {
        /// <summary>Registers the parser for .resx files.</summary>
        public static void Use()
        {
            FileFormats.RegisterParser(".resx", new ResxParser());
        }

        /// <inheritdoc/>
        public override Translation? LoadTranslation(string content, CultureInfo? culture, TextFormat? textProcessingMode)
        {
            // Bad XML is the framework's XmlException, which carries the line and position
            XDocument document = XDocument.Parse(content, LoadOptions.SetLineInfo);
            Translation translation = new Translation();
            foreach (XElement data in document.Root!.Elements("data"))
            {
                XAttribute? name = data.Attribute("name");
                // Typed data holds serialized objects such as images, not texts
                if (name is null || data.Attribute("type") is not null || data.Attribute("mimetype") is not null)
                {
                    continue;
                }

                IXmlLineInfo at = name;
                translation.TryAdd(name.Value, CreateEntry(name.Value, data.Element("value")?.Value ?? string.Empty, textProcessingMode, (at.LineNumber, at.LinePosition)));
            }

            return translation;
        }
    }
}
