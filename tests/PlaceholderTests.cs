/*
 * Checks placeholder validation under each textProcessingMode by writing a default file with a
 * chosen mode. Only the TLUMACHVAL006 messages are kept, keyed by the quoted key name, and tests
 * assert their severity, position and wording.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Tlumach.Validation.Tests
{
    public class PlaceholderTests
    {
        // Validates a default file in a text processing mode; gives its VAL006 messages by key
        private static Dictionary<string, ValidationMessage> Check(TestFolder folder, string mode, string file, string content)
        {
            folder.Write(file, content);
            string config = folder.Write(mode + ".inicfg", $"defaultFile = {file}\ntextProcessingMode = {mode}\n");
            // The key is the text between the first pair of single quotes in the message.
            // ToDictionary throws on a repeated key, so each key may carry at most one
            // TLUMACHVAL006.
            return TranslationValidator.ValidateConfiguration(config, false, folder.Path).Messages
                .Where(m => m.Code == "TLUMACHVAL006")
                .ToDictionary(m => m.Message.Split('\'')[1]);
        }

        [Fact]
        public void ChecksDotNetPlaceholders()
        {
            using TestFolder folder = new TestFolder();
            // "ok" mixes a positional placeholder, alignment with a format, and doubled braces,
            // and must pass. "open" is unclosed, "d" applies D to a double, and "icu" uses ICU
            // plural syntax.
            string arb = "{\n \"ok\": \"{0} of {name,-5:N2} {{x}}\",\n \"open\": \"Hello {0\",\n \"d\": \"{0:D}\", \"@d\": { \"placeholders\": { \"0\": { \"type\": \"double\" } } },\n"
                + " \"icu\": \"{n, plural, one{# item} other{# items}}\"\n}";
            Dictionary<string, ValidationMessage> messages = Check(folder, "DotNet", "app.arb", arb);

            Assert.Equal(new[] { "d", "icu", "open" }, messages.Keys.Order());
            // (3, 3) is the letter o of the key "open" on the third line.
            Assert.Equal((ValidationSeverity.Error, 3, 3), (messages["open"].Severity, messages["open"].Line, messages["open"].Column));
            Assert.Equal(ValidationSeverity.Warning, messages["d"].Severity);
            Assert.Equal(ValidationSeverity.Error, messages["icu"].Severity);
            Assert.Contains("ICU", messages["icu"].Message);
            // Without escapes, a failure with the assumed value type is still only possible
            Assert.Equal(ValidationSeverity.Warning, Check(folder, "DotNetNoEscaping", "app.arb", arb)["d"].Severity);
        }

        [Fact]
        public void ChecksIcuMessagesInTheArbMode()
        {
            using TestFolder folder = new TestFolder();
            // Valid plural, select and date arguments pass. A plural without "other" and an
            // unclosed plural are both errors.
            Dictionary<string, ValidationMessage> messages = Check(folder, "Arb", "app.arb",
                "{ \"p\": \"{n, plural, =0{none} one{# item} other{# items}}\", \"@p\": { \"placeholders\": { \"n\": { \"type\": \"int\" } } },"
                + " \"s\": \"{g, select, male{he} other{they}} on {d, date, long}\", \"@s\": { \"placeholders\": { \"g\": { \"type\": \"String\" }, \"d\": { \"type\": \"DateTime\" } } },"
                + " \"noOther\": \"{n, plural, one{x}}\", \"open\": \"{n, plural, one{x} other{y}\" }");

            Assert.Equal(new[] { "noOther", "open" }, messages.Keys.Order());
            Assert.All(messages.Values, m => Assert.Equal(ValidationSeverity.Error, m.Severity));
            Assert.Contains("'other'", messages["noOther"].Message);
        }

        [Fact]
        public void ReadsEscapesByMode()
        {
            using TestFolder folder = new TestFolder();
            // The file holds "\{", which DotNet mode reads as an escaped brace. DotNetNoEscaping
            // reads it as an unclosed placeholder, and None does not flag even "{0".
            string text = "brace = Use \\{ for {0}\n";
            Assert.Empty(Check(folder, "DotNet", "S.ini", text));
            Assert.Equal(ValidationSeverity.Error, Check(folder, "DotNetNoEscaping", "S.ini", text)["brace"].Severity);
            Assert.Empty(Check(folder, "None", "S.ini", "open = {0\n"));
        }
    }
}
