/*
 * Covers configuration detection, the order and origin of files found for one configuration,
 * project-wide runs over project items, message positions, and advice for embedding RESX files.
 * Files are written into a TestFolder, and project items are passed in as ProjectFile values.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Tlumach.Validation.Tests
{
    public class ValidatorTests
    {
        [Fact]
        public void RecognizesConfigurationFiles()
        {
            Assert.True(TranslationValidator.IsConfigurationFile("/p/app.jsoncfg"));
            Assert.True(TranslationValidator.IsConfigurationFile("/p/app.inicfg"));
            Assert.True(TranslationValidator.IsConfigurationFile("/p/app.tomlcfg"));
            Assert.False(TranslationValidator.IsConfigurationFile("/p/Strings.json"));
            // An empty path is not a configuration.
            Assert.False(TranslationValidator.IsConfigurationFile(string.Empty));
        }

        [Fact]
        public void ValidatesEachFileOfAConfiguration()
        {
            using TestFolder folder = new TestFolder();
            string config = folder.Write("app.inicfg", "defaultFile = Strings.json\n[translations]\nde = Strings.de.json\n");
            folder.Write("Strings.json", "{ \"a\": \"A\", \"b\": \"B\" }");
            folder.Write("Strings.de.json", "{ \"a\": \"A\" }");
            folder.Write("Strings.fr.json", "{ \"a\": \"A\", \"b\": \"B\" }");
            string shared = folder.Write("shared/Italian.json", "{ \"a\": \"A\", \"b\": \"B\", \"c\": \"C\" }");
            // The file sits at shared/Italian.json. The locale "it" is taken from the fourth
            // argument, since the real file name holds none.
            ProjectFile link = new ProjectFile(shared, false, false, "Strings.it.json", null);

            ConfigurationValidationReport report = TranslationValidator.ValidateConfiguration(config, false, folder.Path, new[] { link });

            Assert.Equal(Path.Combine(folder.Path, "Strings.json"), report.DefaultFilePath);
            // Files come in the order default, configured, by naming convention, linked. German
            // lacks "b", French matches, and Italian adds "c", which gives the two messages below.
            Assert.Equal(
                new[] { "DefaultFile::2:0", "Configuration:de:1:1", "NamingConvention:fr:2:0", "LinkedItem:it:3:1" },
                report.Files.Select(f => $"{f.Origin}:{f.Locale}:{f.EntryCount}:{f.InfoCount + f.WarningCount + f.ErrorCount}"));
            Assert.Equal(new[] { "TLUMACHVAL012", "TLUMACHVAL007" }, report.Messages.Select(m => m.Code));
        }

        [Fact]
        public void ValidatesTheConfigurationsOfAProjectInPathOrder()
        {
            using TestFolder folder = new TestFolder();
            folder.Write("Strings.json", "{ \"a\": \"A\" }");
            string good = folder.Write("c.tomlcfg", "defaultFile = \"Strings.json\"\n");
            string unusable = folder.Write("a.jsoncfg", "{ \"defaultFile\": ");
            // The file is never written. It is still validated and gives TLUMACHVAL001, while
            // a.jsoncfg, which cannot be parsed, goes to IgnoredFiles and Strings.json, which is
            // not a configuration, appears in neither list.
            string missing = Path.Combine(folder.Path, "b.inicfg");
            List<ProjectFile> items = new List<ProjectFile>
            {
                new ProjectFile(good, false, false, null, null),
                new ProjectFile(Path.Combine(folder.Path, "Strings.json"), false, false, null, null),
                new ProjectFile(missing, true, false, null, null),
                new ProjectFile(unusable, false, false, null, null),
            };

            ProjectValidationReport report = TranslationValidator.ValidateProject(Path.Combine(folder.Path, "app.csproj"), items);

            // Configurations come in path order, so b.inicfg is listed before c.tomlcfg.
            Assert.Equal(new[] { missing, good }, report.Configurations.Select(c => c.ConfigurationPath));
            Assert.Equal("TLUMACHVAL001", Assert.Single(report.Configurations[0].Messages).Code);
            Assert.Empty(report.Configurations[1].Messages);
            Assert.Equal(new[] { unusable }, report.IgnoredFiles);
        }

        [Fact]
        public void PlacesMessagesAtWhatTheyAreAbout()
        {
            using TestFolder folder = new TestFolder();
            string config = folder.Write("app.inicfg", "; texts\ndefaultFile = Missing.json\n");
            ValidationMessage missing = Assert.Single(TranslationValidator.ValidateConfiguration(config, false, folder.Path).Messages);
            Assert.Equal(("TLUMACHVAL002", 2, 15), (missing.Code, missing.Line, missing.Column));

            folder.Write("app.inicfg", "defaultFile = Strings.json\n");
            folder.Write("Strings.json", "{ \"a\": \"A\" }");
            folder.Write("Strings.de.json", "{\n  \"a\": \"A\",\n  \"extra\": \"E\"\n}");
            ValidationMessage extra = Assert.Single(TranslationValidator.ValidateConfiguration(config, false, folder.Path).Messages);
            // Column 4 is the letter e of "extra".
            Assert.Equal(("TLUMACHVAL007", 3, 4), (extra.Code, extra.Line, extra.Column));
        }

        [Fact]
        public void AdvisesHowToEmbedResxFiles()
        {
            using TestFolder folder = new TestFolder();
            string config = folder.Write("app.inicfg", "defaultFile = Strings.resx\n");
            string resx = "<root><data name=\"a\"><value>A</value></data></root>";
            string main = folder.Write("Strings.resx", resx);
            string satellite = folder.Write("Strings.de.resx", resx);

            // Passes the file as an item with true as the third argument and the given metadata,
            // then joins the texts of every TLUMACHVAL013 message.
            string Advice(string path, params (string, string)[] metadata)
            {
                ProjectFile item = new ProjectFile(path, false, true, null, metadata.ToDictionary(m => m.Item1, m => m.Item2));
                return string.Join("|", TranslationValidator.ValidateConfiguration(config, false, folder.Path, new[] { item })
                    .Messages.Where(m => m.Code == "TLUMACHVAL013").Select(m => m.Message));
            }

            Assert.Contains("satellite assembly of that culture", Advice(satellite));
            Assert.Contains("set the Type metadata of its EmbeddedResource item to Non-Resx, and name the file", Advice(main));
            Assert.Contains("removes the extension", Advice(main, ("Type", "Non-Resx")));
            // With both Type and LogicalName set, no advice is given.
            Assert.Equal(string.Empty, Advice(main, ("Type", "Non-Resx"), ("LogicalName", "App.Strings.resx")));
        }
    }
}
