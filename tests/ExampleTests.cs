/*
 * Runs the command-line program once on a project file and once on the configuration it lists.
 * Console output is captured each time, and the program must return 0 and print the same report
 * both times.
 */
using System;
using System.IO;
using Xunit;

namespace Tlumach.Validation.Tests
{
    public class ExampleTests
    {
        [Fact]
        public void PrintsTheReportOfAProjectAndOfAConfiguration()
        {
            using TestFolder folder = new TestFolder();
            // The project reaches the configuration through an AdditionalFiles item with a
            // backslash path. The broken obj/Strings.inicfg gets no line in either report.
            string project = folder.Write("app.csproj", "<Project><ItemGroup><AdditionalFiles Include=\"i18n\\app.inicfg\" /></ItemGroup></Project>");
            string config = folder.Write("i18n/app.inicfg", "defaultFile = Strings.json\ngeneratedNamespace = App\ngeneratedClass = Strings\n");
            folder.Write("i18n/Strings.json", "{ \"a\": \"A\" }");
            folder.Write("i18n/Strings.de.json", "{ \"a\": \"A\", \"b\": \"B\" }");
            folder.Write("obj/Strings.inicfg", "broken");

            foreach (string path in new[] { project, config })
            {
                StringWriter output = new StringWriter();
                TextWriter console = Console.Out;
                // Console.Out is process-wide, so it is put back in finally. Otherwise a failed
                // assertion would leave later output going to this StringWriter.
                Console.SetOut(output);
                try
                {
                    Assert.Equal(0, Validate.Program.Main(new[] { path }));
                }
                finally
                {
                    Console.SetOut(console);
                }

                // "\r\n" is normalised so the expected text matches on every platform. Column 14
                // is the letter b of the extra key, and the info message alone still lets Main
                // return 0.
                Assert.Equal(
                    $"configuration {config} (generator input)\n"
                    + $"  DefaultFile {Path.Combine(folder.Path, "i18n", "Strings.json")} locale '': 1 entries, 0 errors, 0 warnings, 0 infos\n"
                    + $"  NamingConvention {Path.Combine(folder.Path, "i18n", "Strings.de.json")} locale 'de': 2 entries, 0 errors, 0 warnings, 1 infos\n"
                    + $"{Path.Combine(folder.Path, "i18n", "Strings.de.json")}(1,14): info TLUMACHVAL007: The key 'b' is not in the default translation file, so the generated class has no member for it; it can be reached only by its name through the translation manager.\n",
                    output.ToString().Replace("\r\n", "\n"));
            }
        }
    }
}
