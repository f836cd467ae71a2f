/*
 * Runs the same checks over JSON, ARB, INI, TOML and RESX default files. A shared table gives, for
 * each extension, a valid file with two entries, a broken file, and the line and column where the
 * break must be reported.
 */
using System.Linq;
using Xunit;

namespace Tlumach.Validation.Tests
{
    public class FormatTests
    {
        private static readonly (string Extension, string Valid, string Broken, int Line, int Column)[] Formats =
        {
            (".json", "{ \"a\": \"A\", \"menu\": { \"b\": \"B\" } }", "{\n  \"a\": \"A\",,\n}", 2, 12),
            (".arb", "{ \"@@locale\": \"en\", \"a\": \"A {n}\", \"@a\": { \"placeholders\": { \"n\": { \"type\": \"int\" } } }, \"b\": \"B\" }", "{\n  \"a\" \"A\"\n}", 2, 7),
            (".ini", "; texts\na = A\n[menu]\nb = B\n", "a = A\nno value\n", 2, 1),
            (".toml", "a = \"A\"\n[menu]\nb = \"B\"\n", "a = \"A\"\nb = \n", 2, 5),
            (".resx", "<root><data name=\"a\"><value>A</value></data><data name=\"b\"><value>B</value></data></root>", "<root>\n  <data name=\"a\"></dat>\n</root>", 2, 20),
        };

        [Fact]
        public void ReadsAValidFileOfEachFormat()
        {
            using TestFolder folder = new TestFolder();
            foreach ((string extension, string valid, _, _, _) in Formats)
            {
                // The configuration is rewritten at the same path on every pass, so each pass
                // checks only its own default file.
                string config = folder.Write("app.inicfg", $"defaultFile = S{extension}\n");
                folder.Write("S" + extension, valid);
                ConfigurationValidationReport report = TranslationValidator.ValidateConfiguration(config, false, folder.Path);
                Assert.Empty(report.Messages);
                Assert.Equal(2, Assert.Single(report.Files).EntryCount);
            }
        }

        [Fact]
        public void ReportsABrokenOrEmptyFileOfEachFormatAtItsFault()
        {
            using TestFolder folder = new TestFolder();
            foreach ((string extension, _, string broken, int line, int column) in Formats)
            {
                string config = folder.Write("app.inicfg", $"defaultFile = S{extension}\n");
                folder.Write("S" + extension, broken);
                ValidationMessage message = Assert.Single(TranslationValidator.ValidateConfiguration(config, false, folder.Path).Messages);
                Assert.Equal((extension, "TLUMACHVAL005", line, column), (extension, message.Code, message.Line, message.Column));

                // Content that is only whitespace is not a parse fault in any format; it gives
                // TLUMACHVAL008 instead.
                folder.Write("S" + extension, " \n ");
                Assert.Equal("TLUMACHVAL008", Assert.Single(TranslationValidator.ValidateConfiguration(config, false, folder.Path).Messages).Code);
            }
        }

        [Fact]
        public void ComparesTheKeysOfLocaleFilesWithTheDefaultFile()
        {
            using TestFolder folder = new TestFolder();
            string config = folder.Write("app.inicfg", "defaultFile = S.json\n");
            // Keys match case-insensitively. The German "A" satisfies "a" and is not flagged as
            // extra, so only 'B' and 'c' are missing. The French "b" likewise matches "B".
            folder.Write("S.json", "{ \"a\": \"A\", \"B\": \"B\", \"c\": \"C\" }");
            string german = folder.Write("S.de.json", "{ \"A\": \"A\" }");
            string french = folder.Write("S.fr.json", "{ \"a\": \"A\", \"b\": \"B\", \"c\": \"C\",\n \"y\": \"Y\", \"x\": \"X\" }");

            ValidationMessage[] messages = TranslationValidator.ValidateConfiguration(config, false, folder.Path).Messages.ToArray();

            Assert.Equal((german, "TLUMACHVAL012"), (messages[0].FilePath, messages[0].Code));
            Assert.Contains("2 keys of the default translation file are missing", messages[0].Message);
            Assert.EndsWith("'B', 'c'.", messages[0].Message);
            // (2, 3) is the letter y on the second line. The extra keys are listed in file order,
            // 'y' before 'x', not sorted.
            Assert.Equal((french, "TLUMACHVAL007", 2, 3), (messages[1].FilePath, messages[1].Code, messages[1].Line, messages[1].Column));
            Assert.EndsWith("'y', 'x'.", messages[1].Message);
            Assert.Equal(2, messages.Length);
        }

        /// <summary>
        /// ARB locale files are found as "app_de.arb". "app.de.arb" is not picked up, so the last
        /// file in the report is the underscore one.
        /// </summary>
        [Fact]
        public void FindsArbLocaleFilesByTheirUnderscore()
        {
            using TestFolder folder = new TestFolder();
            string config = folder.Write("app.inicfg", "defaultFile = app.arb\n");
            folder.Write("app.arb", "{ \"a\": \"A\" }");
            folder.Write("app_de.arb", "{ \"a\": \"A\" }");
            folder.Write("app.de.arb", "{ \"a\": \"A\" }");

            ValidatedFile german = TranslationValidator.ValidateConfiguration(config, false, folder.Path).Files.Last();

            Assert.Equal(("app_de.arb", TranslationFileOrigin.NamingConvention, "de"), (System.IO.Path.GetFileName(german.Path), german.Origin, german.Locale));
        }
    }
}
