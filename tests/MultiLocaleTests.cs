/*
 * Uses CSV, TSV, XLIFF 1.2, XLIFF 2.0 and xcstrings files as the German translation of a JSON
 * default file with "hello" and "bye". A file holding several locales must have each locale
 * checked once, in file order, and broken files must be reported at the faulty character.
 */
using System.Linq;
using Xunit;

namespace Tlumach.Validation.Tests
{
    public class MultiLocaleTests
    {
        /// <summary>
        /// The "bye" unit has no target, so German lacks it while English has it.
        /// </summary>
        private const string Xliff12 = "<xliff version='1.2'><file source-language='en' target-language='de'><body>"
            + "<trans-unit id='hello'><source>Hello</source><target>Hallo</target></trans-unit>"
            + "<trans-unit id='bye'><source>Bye</source></trans-unit></body></file></xliff>";

        private const string Xliff20 = "<xliff version='2.0' srcLang='en' trgLang='de'><file id='f'>"
            + "<unit id='hello'><segment><source>Hello</source><target>Hallo</target></segment></unit>"
            + "<unit id='bye'><segment><source>Bye</source></segment></unit></file></xliff>";

        // "bye" has no text in English, so the key is its text there
        private const string Catalog = "{ \"sourceLanguage\": \"en\", \"strings\": { "
            + "\"hello\": { \"localizations\": { \"en\": { \"stringUnit\": { \"value\": \"Hello\" } }, \"de\": { \"stringUnit\": { \"value\": \"Hallo\" } } } }, "
            + "\"bye\": { } } }";

        // Each file lacks "bye" in German only, against a default file that has it
        [Theory]
        [InlineData("Texts.csv", "key,en,\"de\"\r\nhello,Hello,\"Hal\"\"lo\"\r\nbye,Bye,\r\n", "en,de")]
        [InlineData("Texts.tsv", "key\tde\tfr\nhello\tHallo\tBonjour\nbye\t\tAu revoir\n", "de,fr")]
        [InlineData("Texts.xlf", Xliff12, "en,de")]
        [InlineData("Texts.xliff", Xliff20, "en,de")]
        [InlineData("Texts.xcstrings", Catalog, "en,de")]
        public void EachLocaleIsCheckedOnce(string name, string content, string locales)
        {
            using TestFolder folder = new TestFolder();
            ConfigurationValidationReport report = Validate(folder, name, content);

            // Both keys count as entries even though one locale lacks "bye".
            ValidatedFile file = report.Files.Single(f => f.Path.EndsWith(name));
            Assert.Equal(locales.Split(','), file.CheckedLocales);
            Assert.Equal(2, file.EntryCount);
            ValidationMessage message = Assert.Single(report.Messages);
            Assert.Equal("TLUMACHVAL012", message.Code);
            Assert.Contains("for the locale 'de'", message.Message);
        }

        [Theory]
        [InlineData("Texts.csv", "key,de\nhello,Hallo\nbye,\"Tsch", 3, 5)]
        [InlineData("Texts.xlf", "<xliff>\n<file></xliff>", 2, 9)]
        [InlineData("Texts.xcstrings", "{\n  \"strings\": }", 2, 14)]
        public void BrokenFileIsReportedAtTheFault(string name, string content, int line, int column)
        {
            using TestFolder folder = new TestFolder();
            ValidationMessage message = Assert.Single(Validate(folder, name, content).Messages);
            Assert.Equal(("TLUMACHVAL005", line, column), (message.Code, message.Line, message.Column));
        }

        // A JSON default file with "hello" and "bye", and the file as the German translation
        private static ConfigurationValidationReport Validate(TestFolder folder, string name, string content)
        {
            folder.Write("Strings.json", "{ \"hello\": \"Hello\", \"bye\": \"Bye\" }");
            folder.Write(name, content);
            // The file under test is mapped to de, so its other locales are found only inside it.
            string config = folder.Write("Strings.inicfg", "defaultFile = Strings.json\n[translations]\nde = " + name + "\n");
            return TranslationValidator.ValidateConfiguration(config, false, folder.Path);
        }
    }
}
