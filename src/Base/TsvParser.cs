namespace Tlumach.Base
{
    // STUB
    public class TsvParser : CsvParser
    {
        public static new void Use()
        {
            FileFormats.RegisterParser(".tsv", new TsvParser());
        }
    }
}
