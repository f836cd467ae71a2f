namespace Tlumach.Base
{
    /// <summary>
    /// Reads tab-separated files, laid out and quoted as comma-separated ones.
    /// </summary>
    public class TsvParser : CsvParser
    {
        /// <summary>Registers the parser for ".tsv" files.</summary>
        public static new void Use()
        {
            FileFormats.RegisterParser(".tsv", new TsvParser());
        }

        /// <inheritdoc/>
        protected override char Separator => '\t';
    }
}
