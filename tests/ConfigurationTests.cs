/*
 * Tests how configurations are read and checked. Each test writes files into a TestFolder and
 * calls TranslationValidator.ValidateConfiguration with the configuration path, a flag for
 * checking it as generator input, and the folder. It then compares message codes, lines, columns
 * and file paths with what the written content should produce.
 */
using System.Linq;
using Tlumach.Base;
using Xunit;

namespace Tlumach.Validation.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void ReadsTheThreeSyntaxesAlike()
        {
            using TestFolder folder = new TestFolder();
            // The three files carry the same settings. The JSON one spells the mode "arb" in lower
            // case and the others spell it "Arb", and all three must map to TextFormat.Arb.
            string[] paths =
            {
                folder.Write("a.jsoncfg", "{ \"defaultFile\": \"S.json\", \"textProcessingMode\": \"arb\", \"generatedNamespace\": \"App\", \"generatedClass\": \"S\", \"translations\": { \"de\": \"S.de.json\" } }"),
                folder.Write("a.inicfg", "defaultFile = S.json\ntextProcessingMode = Arb\ngeneratedNamespace = App\ngeneratedClass = S\n[translations]\nde = S.de.json\n"),
                folder.Write("a.tomlcfg", "defaultFile = \"S.json\"\ntextProcessingMode = \"Arb\"\ngeneratedNamespace = \"App\"\ngeneratedClass = \"S\"\n[translations]\nde = \"S.de.json\"\n"),
            };

            foreach (string path in paths)
            {
                Assert.True(TranslationValidator.IsConfigurationFile(path));
                // The parser is looked up by the extension including its dot, such as ".tomlcfg".
                TranslationConfiguration configuration = FileFormats.GetConfigParser(System.IO.Path.GetExtension(path))!.ParseConfigurationFile(path)!;
                Assert.Equal(("S.json", TextFormat.Arb, "App", "S"), (configuration.DefaultFile, configuration.TextProcessingMode, configuration.Namespace, configuration.ClassName));
                Assert.Equal("S.de.json", Assert.Single(configuration.Translations, t => t.Key == "de").Value);
            }
        }

        [Fact]
        public void ReportsProblemsOfAConfiguration()
        {
            using TestFolder folder = new TestFolder();
            folder.Write("S.json", "{ \"a\": \"A\" }");
            string broken = folder.Write("broken.inicfg", "defaultFile = S.json\nnot a setting\n");
            ValidationMessage syntax = Assert.Single(TranslationValidator.ValidateConfiguration(broken, true, folder.Path).Messages);
            Assert.Equal(("TLUMACHVAL001", 2, 1), (syntax.Code, syntax.Line, syntax.Column));

            // A configuration without defaultFile gives exactly one TLUMACHVAL001.
            string empty = folder.Write("empty.inicfg", "generatedNamespace = App\n");
            Assert.Equal("TLUMACHVAL001", Assert.Single(TranslationValidator.ValidateConfiguration(empty, true, folder.Path).Messages).Code);

            folder.Write("T.json", "{ \"a\": \"A\" }");
            string config = folder.Write("app.inicfg", "defaultFile = S.json\n[translations]\nxx = T.json\nfr =\nit = S.it.txt\nes = S.es.json\n");
            Assert.Equal(
                new[] { "TLUMACHVAL009:3", "TLUMACHVAL004:4", "TLUMACHVAL011:5", "TLUMACHVAL004:6" },
                TranslationValidator.ValidateConfiguration(config, false, folder.Path).Messages.Select(m => m.Code + ":" + m.Line));
        }

        [Fact]
        public void ChecksGeneratorInputsAsTheGeneratorLoadsThem()
        {
            using TestFolder folder = new TestFolder();
            folder.Write("S.json", "{ \"a\": \"A\" }");
            string settings = folder.Write("settings.inicfg", "defaultFile = S.json\n");
            // Checked as generator input, a configuration with only defaultFile gives two
            // TLUMACHVAL003 messages.
            Assert.Equal(new[] { "TLUMACHVAL003", "TLUMACHVAL003" }, TranslationValidator.ValidateConfiguration(settings, true, folder.Path).Messages.Select(m => m.Code));

            // The generator reads the default file by the name in the configuration only
            folder.Write("R.resx.resx", "<root><data name=\"a\"><value>A</value></data></root>");
            // Only R.resx.resx exists on disk, so the error is reported against the configuration
            // file itself, and it still counts as one error on the first file of the report.
            string resx = folder.Write("resx.inicfg", "defaultFile = R.resx\ngeneratedNamespace = App\ngeneratedClass = R\n");
            ConfigurationValidationReport report = TranslationValidator.ValidateConfiguration(resx, true, folder.Path);
            ValidationMessage notFound = Assert.Single(report.Messages, m => m.Severity == ValidationSeverity.Error);
            Assert.Equal((resx, "TLUMACHVAL002"), (notFound.FilePath, notFound.Code));
            Assert.Equal(1, report.Files[0].ErrorCount);

            string bad = folder.Write("B.json", "{\n  \"a\": \"A\",\n}");
            string json = folder.Write("json.inicfg", "defaultFile = B.json\ngeneratedNamespace = App\ngeneratedClass = B\n");
            ValidationMessage parse = Assert.Single(TranslationValidator.ValidateConfiguration(json, true, folder.Path).Messages);
            Assert.Equal((bad, "TLUMACHVAL002", 3), (parse.FilePath, parse.Code, parse.Line));
        }

        [Fact]
        public void WarnsOfConventionalFilesThatAManagerDoesNotLoad()
        {
            using TestFolder folder = new TestFolder();
            // de is mapped to Other.de.json, so S.de.json, which matches the naming pattern, is
            // not loaded. S.fr.ini is passed over in favour of S.fr.json, which has the default
            // file's extension. Both are reported as TLUMACHVAL010.
            string config = folder.Write("app.inicfg", "defaultFile = S.json\n[translations]\nde = Other.de.json\n");
            folder.Write("S.json", "{ \"a\": \"A\" }");
            folder.Write("Other.de.json", "{ \"a\": \"A\" }");
            folder.Write("Other.json", "{ \"a\": \"A\" }");
            string shadowedByConfiguration = folder.Write("S.de.json", "{ \"a\": \"A\" }");
            folder.Write("S.fr.json", "{ \"a\": \"A\" }");
            string shadowedByExtension = folder.Write("S.fr.ini", "a = A\n");

            ConfigurationValidationReport report = TranslationValidator.ValidateConfiguration(config, false, folder.Path);

            Assert.Equal(new[] { shadowedByConfiguration, shadowedByExtension }, report.Messages.Select(m => m.Code == "TLUMACHVAL010" ? m.FilePath : m.Code));
            Assert.Contains("'S.fr.json' has the extension of the default file", report.Messages[1].Message);
            // Three of the files on disk are attributed to the naming convention.
            Assert.Equal(3, report.Files.Count(f => f.Origin == TranslationFileOrigin.NamingConvention));

            // The catch-all entry takes every locale that has no entry of its own
            folder.Write("app.inicfg", "defaultFile = S.json\n[translations]\n* = Other.json\n");
            // The rewrite replaces app.inicfg at the same path, so config now reads the catch-all
            // entry, and three messages name 'Other.json'.
            Assert.Equal(3, TranslationValidator.ValidateConfiguration(config, false, folder.Path).Messages.Count(m => m.Message.Contains("names 'Other.json'")));
        }
    }
}
